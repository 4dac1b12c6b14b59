/*
 * Buy button of the confirmation popup. Setup stores the offer and its gem price; OnBuyClick pays
 * with real money when the price is zero and with gems otherwise.
 */
using Lanes;
using Model;
using ServiceMessages;
using UnityEngine;

public class ShopConfirmationPopupBuyButton : MonoBehaviour
{
    private string offer_id;
    private int gems;

    public void Setup(string offer_id, int gems = 0)
    {
        this.offer_id = offer_id;
        this.gems = gems;
    }

    public void OnBuyClick()
    {
        if (string.IsNullOrEmpty(offer_id))
        {
            return;
        }

        if (gems == 0)
        {
            IAPManager.instance.OnPurchaseClicked(offer_id, string.Empty);
        }
        else
        {
            if (PlayerProfile.Instance.data.gems < gems)
            {
                DynamicPanelsController.Instance.showPanelNoGems();
            }
            else
            {
                // The purchase is applied to the local profile and sent to the server, then
                // PROFILE_LOADED is broadcast so its listeners refresh.
                Model.ShopOffers.BuyByGems(PlayerProfile.Instance.data, Content.Parser, offer_id);
                ClientSession.instance.Send("BuyByGems", offer_id);
                Messenger.Broadcast(MessengerEventsEnum.PROFILE_LOADED);
            }
        }

        // Reached after every branch, so the button also hides when gems were short; an empty
        // offer id returns earlier and leaves it visible.
        gameObject.SetActive(false);
    }
}
