/*
 * Renewal offer that, on each enable, shows the daily gems, the subscription length in days
 * (default 30) and the store price of the renewal SKU, then tracks a shop entry. OnBuy buys that
 * SKU and hides the panel.
 */
using UnityEngine;
using Lanes;
using Model;

public class GemsSubscriptionRenew : MonoBehaviour {

	public UILabel cost;
	public UILabel amount_daily;
	public UILabel amount_days;
	/// <summary>
	/// Cached in Init so that OnBuy buys the same SKU whose price was shown.
	/// </summary>
	string _sku;

	void OnEnable () {
		Init();
	}

	void Init () {

		int gems = GemsSubscribe.GetGems(PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now(), true);
		amount_daily.text = gems.ToString();
		amount_days.text = Content.Parser.Globals.GetInt("GEMS_SUBSCRIPTION_EXPIRATION", 30).ToString();

		_sku = GemsSubscribe.GetSku(PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now(), true);
		var metadata = IAPManager.instance.GetProductMetadata(_sku);
		cost.text = metadata == null ? string.Empty : metadata.localizedPriceString + " " + metadata.isoCurrencyCode;

		IAPManager.instance.trackShopEnter("suscription_renewal");
	}


	public void OnBuy () {
		IAPManager.instance.OnPurchaseClicked(_sku);
		gameObject.SetActive(false);
	}


}
