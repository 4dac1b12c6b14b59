/*
 * Fills a UI grid with stat rows for a unit ability or a unit, where each row shows a value and
 * the gain to the next level. Every entry point clears the grid, builds rows through AddStat from
 * one shared stat prefab, and sets repositionNow so the grid lays the rows out again. Abilities
 * read numbers from the ability's parameter strings after the level value is substituted. Units
 * are compared by applying level modifiers for two adjacent levels.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;
using InGame.Utils;
using Lanes;
using Messages;
using ServiceMessages;
using Common;
using GameObject = UnityEngine.GameObject;

public static class ShowUnitStats
{
	/// <summary>
	/// Stats are checked, and rows added, in this order, and a stat missing from the parameters
	/// gets no row.
	/// </summary>
	private static List<string> search_params = new List<string>() { "damage", "magic_damage", "hp_regen" , "magic_dps", "stun_time" ,"mvt_speed" , "attack_speed", "shield", "heal" };

	public static void ability(Messages.UnitPower ability, int ability_level, UIGrid grid_stats, GameObject stat_prefab)
	{
		List<string> actual_params = ability.parameters;
		List<string> plus1_params = new List<string>(actual_params);
		List<string> final_params = new List<string>(actual_params);

		// ability_level is 1-based: levels[ability_level - 1] is the current level and
		// levels[ability_level] is the next, so a next level must exist.
		float value_ability = ability.levels[ability_level - 1];
		float value_plus1 = ability.levels[ability_level];

		// plus1_params holds the current level and final_params holds the next, so the modifier
		// below is next minus current.
		Parameter.Replace(plus1_params, value_ability, "{L}");
		Parameter.Replace(final_params, value_plus1, "{L}");

		NGUITools.DestroyChildren(grid_stats.transform); 

		foreach (var stat in search_params) {

			string param_actual= Parameter.FindParameter(plus1_params, stat);
			string param_final= Parameter.FindParameter(final_params, stat);

			if (!string.IsNullOrEmpty(param_actual))
			{
				try
				{
					// Example: current 12 and next 15 give a row showing 12 with a modifier of 3,
					// and Mathf.Abs drops any sign.
					float modifier = float.Parse(param_final, CultureInfo.InvariantCulture) - float.Parse(param_actual, CultureInfo.InvariantCulture);
					AddStat(stat, Mathf.Abs(float.Parse(param_actual, CultureInfo.InvariantCulture)).ToString(), Mathf.Abs(modifier), grid_stats, stat_prefab);
				}catch{
					if(stat == "attack_speed" || stat == "mvt_speed")
					{
						param_actual = Parameter.FindParameter(plus1_params, "time");
					}                      
					AddStat(stat, param_actual, 0, grid_stats, stat_prefab);
				}
			}
		}
		grid_stats.repositionNow = true;
	}

	/// <summary>
	/// Works like ability but for the last level: no next level is read, so every row has a zero
	/// modifier.
	/// </summary>
	public static void abilityMaxLevel(Messages.UnitPower ability, int ability_level, UIGrid grid_stats, GameObject stat_prefab)
	{
		List<string> actual_params = ability.parameters;
		List<string> plus1_params = new List<string>(actual_params);

		float value_ability = ability.levels[ability_level - 1];

		Parameter.Replace(plus1_params, value_ability, "{L}");

		NGUITools.DestroyChildren(grid_stats.transform); 

		foreach (var stat in search_params) {

			string param_actual= Parameter.FindParameter(plus1_params, stat);

			if (!string.IsNullOrEmpty(param_actual))
			{
				if(stat == "attack_speed" || stat == "mvt_speed")
				{
					param_actual = Parameter.FindParameter(plus1_params, "time");
				}
				AddStat(stat, Mathf.Abs(float.Parse(param_actual, CultureInfo.InvariantCulture)).ToString(), 0, grid_stats, stat_prefab);

			}
		}
		grid_stats.repositionNow = true;
	}

	public static void abilityTotemUnits(ServiceMessages.Unit unit, UIGrid grid_stats, GameObject stat_prefab, int upgradevalue = 0)
	{
		NGUITools.DestroyChildren(grid_stats.transform); 
		UnitDescription description = CoreContent.Units[unit.name].Copy();
		UnitDescription descriptionPlus = CoreContent.Units[unit.name].Copy();

		// unit.level is shifted while the modifiers are applied and restored to its original
		// level afterwards.
		unit.level = unit.level - upgradevalue;
		// Example with level 5 and upgradevalue 1: description is built at level 4 and
		// descriptionPlus at 5, and the level ends at 5 again. With upgradevalue 0 they are 5 and
		// 6.
		CoreContent.ContentParser.ApplyLevelModifiers(unit, description);
		unit.level = unit.level + 1;
		CoreContent.ContentParser.ApplyLevelModifiers(unit, descriptionPlus);
		unit.level = unit.level - 1 + upgradevalue;
      

		// add stats
		if (description.stats.magic_dps > 0) {
			AddStat("magicdps", description.stats.magic_dps.ToString(), descriptionPlus.stats.magic_dps - description.stats.magic_dps, grid_stats, stat_prefab);
		} else {
			AddStat("damage", description.stats.dps.ToString(), descriptionPlus.stats.dps - description.stats.dps, grid_stats, stat_prefab);
		}

		if(description.stats.hp != descriptionPlus.stats.hp ) AddStat("hp", description.stats.hp.ToString(), descriptionPlus.stats.hp - description.stats.hp, grid_stats, stat_prefab);
		if(description.stats.shield != descriptionPlus.stats.shield ) AddStat("shield", description.stats.shield.ToString(), descriptionPlus.stats.shield - description.stats.shield, grid_stats, stat_prefab);

		grid_stats.repositionNow = true;
	}

	public static void abilityTotemUnitsComplete(ServiceMessages.Unit unit, UIGrid grid_stats, GameObject stat_prefab)
	{
		// Passes 1 so the rows compare the previous level with the current one.
		abilityTotemUnits(unit, grid_stats, stat_prefab, 1);
	}

	private static void AddStat(string s, string value, float modifier, UIGrid grid_stats, GameObject stat_prefab)
	{
		// The prefab needs a child named icon with a UISprite, plus a UILabel and a Tooltip on its
		// root. Example: mvt_speed gets the sprite icon_mvt_speed and the tooltip key
		// TID_TOOLTIP_MVT_SPEED.
		GameObject go = NGUITools.AddChild(grid_stats.gameObject, stat_prefab);

		string icon = "icon_" + s;
		if(s == "magicdps")
		{
			icon = "icon_magic_damage";
		}
		go.transform.FindChild("icon").GetComponent<UISprite>().spriteName = icon;
		go.GetComponent<UILabel>().text = HeroStatsTexts.statsText(s, value, modifier);
		go.GetComponent<Tooltip>().tidText = LocUtils.Localize("TID_TOOLTIP_" + s.ToUpper());
	}
}
