/*
 * Shows the next-level preview for CurrentHero when enabled: the upgrade time, the cost
 * requirements, stat changes, range and speed categories, and whether the upgrade button is
 * enabled. The stats come from two copies of the unit description. One copy has the current
 * level's modifiers applied and the other the next level's, and the labels show the difference
 * between them. The panel deactivates itself when UNIT_UPGRADED is broadcast.
 */
using UnityEngine;
using System;

using ServiceMessages;
using Messages;

using Lanes;
using Common;
using Model;
using InGame.Utils;

public class PanelUpgradeUnit : MonoBehaviour{
//	Grids
	public GridBundles grid_requeriments;
	public UIGrid grid_stats_upgrade;

//	Labels
	public UILabel upgradeTime;

	/// <summary>
	/// Static, so it is shared by all instances. It keeps the last shown upgrade's seconds, and a
	/// null upgrade leaves the old value.
	/// </summary>
	public static int upgradeTimeCost;
	public UILabel unit_dps_mod_next;
	public UILabel unit_hp_mod_next;
	public UILabel unit_speed_mod_next;
	public UILabel unit_range_mod_next;
	public UILabel unit_shield_mod_next;
	public UILabel unit_next_level;

	public UISprite icon_damage;

	public UIButton button;

	private void OnEnable(){
		string unit_name = Content.UnitsData[CurrentHero.id].id;
		string element = Content.UnitsData[CurrentHero.id].element.ToString();		

		displayUpgradeInfo(CurrentHero.id, unit_name, element);
		Messenger.AddListener(MessengerEventsEnum.UNIT_UPGRADED, disablePopup);
	}

	private void OnDisable(){
		Messenger.RemoveListener(MessengerEventsEnum.UNIT_UPGRADED, disablePopup);
	}

	private void disablePopup(){
		gameObject.SetActive(false);	
	}

	private void displayUpgradeInfo(string hero_name, string token_name, string material_name){
		ServiceMessages.Upgrade upgrade = Model.Unit.FindUpgrade(hero_name, PlayerProfile.Instance.data, Content.Parser);
		ServiceMessages.Unit player_unit = Model.Unit.FindUnit(hero_name, PlayerProfile.Instance.data, false).Copy(); //we work with a copy so we don't get overriden by the upgrades

		if(upgrade != null){
			upgradeTimeCost = upgrade.time;
			upgradeTime.text = SetUpgradeTime(upgradeTimeCost);
		}
	
		// The next-level text is shown even when no upgrade record exists.
		unit_next_level.text = LocUtils.Localize ("TID_UPGRADE_TO_LEVEL") + " " + (player_unit.level+1).ToString();
		// The requirements are shown only when a further upgrade exists.
		if(upgrade != null){
			grid_requeriments.Initialize(upgrade.cost, hero_name);
		}

		// Order matters: the modifiers are applied at the current level, then the level is raised
		// on the copied unit only. Example: a level-4 hero with dps 100→110 shows "100+10" and the
		// per-second suffix.
		UnitDescription stat_base = CoreContent.Units[hero_name].Copy();
		UnitDescription stat_next = CoreContent.Units[hero_name].Copy();
		CoreContent.ContentParser.ApplyLevelModifiers(player_unit, stat_base);
		player_unit.level += 1;
		CoreContent.ContentParser.ApplyLevelModifiers(player_unit, stat_next);

		// Any magic dps replaces the physical dps row. Without icon_damage, the sprite of the
		// child named "icon" is changed instead.
		if(stat_base.stats.magic_dps > 0){
			unit_dps_mod_next.text = HeroStatsTexts.upgradeStatsText(stat_base.stats.magic_dps, stat_next.stats.magic_dps, true);
			unit_dps_mod_next.GetComponent<Tooltip>().tidText = LocUtils.Localize("TID_TOOLTIP_MAGICDPS");

			if(icon_damage == null){
				unit_dps_mod_next.gameObject.GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_magic_damage";
			}else{
				icon_damage.spriteName = "icon_magic_damage";
			}
		}else{ 
			unit_dps_mod_next.text = HeroStatsTexts.upgradeStatsText(stat_base.stats.dps, stat_next.stats.dps, true);
			unit_dps_mod_next.GetComponent<Tooltip>().tidText = LocUtils.Localize("TID_TOOLTIP_DPS");
			if(icon_damage == null){
				unit_dps_mod_next.gameObject.GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_damage";
			}else{
				icon_damage.spriteName = "icon_damage";
			}
		}
		unit_hp_mod_next.text = HeroStatsTexts.upgradeStatsText(stat_base.stats.hp, stat_next.stats.hp, false);
		
		// Range and speed show only the next level's category, not a difference.
		float predRange = stat_next.stats.range;
		unit_range_mod_next.text = HeroStatsTexts.rangeStatsText(predRange);

		float speedUpgrade = stat_next.stats.speed;
		unit_speed_mod_next.text = HeroStatsTexts.speedStatsText(speedUpgrade);

		bool totem = (Content.UnitsData[hero_name].category == UnitCategory.Invoker);
		// Invoker units hide the speed row. The shield row is always hidden here.
		unit_speed_mod_next.gameObject.SetActive(!totem);
		unit_shield_mod_next.gameObject.SetActive(false);

		// Re-lays out the grid after rows were toggled.
		grid_stats_upgrade.repositionNow = true;

		button.isEnabled = Model.Unit.CanUpgrade(hero_name, PlayerProfile.Instance.data, Content.Parser);
	}
	
	/// <summary>
	/// Seconds are converted to a TimeSpan and formatted with previewCountDown.
	/// </summary>
	private string SetUpgradeTime(int value){
		TimeSpan time = TimeSpan.FromSeconds((double)value);
		return DateTimeTools.previewCountDown(time);
	}
}
