/*
 * Listens from Start to OnDestroy for a gems reward broadcast and shows the popup with that gem
 * count. isInitialized skips removal when Start never ran.
 */
using UnityEngine;

public class PopupGemsReward : MonoBehaviour
{
    //Scene References
    public GameObject content;
    public UILabel gems_value_label;
    public GameObject popup;

    private bool isInitialized = false;

    void Start()
    {
        Messenger<int>.AddListener(MessengerEventsEnum.SHOW_GEMS_REWARD, ShowPopup);
        isInitialized = true;
    }

    void OnDestroy()
    {
        if(isInitialized)
            Messenger<int>.RemoveListener(MessengerEventsEnum.SHOW_GEMS_REWARD, ShowPopup);
    }

    void ShowPopup(int gems_value)
    {
        content.SetActive(true);
        popup.SetActive(true);
        gems_value_label.text = gems_value.ToString();
    }
}
