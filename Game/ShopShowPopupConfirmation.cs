/*
 * While enabled, it listens for the shop box confirmation event, then activates the popup and
 * initializes it with the received box id.
 */
using UnityEngine;

public class ShopShowPopupConfirmation : MonoBehaviour
{
    public ShopBoxConfirmation popup;

    void OnEnable()
    {
        Messenger<string>.AddListener(MessengerEventsEnum.SHOP_POPUP_BOX_CONFIRMATION, ShowPopup);
    }

    void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.SHOP_POPUP_BOX_CONFIRMATION, ShowPopup);
    }

    void ShowPopup(string shop_box_id)
    {
        // The popup is activated before init is called.
        popup.gameObject.SetActive(true);
        popup.init(shop_box_id);
    }
}
