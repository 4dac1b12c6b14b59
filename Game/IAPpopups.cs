/*
 * Shows the purchase popup when SHOW_IAP_POPUP is broadcast, but only when the
 * USE_SHOP_DELIVERY_PANEL global is 0. WAITING and FAIL switch on their panels. SUCCESS picks a
 * bundle, hero bundle, subscription or plain-gems view for the SKU, then reports delivery to the
 * server and to the model. The SKU is kept until HIDE_IAP_POPUP, so closing after a subscription
 * purchase broadcasts a renew and selects a header button.
 */
using System;
using UnityEngine;
using ServiceMessages;
using Lanes;

public class IAPpopups : MonoBehaviour {
	
    public enum states { WAITING, SUCCESS, FAIL}

    public GameObject popup;

    public GameObject waiting;
    public GameObject succed;
    public GameObject fail;

    public UILabel label_error;
    public UILabel value_gems;
    public UILabel description;

    public ShopBundleGroup bundleItems;
    public ShopBundleGroup bundleItemsHero;

    public GameObject gems_subscription;

    public GameObject clanReward;
    public ClanBanner clanBanner;

    string sku;

	/// <summary>
	/// Listeners exist only while the object is enabled, so a disabled popup misses broadcasts.
	/// </summary>
	void OnEnable () {

        Messenger<states, string, string>.AddListener(MessengerEventsEnum.SHOW_IAP_POPUP, ShowPopUp);
        Messenger.AddListener(MessengerEventsEnum.HIDE_IAP_POPUP, HidePopUp);

	}
	
	void OnDisable () {

		Messenger<states, string, string>.RemoveListener (MessengerEventsEnum.SHOW_IAP_POPUP, ShowPopUp);
        Messenger.RemoveListener (MessengerEventsEnum.HIDE_IAP_POPUP ,HidePopUp);
   	}

    /// <summary>
    /// Shows the pop up.
    /// </summary>
    public void ShowPopUp(states state,string productId,string error)
    {

        // Any non-zero value (default 1) means the delivery panel handles purchases, and this
        // popup stays hidden.
        if (Content.Globals.GetInt("USE_SHOP_DELIVERY_PANEL",1) != 0)
            return;
        

        // Every optional section is reset before the chosen one is switched on.
        popup.SetActive(true);
        clanReward.SetActive(false);
        bundleItems.root.SetActive(false);
        bundleItemsHero.root.SetActive(false);
        gems_subscription.SetActive(false);

        //show correct state
        waiting.SetActive(state == states.WAITING);
        succed.SetActive(state == states.SUCCESS);
        fail.SetActive(state == states.FAIL);
        

        if (state == states.FAIL)
        {
            label_error.text = error;
        }

        if (state == states.SUCCESS)
        {
            // Offer ids are not store SKUs, so offers skip the item display and go straight to
            // delivery reporting.
            if (!productId.StartsWith("offer_"))
            {
                sku = productId;
                ShopBundle shopBundle=null;
                if (Model.Shop.IsBundlePurchase(PlayerProfile.Instance.data, sku, out shopBundle))
                {               
                    succed.SetActive(false);
                    if (String.IsNullOrEmpty(shopBundle.unlock_hero))
                    {
                        bundleItems.root.SetActive(true);
                        ShopBundleData.LoadBundleGroup(bundleItems, shopBundle.bundle_id);
                    }
                    else
                    {
                        bundleItemsHero.root.SetActive(true);
                        ShopBundleData.LoadBundleGroup(bundleItemsHero, shopBundle.bundle_id);
                        ShopBundleData.LoadBundleHero(bundleItemsHero, shopBundle.unlock_hero, shopBundle.tokens);
                    }
                }
                else
                if (Model.GemsSubscribe.isSubscriptionProductID(sku, Content.Parser))
                {
                    succed.SetActive(false);
                    gems_subscription.SetActive(true);
                    clanReward.SetActive(false);
                }
                else
                {             
                    succed.SetActive(true);
                    // The gem count comes from the bundle named by the SKU's items field.
                    int gemsValue = Content.Parser.bundles[Content.Parser.skus[sku].items].gems;
                    value_gems.text = gemsValue.ToString();
                    description.text = InGame.Utils.LocUtils.Localize("TID_PURCHASE_SUCCES");
                    if (ClanManager.Instance.clan != null)
                    {
                        clanReward.SetActive(true);
                        clanBanner.init(ClanManager.Instance.clan.info.banner);
                    }
                }
            }

            // Runs for every success, offers included, after the display is set up.
            ClientSession.instance.Send("ShopDelivered");
            Model.Shop.ShopDelivered(PlayerProfile.Instance.data);
        }    
    }

    /// <summary>
    /// Closes the popup; sku is set only by a non-offer success, so any other close stops after
    /// hiding.
    /// </summary>
    public void HidePopUp() {

        popup.SetActive(false);

        if (String.IsNullOrEmpty(sku))
            return;

        if(Content.Parser.skus[sku].sku_type == SKU.Type.subscription)
        {
            Messenger.Broadcast(MessengerEventsEnum.GEMS_SUBSCRIPTION_RENEW);
            PanelHeaderManager.instance.SetButtonSelected("Button War Lobby");
        }
        // Cleared so that a later close does not send the subscription renew again.
        sku = null;

    }
	
}
