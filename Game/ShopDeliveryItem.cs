/*
 * Configures one reward cell in the delivery lists. The gems, box, material and token methods show
 * an icon, a localized title and an "×n" amount with the avatar hidden. ShowAvatar instead hides
 * the icon, title and amount and shows a unit avatar with its localized name.
 */
using UnityEngine;
using System.Linq;

public class ShopDeliveryItem : MonoBehaviour
{
	public UILabel title;
	public UILabel amount;
	public UISprite icon;
	public UI2DSprite avatar;

	[Header("Atlas")]
	public UIAtlas common;
	public UIAtlas menu;

	public void ShowGems(int quantity)
	{
		avatar.gameObject.SetActive(false);
		title.text = InGame.Utils.LocUtils.Localize("TID_GEMS");
		icon.atlas = common;
		// Uses the icon of the first SKU, in dictionary enumeration order, whose gems are at least
		// quantity; if none qualifies, "sku_6" is used. The enumeration is not sorted by gems.
		string sku = Lanes.Content.Parser.skus.FirstOrDefault(x => x.Value.gems >= quantity).Key;
		if (string.IsNullOrEmpty(sku))
			sku = "sku_6";
		icon.spriteName = Lanes.Content.Parser.skus[sku].icon;
		icon.transform.localScale = new Vector3(1.25f, 1.25f);
		amount.text = "×" + quantity;
	}

	public void ShowBox(string box, int quantity)
	{
		avatar.gameObject.SetActive(false);
		title.text = InGame.Utils.LocUtils.Localize(Lanes.Content.Parser.boxes[box].box_name);
		icon.atlas = common;
		icon.spriteName = Lanes.Content.Parser.boxes [box].image;
		amount.text = "×" + quantity;
	}

	public void ShowMaterial(ServiceMessages.Material material)
	{
		avatar.gameObject.SetActive(false);
		title.text = InGame.Utils.LocUtils.Localize(material.tid_name);
		icon.atlas = common;
		icon.spriteName = material.icon;
		amount.text = "×" + material.quantity;
	}
	
	public void ShowAvatar(string name, Lanes.Avatar type = Lanes.Avatar.Hud)
	{
		amount.gameObject.SetActive(false);
		icon.gameObject.SetActive(false);
		title.gameObject.SetActive(false);
		avatar.gameObject.SetActive(true);
		avatar.gameObject.GetChildByName("name").GetComponent<UILabel>().text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[name].name);
		avatar.sprite2D = Lanes.UnitExtensions.GetUnitAvatar(name, type);
	}

	public void ShowToken(string name, int quantity)
	{
		avatar.gameObject.SetActive(false);
		title.text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[name].name);
		icon.atlas = menu;
		icon.spriteName = name + "_token2d";
		// A quantity of zero leaves the amount label empty.
		amount.text = quantity == 0 ? string.Empty : "×" + quantity;
	}
}
