/*
 * Drives one gem-pack button. Initialize stores the SKU id and fills the icon, the gem count from
 * the bundle named by the SKU's items, the localized price from IAP metadata, the sparks and an
 * optional bonus sticker. A click passes the stored id to the purchase flow, so Initialize must
 * run first.
 */
using UnityEngine;

public class ShopGemsButton : MonoBehaviour {

	public UISprite icon_gems;
	public UILabel label_amount;
	public UILabel label_cost;
	public GameObject sticker;
	public GameObject sparks;

	private string id;

	public void Initialize(string id)
	{
		this.id = id;
		var sku = Lanes.Content.SKUs[id];

		sticker.gameObject.SetActive(false);

		var icon = sku.icon;
		icon_gems.spriteName = icon;
		var raw_gems = sku.items;
		label_amount.text = Lanes.Content.Bundles[raw_gems].gems.ToString();

        UnityEngine.Purchasing.ProductMetadata productMetadata = IAPManager.instance.GetProductMetadata(id);
        // Missing metadata leaves the price blank.
        label_cost.text = productMetadata == null ? string.Empty : productMetadata.localizedPriceString + " " + productMetadata.isoCurrencyCode;

		sparks.gameObject.SetActive (sku.sparks);

		if (sku.extra_gems != 0)
		{
			// The integer product is cast before dividing: extra_gems 50 and gems 500 give 5000 /
			// 500f = 10, shown as "10".
			float percentage = (100 * sku.extra_gems) / (float)sku.gems;
			sticker.GetChildByName("text").GetComponent<UILabel>().text = InGame.Utils.LocUtils.Localize("TID_SHOP_GEMS_STICKER_OFFER", percentage.ToString());
			sticker.gameObject.SetActive(true);
		}
	}

	void OnClick()
	{
		IAPManager.instance.OnPurchaseClicked(id, string.Empty);
	}
}
