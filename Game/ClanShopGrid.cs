/*
 * Builds the three clan shop slots (common, rare, epic) on every enable, provided the clan and its
 * shop are loaded. Awake records each slot's price multiplier as a baseline. When an item is added
 * and the current multiplier differs from that baseline, the item is given the price computed with
 * the old multiplier so it can show the change, and the baseline is updated.
 */
using UnityEngine;

using ServiceMessages;
using Lanes;
using Model;

public class ClanShopGrid : MonoBehaviour
{
	public UIGrid clanShopGrid;
	public GameObject clanShopItem;
	private int multiplier_slot_common;
	private int multiplier_slot_rare;
	private int multiplier_slot_epic;

	/// <summary>
	/// Awake runs once, so these baselines are the multipliers at first wake; profile data must
	/// already be loaded here.
	/// </summary>
	void Awake () {
		multiplier_slot_common = Model.ClanShop.GetSlotMultiplier (PlayerProfile.Instance.data, Model.ClanShop.SlotType.COMMON);
		multiplier_slot_rare = Model.ClanShop.GetSlotMultiplier (PlayerProfile.Instance.data, Model.ClanShop.SlotType.RARE);
		multiplier_slot_epic = Model.ClanShop.GetSlotMultiplier (PlayerProfile.Instance.data, Model.ClanShop.SlotType.EPIC);
	}

	void OnEnable () {
		Init();
	}

	private void Init(){
		if (ClanManager.Instance.clan == null || ClanManager.Instance.clan.shop == null) {
			return;
		}
		// The old slot items are cleared so that repeated enables do not stack duplicates.
		NGUITools.DestroyChildren(this.clanShopGrid.transform);
		AddItem (Model.ClanShop.SlotType.COMMON);
		AddItem (Model.ClanShop.SlotType.RARE);
		AddItem (Model.ClanShop.SlotType.EPIC);

		clanShopGrid.repositionNow = true;
	}

	private void AddItem(Model.ClanShop.SlotType slotType){
		string unit = Model.ClanShop.GetUnit(ClanManager.Instance.clan.shop, slotType);
		Bundle price = this.GetPrice (slotType);

		GameObject item = NGUITools.AddChild(this.clanShopGrid.gameObject, this.clanShopItem);
		ClanShopItem clanShopItem = item.GetComponent<ClanShopItem>();
		clanShopItem.init (price, unit, slotType);

		PriceChanged (item, slotType);
	}

	/// <summary>
	/// AddItem uses the default multiplier; PriceChanged passes a stored one to get the earlier
	/// price.
	/// </summary>
	private Bundle GetPrice(Model.ClanShop.SlotType slotType, int multiplier = 0){
		return Model.ClanShop.GetPrice (Content.Parser, PlayerProfile.Instance.data, ClanManager.Instance.clan.shop, slotType, multiplier);
	}

	/// <summary>
	/// If common was recorded as 1 and is now 2, the item gets the price at multiplier 1 and the
	/// record becomes 2. The next enable then shows no change unless the multiplier moves again.
	/// </summary>
	private void PriceChanged(GameObject item, Model.ClanShop.SlotType slotType){
		switch (slotType) {
		case Model.ClanShop.SlotType.COMMON:
			if (this.multiplier_slot_common != Model.ClanShop.GetSlotMultiplier (PlayerProfile.Instance.data, Model.ClanShop.SlotType.COMMON)) {
				item.GetComponent<ClanShopItem> ().PriceChanged (this.GetPrice (slotType, this.multiplier_slot_common));
				this.multiplier_slot_common = Model.ClanShop.GetSlotMultiplier (PlayerProfile.Instance.data, Model.ClanShop.SlotType.COMMON);
			}
			break;
		case Model.ClanShop.SlotType.RARE:
			if (this.multiplier_slot_rare != Model.ClanShop.GetSlotMultiplier (PlayerProfile.Instance.data, Model.ClanShop.SlotType.RARE)) {
				item.GetComponent<ClanShopItem> ().PriceChanged (this.GetPrice (slotType, this.multiplier_slot_rare));
				this.multiplier_slot_rare = Model.ClanShop.GetSlotMultiplier (PlayerProfile.Instance.data, Model.ClanShop.SlotType.RARE);
			}
			break;
		case Model.ClanShop.SlotType.EPIC:
			if (this.multiplier_slot_epic != Model.ClanShop.GetSlotMultiplier (PlayerProfile.Instance.data, Model.ClanShop.SlotType.EPIC)) {
				item.GetComponent<ClanShopItem> ().PriceChanged (this.GetPrice (slotType, this.multiplier_slot_epic));
				this.multiplier_slot_epic = Model.ClanShop.GetSlotMultiplier (PlayerProfile.Instance.data, Model.ClanShop.SlotType.EPIC);
			}
			break;
		}
	}
}
