/*
 * Builds the display strings for hero stats and rarity. Numbers are joined with colour tags and
 * localized unit suffixes, and range and speed values are mapped to localized category labels.
 * Rarity and category together form a localization key. Every method is static and stateless, so
 * the panels that show hero data can call them in any order.
 */
using UnityEngine;
using Common;

public static class HeroStatsTexts {
	/// <summary>
	/// A modifier of zero or less adds nothing. For example, s "dps", value "40" and modifier 5
	/// give "40", a colour tag, "+5", a colour tag and the localized per-second suffix.
	/// </summary>
	public static string statsText(string s, string value, float modifier){
		string t = value;
		if(modifier > 0)
			t += "[B5FF49FF]+" + modifier;
		if(s == "hp_regen" || s == "magicdps" || s == "dps") t += "[FFFFFFFF]" + InGame.Utils.LocUtils.Localize("TID_SLASH_SEC");
		if(s == "stun_time" || s == "attack_speed" || s == "mvt_speed") t += "[FFFFFFFF]" + InGame.Utils.LocUtils.Localize("TID_GEN_TIME_SECONDS_ABR");
		return t;
	}

	public static string upgradeStatsText(int value, int valueMod, bool dps){
		// If valueMod equals value, only value is shown. For example, 100 and 110 give "100"
		// followed by a colour tag and "+10".
		string t = (value == valueMod) ? string.Empty : "[B5FF49FF]+" + (valueMod - value);
		string res = value + t;
		if(dps) res += "[FFFFFFFF]" + InGame.Utils.LocUtils.Localize("TID_SLASH_SEC");
		return res;
	}

	public static string rangeStatsText(float stat)
	{
		string res;
		
		// The upper bounds are inclusive: 8 is melee, 10 is medium, 15.5 is long.
		if (stat <= 8)
			res = InGame.Utils.LocUtils.Localize("TID_RANGE_MELEE");
		else if (stat <= 15)
			res = InGame.Utils.LocUtils.Localize("TID_RANGE_MEDIUM");
		else
			res = InGame.Utils.LocUtils.Localize("TID_RANGE_LONG");
		
		return res;
	}
	
	public static string speedStatsText(float stat)
	{
		string res;
		
		// Only the slow band has an exclusive upper bound, so exactly 6.5 falls into average and
		// 5.5 is very slow.
		if (stat <= 5.5f)
			res = InGame.Utils.LocUtils.Localize("TID_SPEED_VERYSLOW");
		else if (stat < 6.5f)
			res = InGame.Utils.LocUtils.Localize("TID_SPEED_SLOW");
		else if (stat <= 7.5f)
			res = InGame.Utils.LocUtils.Localize("TID_SPEED_AVERAGE");
		else if (stat <= 8.5f)
			res = InGame.Utils.LocUtils.Localize("TID_SPEED_FAST");
		else
			res = InGame.Utils.LocUtils.Localize("TID_SPEED_VERYFAST");
		
		return res;
	}
	
	/// <summary>
	/// The key is the category prefix plus the rarity suffix, so a rare TitanTank gives
	/// "TID_TITAN_RARITY_RARE". A rarity outside the listed cases leaves the suffix empty.
	/// </summary>
	public static string setRarity(Common.Rarity rarity, UnitCategory category)
	{
		string res_type = string.Empty;
		string res_rarity = string.Empty;
		
		switch (rarity)
		{
		case (Common.Rarity.Epic):
			res_type = "_EPIC";
			break;
		case (Common.Rarity.Rare):
			res_type = "_RARE";
			break;
		case (Common.Rarity.Common):
		case (Common.Rarity.None):
			res_type = "_COMMON";
			break;
		}
		switch(category){
		case (UnitCategory.Invoker):
			res_rarity = "TID_TOTEM_RARITY";
			break;
		case(UnitCategory.TitanDps):
		case(UnitCategory.TitanSupport):
		case(UnitCategory.TitanTank):
		case(UnitCategory.TitanHealer):
			res_rarity = "TID_TITAN_RARITY";
			break;
		default:
			res_rarity = "TID_HERO_RARITY";
			break;
		}
		return InGame.Utils.LocUtils.Localize(res_rarity + res_type);
	}
	
	/// <summary>
	/// Rarities outside the listed cases keep the initial tag.
	/// </summary>
	public static string setColorRarity(Common.Rarity rarity)
	{
		string res_color = "[FFFFFFFF]";
		
		switch (rarity)
		{
		case (Common.Rarity.Epic):
			res_color = "[FF34FF]";
			break;
		case (Common.Rarity.Rare):
			res_color = "[00BCFDFF]";
			break;
		case (Common.Rarity.Common):
		case (Common.Rarity.None):
			res_color = "[AEAEAEFF]";
			break;
		}
		
		return res_color;
	}

}
