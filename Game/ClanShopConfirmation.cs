/*
 * Runs the clan shop purchase popup. Init fills it for one slot, choosing an unlock view when the
 * player lacks the unit or a token view otherwise. Buy applies the purchase locally, sends it to
 * the server and plays the matching reward animation. The shop grid stays hidden while the popup
 * is open; disabling restores it and destroys the spawned token and hero models. Init must run
 * before Buy, which reads the slot, unit and unlock flag Init stored.
 */
using UnityEngine;
using ServiceMessages;
using System.Collections;
using System.Collections.Generic;

using Lanes;
using InGame.Utils;

public class ClanShopConfirmation : MonoBehaviour
{
	public UIGrid gridCost;
	public GameObject clan_coin;
	public UILabel unit_name;
	public UILabel rarity;
	public UI2DSprite unit_spr;
	public GameObject shopGrid;
	public GameObject rewardToken3D;
	public GameObject containerUnit;
	public GameObject containerToken;
	public GameObject containerCost;
	public GameObject lbl_notEnoughCoins;
	public UIButton button;
	public UILabel lbl_button;
	public GameObject lbl_exclusive;
	public GameObject UIHero3D;

	private GameObject hero3D;
	private Model.ClanShop.SlotType slotType;
	private GameObject token3d;
	/// <summary>
	/// Set by Init; it decides both the view shown and which animation Buy plays.
	/// </summary>
	private bool unlocking;
	private string unit;

	void OnEnable () {
		if(shopGrid){
			shopGrid.SetActive(false);
		}
	}
	
	void OnDisable () {
		if(shopGrid){
			shopGrid.SetActive(true);
		}
		if(containerToken) NGUITools.DestroyChildren(containerToken.transform);
		if (hero3D != null) {
			Destroy(hero3D);
		}
	}

	public void Init(Bundle price, string unit, Model.ClanShop.SlotType slotType){
		containerCost.SetActive (true);
		this.slotType = slotType;
		this.unit = unit;
		PlayerProfileData data = PlayerProfile.Instance.data;
		// A level of 0 means the player does not own the unit yet, so buying unlocks it rather
		// than granting tokens.
		unlocking = Model.Unit.FindUnit(unit, data, false).level == 0;

		bool canBuy = Model.ClanShop.CanBuy (data, price);

		DrawCost(price.clanCoins);

		// An unaffordable price disables the button and shows the not-enough-coins label instead.
		button.isEnabled = canBuy;
		lbl_button.text = unlocking ? LocUtils.Localize ("TID_UNLOCK") : LocUtils.Localize ("TID_BUY");
		lbl_notEnoughCoins.SetActive (!canBuy);
		containerUnit.SetActive (unlocking);
		containerToken.SetActive (!unlocking);
		lbl_exclusive.SetActive (Content.UnitsData [unit].clanExclusive);

		if (!unlocking) {
			token3d = NGUITools.AddChild (containerToken, this.rewardToken3D);
			token3d.layer = LayerMask.NameToLayer ("UI_3D");
			token3d.SetActive (true);
			// The token count comes from the slot type, not from the unit.
			token3d.GetComponent<ShowToken3D>().Show(unit, Model.ClanShop.GetQuantityTokens(Content.Parser, data, slotType));
		} else {
			unit_spr.gameObject.SetActive (unlocking);
			unit_spr.sprite2D = UnitExtensions.GetUnitAvatar(unit, Lanes.Avatar.Hud);
			string color = HeroStatsTexts.setColorRarity(Content.UnitsData [unit].rarity);
			rarity.text = color + HeroStatsTexts.setRarity(Content.UnitsData [unit].rarity, Content.UnitsData [unit].category);
			unit_name.text = color + LocUtils.Localize (Content.UnitsData [unit].name);
		}
	}

	private void DrawCost(List<ClanCoins> cost){
		NGUITools.DestroyChildren(gridCost.transform);

		for (int i=0; i<cost.Count; i++) {
			AddCoin (cost[i]);
		}

		gridCost.repositionNow = true;
	}

	void AddCoin(ClanCoins cost){
		GameObject item = NGUITools.AddChild(this.gridCost.gameObject, this.clan_coin);
		ShopItemInfo info = item.GetComponent<ShopItemInfo> ();
		info.init (cost.value.ToString(), cost.type);
		item.GetComponent<ShopPriceChanged>().HasEnoughCoin(Model.ClanShop.HasEnouhgCoins(PlayerProfile.Instance.data, cost.type, cost.value));
	}
		
	public void Buy(){
		Bundle cost, reward;
		// The local model applies the purchase first. If it refuses, nothing is sent and the popup
		// stays as it is.
		if (!Model.ClanShop.BuyItem (Content.Parser, PlayerProfile.Instance.data, ClanManager.Instance.clan.shop, this.slotType, out cost, out reward)) {
			return;
		}

		Message msg = Message.Create ("BuyItem");

		// The server receives the same shop and slot, so it can repeat the purchase the model just
		// applied.
		new ClanShopActionBuy() {
			shop = ClanManager.Instance.clan.shop,
			slot = slotType
		}.Serialize(msg);

		ClientSession.instance.Send (msg);
		// Coin displays such as the coin list refresh after the local deduction.
		Messenger.Broadcast (MessengerEventsEnum.CLAN_COINS_UPDATE);

		containerCost.SetActive (false);

		if (!unlocking) {
			token3d.GetComponent<ShowToken3D> ().Collect ();
			// The popup closes only after the token's longest tween has finished playing.
			float actionDuration = PlayTweens.getLongestDuration (token3d, 12);
			StartCoroutine (closeThis (actionDuration));
			TrackingClient.trackReward (reward, "clan_shop", "");
		} else {
			hero3D = NGUITools.AddChild (containerUnit, this.UIHero3D);
			hero3D.layer = LayerMask.NameToLayer("UI_3D");
			hero3D.SetActive (true);
			ShowUnlockedUnit showUnlocked = hero3D.GetComponent<ShowUnlockedUnit> ();
			showUnlocked.Show (unit, true);
			// In the unlock case, closing this popup is left to the unlocked-unit display rather
			// than to a timer.
			showUnlocked.SetPanelToClose (this.gameObject);
			TrackingClient.trackUnlockUnit (unit, "clan_shop");
		}
		TrackingClient.trackCost (cost, "clan_shop", unit, "");
	}

	private IEnumerator closeThis(float duration){
		yield return new WaitForSeconds (duration);
		this.gameObject.SetActive (false);
	}
}
