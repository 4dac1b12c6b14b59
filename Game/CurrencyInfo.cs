/*
 * Fills one currency row with an amount label, a localized title and an icon chosen by Type. Token
 * amounts are scaled by the player's rank multiplier before they are shown. initAtLeast scales
 * Rare and Epic amounts the same way, spawns a small currency-row prefab under the table and sets
 * it up through that prefab's own init. ShowAtLeast sizes the base sprite for the number of "at
 * least" rows and shows the table only when there is at least one row.
 */
using UnityEngine;
using InGame.Utils;
using System.Linq;
using Lanes;
using ServiceMessages;
using System;

public class CurrencyInfo : MonoBehaviour {
	public UILabel amount;
	public UISprite spr;
	public UILabel title;
	[Header("Not used in currency_info")]
	public UISprite guaranteed_token;
	[Header("Not used in currency_info_small")]
	public UITable table;
	public GameObject currency_info_small_prefab;
	public GameObject shop_at_least_prefab;
	public UISprite base_sprite;
	
	public enum Type {Tokens, Gems, Materials, CoinEpic, Rare, Epic, Guaranteed}

	/// <summary>
	/// Reads the gacha token multiplier for the player's current rank; the rank is looked up by its
	/// string form, so a rank missing from ranks throws.
	/// </summary>
	public static float GetTokensMultiplier () {
		PublicProfile pub = PlayerProfile.Instance.data.pub;
		return Lanes.Content.Parser.ranks[pub.rank.ToString()].gacha_token_multiplier;
	}
	public void init(string quantity, CurrencyInfo.Type type, string guaranteed = "") {
		if (type == CurrencyInfo.Type.Tokens) {
			float multiplier = GetTokensMultiplier();
			// The quantity may be one number or a range: spaces are removed, the text is split on
			// '-', each part is scaled and rounded, and the parts are joined again with " - ". For
			// example, "10 - 20" with a multiplier of 1.5 becomes "15 - 30".
			string[] str = quantity.Replace(" ", string.Empty).Split('-');
			string[] quantityStr = str.Select(v => Mathf.RoundToInt(float.Parse(v) * multiplier).ToString()).ToArray();
			quantity = string.Join(" - ", quantityStr);
		}
		amount.text = quantity;
		switch (type) {
		case Type.Gems:
			title.text = LocUtils.Localize("TID_GEMS");
			spr.spriteName = "icon_gems";
			// Gems, Materials and CoinEpic collapse the "at least" area: the base height becomes
			// 75 and the table is hidden if there is one.
			ShowAtLeast(0);
			break;
		case Type.Tokens:
			title.text = LocUtils.Localize("TID_TOKENS");
			spr.spriteName = "icon_tokens";
			break;
		case Type.Materials:
			title.text = LocUtils.Localize("TID_MATERIALS");
			spr.spriteName = "icon_materials";
			ShowAtLeast(0);
			break;
		case Type.CoinEpic:
			title.text = LocUtils.Localize("TID_COIN_EPIC");
			spr.spriteName = "icon_coin_epic";
			ShowAtLeast(0);
			break;
		case Type.Rare:
			title.text = LocUtils.Localize("TID_RARE");
			spr.spriteName = "icon_token_rare";
			break;
		case Type.Epic:
			title.text = LocUtils.Localize("TID_EPIC");
			spr.spriteName = "icon_token_epic";
			break;
		case Type.Guaranteed:
			// An empty unit name leaves the title and icon unchanged. Otherwise the unit is looked
			// up, which throws for an unknown key, and the generic icon is swapped for that unit's
			// token sprite.
			if (!string.IsNullOrEmpty(guaranteed)) {
				UnitData unit = Content.UnitsData[guaranteed];
				title.text = LocUtils.Localize(unit.name);
				spr.gameObject.SetActive(false);
				guaranteed_token.gameObject.SetActive(true);
				guaranteed_token.spriteName = guaranteed+"_token2d";
			}
			break;
		}
	}
	
	public void initAtLeast(string quantity, CurrencyInfo.Type type, string guaranteed = "") {
		if (type == Type.Epic || type == Type.Rare) {
			float multiplier = GetTokensMultiplier();
			// Keeps any non-digit prefix and scales only the numeric rest, so "x5" with a
			// multiplier of 2 becomes "x10". The quantity must contain at least one digit.
			int firstDigit = quantity.IndexOfAny("0123456789".ToCharArray());
			quantity = quantity.Substring(0, firstDigit)+Mathf.RoundToInt(float.Parse(quantity.Substring(firstDigit))*multiplier).ToString();
		}
		GameObject child = NGUITools.AddChild(table.gameObject,currency_info_small_prefab);
		// The child's init scales only the Tokens type, so Rare and Epic amounts are scaled once,
		// here.
		child.GetComponent<CurrencyInfo>().init(quantity, type, guaranteed);
	}
	
	public void AddAtLeastPrefab() {
		// Clears the table first so that repeated calls leave a single copy of the prefab.
		NGUITools.DestroyChildren(table.transform);
		NGUITools.AddChild(table.gameObject,shop_at_least_prefab);
	}
	
	public void ShowAtLeast(int num) {
		// Only values 0 to 3 set a height; any other value keeps the current height but still
		// toggles the table.
		if (num == 0) base_sprite.height = 75;
		if (num == 1) base_sprite.height = 183 ;
		if (num == 2) base_sprite.height = 253;
		if (num == 3) base_sprite.height =323;
		// The small prefab has no table, so it stops once the height is set.
		if (table == null) {
			return;
		}
		table.gameObject.SetActive(num > 0);
		table.repositionNow = num > 0;
	}
}
