/*
 * Fills the locked-hero panel for CurrentHero from UnitsData: the rarity-coloured name, the token
 * icon, the icon grid and the rank badge. It also picks which unlock route to show: rank,
 * campaign, clan or generic locked. The clan button sends the player to the clan shop when they
 * belong to a clan, and to the clan panel otherwise.
 */
using UnityEngine;
using System.Linq;

using ServiceMessages;
using Messages;

using Lanes;
using Common;
using GameObject = UnityEngine.GameObject;
using Model;
using InGame.Utils;

public class PanelHeroLocked : MonoBehaviour {

	public UILabel unit_name;
	public GameObject scrollViewIcons;
	public UILabel rarity;
	public GameObject clanExclusive;
	public UIButton buttonClan;
	public UISprite token_icon;
	public GameObject RankUnlock;
	public RankVisual rank;
	public GameObject Campaign;
	public GameObject Locked;

	public void createPanel(){
		var unitData = Content.UnitsData[CurrentHero.id];

		unit_name.text = LocUtils.Localize(unitData.name);
		token_icon.spriteName = CurrentHero.id + "_token2d";
		scrollViewIcons.GetComponent<FillGridIconsDescHero>().populateIcons();
		string res_color = HeroStatsTexts.setColorRarity(unitData.rarity);
		rarity.text = res_color + HeroStatsTexts.setRarity(unitData.rarity, unitData.category);
		// Overwrites the plain name set above with a rarity-coloured one.
		unit_name.text = res_color + LocUtils.Localize(unitData.name);

		// Strictly lower than the player's rank, so equal ranks do not count.
		bool unlockWithRank = unitData.rank < PlayerProfile.Instance.data.pub.rank;
		bool unlockWithCampaign = Content.CampaignPVE.Values.Where(u => u.hero == CurrentHero.id).Any();

		bool isClanExclusive = unitData.clanExclusive;
		// The clan block appears only after more battles than MENU_BUTTON_CLAN. The button inside
		// it needs at least CLAN_UNLOCKED_MIN_BATTLES.
		var isClanUnlocked = isClanExclusive && PlayerProfile.Instance.data.numBattles > Content.Globals.GetInt("MENU_BUTTON_CLAN");
		clanExclusive.SetActive(isClanUnlocked);
		if (isClanUnlocked) {
			buttonClan.isEnabled = PlayerProfile.Instance.data.numBattles >= Content.Globals.GetInt("CLAN_UNLOCKED_MIN_BATTLES");
		}

		// Campaign wins over rank. Locked appears only when no route applies. A clan-exclusive
		// hero below the battle threshold shows none of these objects.
		RankUnlock.SetActive(unlockWithRank && !isClanExclusive && !unlockWithCampaign);
		Campaign.SetActive(unlockWithCampaign);
		Locked.SetActive(!unlockWithCampaign && !isClanExclusive && !unlockWithRank);

		rank.init(Content.UnitsData[CurrentHero.id].rank, false, "0", false);
	}

	//CLAN

	public void OnButtonClanShopClick(){
		// Goes back first, then opens the clan target.
		PanelHeaderManager.instance.OnBackButtonPressed();
		if (ClanManager.Instance.clan != null) {
			PanelHeaderManager.instance.openClanShop();
		} else {
			PanelHeaderManager.instance.openClanPanel();
		}
	}
}
