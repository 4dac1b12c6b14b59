/*
 * Fills the level-up popup for the current hero each time it is enabled, comparing the previous
 * level with the new one. The profile unit already holds the new level, so a copy is run through
 * the level modifiers at level minus one and at level, on two copies of the core description.
 * Damage, HP and auto-heal labels and arrows come from that pair. On disable a pending XP panel is
 * shown, so it waits until this popup closes.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;

public class PopupLevelUpComplete : MonoBehaviour {

	public UILabel newLevel;
	public UI2DSprite unit_avatar;
	public GameObject arrowImprovedDPS;
	public UILabel unit_new_dps;
	public GameObject arrowImprovedHP;
	public UILabel unit_new_hp;
	public UIGrid grid_stats;
	public UISprite icon_damage;
	public GameObject arrowImprovedAutoHeal;
	public GameObject autoHeal;
	public UILabel unit_new_autoheal;

	void OnEnable() {
		string newHero = CurrentHero.id;
		displayNewStats(newHero);
	}

	void OnDisable() {
		if (XPController.Instance.isNewXP())
		{
			XPController.Instance.showPanel(true);
		}
	}

	private void displayNewStats(string hero_name) {

		// Copied so the level changes below leave the profile's unit untouched.
		ServiceMessages.Unit unit = Model.Unit.FindUnit(hero_name, PlayerProfile.Instance.data).Copy();
		newLevel.text = unit.level.ToString();
		unit_avatar.sprite2D = unit.GetAvatarS(Avatar.Hud);

		// Get old and new coreUnit
		Messages.UnitDescription old_hero = CoreContent.Units[hero_name].Copy();
		Messages.UnitDescription new_hero = CoreContent.Units[hero_name].Copy();

		// Order matters: the level is stepped back, modifiers are applied to old_hero, then the
		// level is restored for new_hero. Example: a unit at level 6 gives old stats for 5 and new
		// stats for 6.
		unit.level = unit.level - 1;
		CoreContent.ContentParser.ApplyLevelModifiers(unit, old_hero);
		unit.level = unit.level + 1;
		CoreContent.ContentParser.ApplyLevelModifiers(unit, new_hero);

		// DPS and magicDPS
		if(unit_new_dps)
		{
			// Magic DPS takes over the damage row whenever the old stats have any, and the tooltip
			// and icon follow the same choice. Without icon_damage, the sprite on the label's
			// child named icon is changed instead.
			if(old_hero.stats.magic_dps > 0){
				unit_new_dps.text = HeroStatsTexts.upgradeStatsText(old_hero.stats.magic_dps, new_hero.stats.magic_dps, true);
				unit_new_dps.GetComponent<Tooltip>().text = InGame.Utils.LocUtils.Localize("TID_TOOLTIP_MAGICDPS");
				if(icon_damage == null) {
					unit_new_dps.gameObject.GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_magic_damage";
				}
				else {
					icon_damage.spriteName = "icon_magic_damage";
				}
			} else {
				unit_new_dps.text = HeroStatsTexts.upgradeStatsText(old_hero.stats.dps, new_hero.stats.dps, true);
				unit_new_dps.GetComponent<Tooltip>().text = InGame.Utils.LocUtils.Localize("TID_TOOLTIP_DPS");
				if(icon_damage == null) {
					unit_new_dps.gameObject.GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_damage";
				}
				else {
					icon_damage.spriteName = "icon_damage";
				}
			}
		}
		// Each arrow appears only on a strict increase, so an equal value hides it.
		if(arrowImprovedDPS){
			if(old_hero.stats.magic_dps > 0) {
				arrowImprovedDPS.SetActive(new_hero.stats.magic_dps > old_hero.stats.magic_dps);
			} else {
				arrowImprovedDPS.SetActive(new_hero.stats.dps > old_hero.stats.dps);
			}
		}

		// HP
		if(unit_new_hp)
		unit_new_hp.text = HeroStatsTexts.upgradeStatsText(old_hero.stats.hp, new_hero.stats.hp, false);
		if(arrowImprovedHP){
			arrowImprovedHP.SetActive(new_hero.stats.hp > old_hero.stats.hp);
		}

		// Autoheal
		if (old_hero.automatic != null) {
			// The heal parameter defaults to 0, and the row shows only when it is positive at the
			// new level. Values are truncated to int for display, so 12.7 shows as 12.
			float newHealValue = Common.Parameter.ParseFloat(new_hero.automatic.parameters, "heal", 0);
			// Only show healing stat if nonzero healing
			if (newHealValue > 0) {
				float oldHealValue = Common.Parameter.ParseFloat(old_hero.automatic.parameters, "heal", 0);
				autoHeal.SetActive(true);
				if(unit_new_autoheal){
					unit_new_autoheal.text = HeroStatsTexts.upgradeStatsText((int)oldHealValue, (int)newHealValue, false);
				}
				if(arrowImprovedAutoHeal){
					arrowImprovedAutoHeal.SetActive(newHealValue > oldHealValue);
				}
			} else {
				autoHeal.SetActive(false);
				if(arrowImprovedAutoHeal){
					arrowImprovedAutoHeal.SetActive(false);
				}
			}
		} else {
			autoHeal.SetActive(false);
			if(arrowImprovedAutoHeal){
				arrowImprovedAutoHeal.SetActive(false);
			}
		}

		// The grid is laid out again because rows may have been shown or hidden.
		grid_stats.repositionNow = true;
	}
}
