/*
 * Shows the gem subscription offer, both as a shop slot and inside its confirmation popup; fields
 * that one variant lacks are null-checked. Init picks the slot base from the global
 * GEMS_SUBSCRIPTION_SHOP (1 for gems, 2 for boxes), hides the notification and the sparks, and
 * checks for a promotion. CalculeGems then fills in the amounts, the price and the description.
 * While a promotion runs, Update counts it down and recalculates once it expires. OnClick opens
 * the confirmation popup; OnBuy closes it and buys the current SKU.
 */
using UnityEngine;
using InGame.Utils;
using Lanes;
using Model;

public class GemsSubscriptionBox : MonoBehaviour {

	[Header("Common Slot and Popup")]
	public UILabel cost;
	public GameObject bestValue;
	public UILabel limitedOffer;
 
	[Header("Only Slot")]
	public GameObject notification;
	public GameObject[] sparks;
	public UILabel amount;
	public GameObject buttonBaseGems;
	public GameObject buttonBaseBoxes;

	[Header("Only Confirmation Popup")]
	public UILabel description;
	public UILabel amountDaily;
	public UILabel amountDays;

	bool promotion;

	public void Init () {
		if(buttonBaseGems)	buttonBaseGems.SetActive(Content.Globals.GetInt("GEMS_SUBSCRIPTION_SHOP", 0)==1);
		if(buttonBaseBoxes)	buttonBaseBoxes.SetActive(Content.Globals.GetInt("GEMS_SUBSCRIPTION_SHOP", 0)==2);
		if(notification)	notification.SetActive(false);
		// The sparks array must be assigned, even when it is empty, because its Length is read
		// here.
		if(sparks.Length != 0 ){
			foreach(GameObject spark in sparks){
				spark.SetActive(false);
			}
		}
			
		promotion = GemsSubscribe.isPromotion(PlayerProfile.Instance.data, CurrentServerTime.Instance.now());
		CalculeGems(promotion);
	}
	
	void Update () {

		if(promotion){
			if(limitedOffer)	limitedOffer.text = DateTimeTools.countDownDHMS(PlayerProfile.Instance.data.gems_subscription.promo_expiration - CurrentServerTime.Instance.now() );
			// Once the promotion is past its expiry, PromotionExpired clears the flag, so this
			// recalculation runs only once.
			if(PlayerProfile.Instance.data.gems_subscription.promo_expiration < CurrentServerTime.Instance.now()) PromotionExpired();
		}

	}

	void CalculeGems (bool promotion) {

		int gems = GemsSubscribe.GetGems(PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now());
		// The total is the daily amount times the subscription length in days; for example, 10
		// gems a day for 30 days gives 300.
		int totalGems = gems * Content.Parser.Globals.GetInt("GEMS_SUBSCRIPTION_EXPIRATION");
		if(amount != null) amount.text = totalGems.ToString();
		if(limitedOffer != null) limitedOffer.gameObject.SetActive(promotion);
		if(bestValue) bestValue.SetActive(promotion);

		string sku = GemsSubscribe.GetSku(PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now());
		var metadata = IAPManager.instance.GetProductMetadata(sku);
		// The price stays empty when the store has no metadata for this SKU.
		if(cost != null) cost.text = metadata == null ? string.Empty : metadata.localizedPriceString + " " + metadata.isoCurrencyCode;

		string gems_daily = gems.ToString();
		string gems_days = Content.Parser.Globals.GetInt("GEMS_SUBSCRIPTION_EXPIRATION").ToString();
		if(amountDaily != null) amountDaily.text = gems_daily;
		if(amountDays != null) amountDays.text = gems_days;
		if(description != null) description.text = LocUtils.Localize("TID_DAILY_GEMS_SKU_DESCRIPTION", gems_daily, gems_days, totalGems.ToString());
		
	}

	void PromotionExpired () {
		promotion = false;
		CalculeGems(promotion);
	}

	public void ShowSparks ( string spark, bool show = true ){
		// Needs at least two sparks; any name other than the two listed hides both.
		sparks[0].SetActive(  (spark == "sparks_1" ? show : false ));
		sparks[1].SetActive(  (spark == "sparks_2" ? show : false ));
	}

	public void OnClick () {
		DynamicPanelsController.Instance.showPopupConfirmationGemsSubscription(true);
	}

	public void OnBuy () {
		DynamicPanelsController.Instance.showPopupConfirmationGemsSubscription(false);
		IAPManager.instance.OnPurchaseClicked(GemsSubscribe.GetSku(PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now()));
	}
}
