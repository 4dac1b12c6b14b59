/*
 * Hosts the clan shop and keeps its confirmation popup hidden on enable. While enabled, a slot's
 * confirmation broadcast looks up that slot's unit and current price, shows the popup and
 * initialises it.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;

public class PanelClanShop : MonoBehaviour
{
	public ClanShopConfirmation confirmationPopup;
	public GameObject clanShopGrid;

	void OnEnable () {
		this.confirmationPopup.gameObject.SetActive(false);
		Messenger<Model.ClanShop.SlotType>.AddListener (MessengerEventsEnum.CLAN_SHOP_CONFIRMATION_POPUP, ConfirmationPopup);
	}

	void OnDisable () {
		Messenger<Model.ClanShop.SlotType>.RemoveListener (MessengerEventsEnum.CLAN_SHOP_CONFIRMATION_POPUP, ConfirmationPopup);
	}

	private void ConfirmationPopup(Model.ClanShop.SlotType slotType){
		string unit = Model.ClanShop.GetUnit(ClanManager.Instance.clan.shop, slotType);
		Bundle price = this.GetPrice (slotType);

		// Activating first runs the popup's OnEnable, which hides the shop grid, before Init fills
		// the popup.
		this.confirmationPopup.gameObject.SetActive(true);
		this.confirmationPopup.Init(price, unit, slotType);
	}

	private Bundle GetPrice(Model.ClanShop.SlotType slotType){
		return Model.ClanShop.GetPrice(Content.Parser, PlayerProfile.Instance.data, ClanManager.Instance.clan.shop, slotType);
	}
	
}
