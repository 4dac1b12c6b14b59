/*
 * Fills one clan shop slot card with the unit's avatar, a token count or unlock label, an
 * exclusive tag and cost coins, each coin marked by whether the player can afford it. Clicking
 * broadcasts the slot type so the shop panel opens its confirmation popup. PriceChanged later puts
 * previous values on the coin entries.
 */
using System;
using UnityEngine;
using ServiceMessages;
using System.Collections.Generic;
using System.Linq;
using Lanes;

public class ClanShopItem : MonoBehaviour
{
	public GameObject notification;
	public GameObject lbl_exclusive;
	public GameObject lbl_unlock;
	public UISprite spr_unit;
	public UILabel value_tokens;
	public UISprite icon_tokens;
	public UIGrid gridCost;
	public GameObject shop_item_info;

	private Model.ClanShop.SlotType slotType;

	public void init(Bundle price, string unit, Model.ClanShop.SlotType slotType){
		this.slotType = slotType;
		PlayerProfileData data = PlayerProfile.Instance.data;
		bool unlocking = Model.Unit.FindUnit(unit, data, false).level == 0;
		// The unit counts as clan-exclusive when no entry of the parsed unlock order lists it
		// among its tokens.
		bool isExclusiveClan = !Content.Parser.unlockOrder.Exists(x => x.tokens.Contains(unit));

		// The token count is hidden when buying would unlock the unit instead.
		value_tokens.gameObject.SetActive(!unlocking);
		this.icon_tokens.spriteName = unit + "_token2d";
		value_tokens.text = "×"+Model.ClanShop.GetQuantityTokens(Content.Parser, data, slotType).ToString();
		lbl_unlock.SetActive (unlocking);
		lbl_exclusive.SetActive (isExclusiveClan);
		spr_unit.spriteName = unit + "_avatar_long";

		DrawCost(price.clanCoins);
	}

	private void DrawCost(List<ClanCoins> cost){
		NGUITools.DestroyChildren(gridCost.transform);
		for (int i=0; i<cost.Count; i++) {
			AddCoin (cost[i]);
		}
		gridCost.repositionNow = true;
	}

	void AddCoin(ClanCoins cost){
		GameObject item = NGUITools.AddChild(this.gridCost.gameObject, this.shop_item_info);
		ShopItemInfo info = item.GetComponent<ShopItemInfo> ();
		info.init (cost.value.ToString(), cost.type);
		// Naming each child after its coin type lets PriceChanged match children to the previous
		// price by name.
		item.name = cost.type;
		item.GetComponent<ShopPriceChanged>().HasEnoughCoin(Model.ClanShop.HasEnouhgCoins(PlayerProfile.Instance.data, cost.type, cost.value));
	}

	public void OpenConfirmationPopup(){
		Messenger<Model.ClanShop.SlotType>.Broadcast (MessengerEventsEnum.CLAN_SHOP_CONFIRMATION_POPUP, this.slotType);
	}

	public void PriceChanged(Bundle previousPrice){
		foreach (Transform coin in gridCost.GetChildList()) {
			// Picks the previous-price entry whose type equals this child's name.
			ClanCoins cost = previousPrice.clanCoins.Where(u => u.type == coin.name).FirstOrDefault();
			coin.GetComponent<ShopPriceChanged>().Change(cost.value.ToString());
		}
	}
}
