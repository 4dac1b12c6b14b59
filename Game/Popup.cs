/*
 * Holds references to a popup's panel, texts and buttons, and hides the popup whenever
 * HUD_CLOSE_POPUPS is broadcast. The listener is added in OnEnable and removed in OnDisable, so
 * only enabled popups respond.
 */
using UnityEngine;

public class Popup : MonoBehaviour
{
    public UIRect panel;
    public UILabel header;
    public UILabel body;
    public UIButton accept;
    public UIButton cancel;

    void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.HUD_CLOSE_POPUPS, Hide);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.HUD_CLOSE_POPUPS, Hide);
    }

    private void Hide()
    {
        gameObject.SetActive(false);
    }
}
