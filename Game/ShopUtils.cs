/*
 * Builds the reward-range rows that describe a box in two NGUI grids, and separately works out
 * minimum and maximum reward totals from a box's slots. Call init first: it supplies the two grids
 * and the row prefab that AddAtLeast and AddUpTo clone. GachaRewards(Box.InfoOLD) adds an "up to"
 * and an "at least" row for each currency. It adds rare and epic token rows only when hasAtLeast
 * finds a matching player unit, then asks both grids to lay out again. GachaRewards(string) writes
 * its results into the public min/max fields and adds no rows.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


using ServiceMessages;

using InGame.Utils;

using Lanes;

public class ShopUtils {
	/// <summary>
	/// Set only by GachaRewards(string); each range is the slot value minus and plus its spread
	/// field.
	/// </summary>
	public int min_tokens;
	public int max_tokens;
	public int min_materials;
	public int max_materials;
	public int min_gems;
	public int max_gems;

	/// <summary>
	/// Row prefab and target grids; they stay null until init is called, so the Add methods need
	/// init first.
	/// </summary>
	GameObject item;
	UIGrid gridAtLeast;
	UIGrid gridUpTo;

	public void GachaRewards(Box.InfoOLD boxInfo) {
		AddUpTo(boxInfo.gems_max, "icon_currency", "TID_GEMS");
		AddAtLeast(boxInfo.gems_min, "icon_currency", "TID_GEMS");

		AddUpTo(boxInfo.neutral_max, "icon_token", "TID_TOKENS");
		AddAtLeast(boxInfo.neutral_min, "icon_token", "TID_TOKENS");

		AddUpTo(boxInfo.common_max, "icon_token", "TID_TOKEN_COMMON");
		AddAtLeast(boxInfo.common_min, "icon_token", "TID_TOKEN_COMMON");

		// Rare and epic rows appear only if hasAtLeast finds an owned unit of exactly that rarity.
		if(hasAtLeast(Common.Rarity.Rare)) {
			AddUpTo(boxInfo.rare_max, "icon_token_rare", "TID_TOKEN_RARE");
			AddAtLeast(boxInfo.rare_min, "icon_token_rare", "TID_TOKEN_RARE");
		}

		if(hasAtLeast(Common.Rarity.Epic)) {
			AddUpTo(boxInfo.epic_max, "icon_token_epic", "TID_TOKEN_EPIC");
			AddAtLeast(boxInfo.epic_min, "icon_token_epic", "TID_TOKEN_EPIC");
		}

		AddUpTo(boxInfo.materials_max, "gems icon", "TID_MATERIALS");
		AddAtLeast(boxInfo.materials_min, "gems icon", "TID_MATERIALS");
		// The grids lay out the rows just added as children.
		gridAtLeast.repositionNow = true;
		gridUpTo.repositionNow    = true;
	}

	public void init(UIGrid gridAtleast, UIGrid gridUpTo, GameObject item) {
		this.item     = item;
		this.gridAtLeast = gridAtleast;
		this.gridUpTo    = gridUpTo;
	}

	/// <summary>
	/// A count of zero or less adds no row; the count is passed as the argument of the localized
	/// "at least" text.
	/// </summary>
	public void AddAtLeast(int n, string icon, string tooltip = "") {
		if(n > 0) {
			var go = NGUITools.AddChild(gridAtLeast.gameObject, item);
			var mscript = go.GetComponent<ShopItemInfo>();
			mscript.init(LocUtils.Localize("TID_SHOP_LEAST", n.ToString()), icon, tooltip);
		}
	}

	public void AddUpTo(int n, string icon, string tooltip = "") {
		if(n > 0) {
			var go = NGUITools.AddChild(gridUpTo.gameObject, item);
			var mscript = go.GetComponent<ShopItemInfo>();
			mscript.init(LocUtils.Localize("TID_SHOP_UPTO", n.ToString()), icon, tooltip);
		}
	}

	public void GachaRewards(string box_id) {
		var box = Content.Boxes[box_id];
		
		// The totals are reset first because the multi-slot branch adds with +=, so a second call
		// would otherwise build on the first.
		min_tokens = 0;
		max_tokens = 0;
		min_materials = 0;
		max_materials = 0;
		min_gems = 0;
		max_gems = 0;

		// With one slot the range is centred on the base value: tokens 10 and tokens_r 3 give 7 to
		// 13.
		if(box.slots.Count == 1) {
			Box.Slot slot = box.slots.First();
			min_tokens = slot.tokens - slot.tokens_r;
			max_tokens = slot.tokens + slot.tokens_r;
			min_materials = slot.materials - slot.materials_r;
			max_materials = slot.materials + slot.materials_r;
			min_gems = slot.gems - slot.gems_r;
			max_gems = slot.gems + slot.gems_r;
		} else {
			// The maximum adds every slot's upper bound, but the minimum counts only slots whose
			// _p value is exactly 1. Two token slots 10±2 (p 1) and 5±1 (p not 1) give a minimum
			// of 8 and a maximum of 18.
			foreach(Box.Slot slot in box.slots) {
				if(slot.tokens_p == 1) {
					min_tokens += slot.tokens - slot.tokens_r;
				}

				max_tokens += slot.tokens + slot.tokens_r;

				if(slot.materials_p == 1) {
					min_materials += slot.materials - slot.materials_r;
				}

				max_materials += slot.materials + slot.materials_r;

				if(slot.gems_p == 1) {
					min_gems += slot.gems - slot.gems_r;
				}

				max_gems += slot.gems + slot.gems_r;
			}
		}
	}

	bool hasAtLeast(Common.Rarity rarity) {
		// Joins the unit definitions by id with the player's units by name. It keeps only player
		// units above level 0 and below their max level, then reports whether any of the joined
		// definitions has exactly the given rarity.
		IEnumerable<UnitData> lstUnitData = Content.Parser.unitsData.Values
			.Join(PlayerProfile.Instance.data.units.Where(unit => unit.level > 0 && unit.level < Model.Unit.MaxLevel(unit.name, Content.Parser)),
			      u => u.id,
			      p => p.name,
			      (u, p) => u);

		IEnumerable<UnitData> lstUnitDataRarity = lstUnitData.Where(u => u.rarity == rarity);
		return lstUnitDataRarity.Any();
	}
}
