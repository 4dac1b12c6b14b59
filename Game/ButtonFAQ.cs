/*
 * Opens FAQ help: on iPhone and Android players it goes through the HelpShiftManager found at
 * Awake, and elsewhere it opens a fixed support URL.
 */
using UnityEngine;

public class ButtonFAQ : MonoBehaviour {
    private const string DEFAULT_URL = "http://support.example";

    private HelpShiftManager helpShiftManager;

    void Awake()
    {
        helpShiftManager = FindObjectOfType<HelpShiftManager>();
    }

    public void OnButtonFAQClick()
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            helpShiftManager.ShowFAQ();
        }
        else
        {
            Application.OpenURL(DEFAULT_URL);
        }
    }
}
