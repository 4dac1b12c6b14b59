/*
 * Fills the hero description icon grid for CurrentHero.id: element, category, optional magic,
 * magic-resistance and piercing badges, and the power-up icon. Badges whose stat is zero or false
 * are switched off, and the grid is repositioned last so the layout follows those toggles.
 */
using Lanes;
using UnityEngine;
using InGame.Utils;
using System;

public class FillGridIconsDescHero : MonoBehaviour {
	public UIGrid gridIcons;
	public GameObject element;
	public GameObject category;
	public GameObject magic;
	public GameObject antimagic;
	public GameObject piercing;
	public GameObject powerup;
	public GameObject powerup_base;


	
	public void populateIcons()
	{
		// The sprite name is "icon_material_" plus the lowercased element name. The label key uses
		// the element name unchanged.
		element.GetComponent<UISprite>().spriteName = "icon_material_" + Content.UnitsData[CurrentHero.id].element.ToString().ToLower();
		element.GetComponentInChildren<UILabel>().text = LocUtils.Localize("TID_LEVEL_CHAR" + Content.UnitsData[CurrentHero.id].element.ToString());
		
		category.GetComponent<UISprite>().spriteName = UnitCategoryHeroProfileUtils.spriteName(CurrentHero.id);
		category.GetComponentInChildren<UILabel>().text = LocUtils.Localize ( UnitCategoryHeroProfileUtils.tid(CurrentHero.id));

		var unit = CoreContent.Units[CurrentHero.id];
		// The magic badge appears only for positive magic damage. Resistance and piercing follow
		// the same show-if-present pattern below.
		magic.SetActive(unit.stats.magic_dps > 0);
		magic.GetComponentInChildren<UILabel>().text = LocUtils.Localize("TID_TOOLTIP_MAGIC_DAMAGE");

		antimagic.SetActive(unit.stats.magic_resistance > 0);
		antimagic.GetComponentInChildren<UILabel>().text = LocUtils.Localize("TID_TOOLTIP_MAGICRES");

		piercing.SetActive(unit.stats.hitParams.shield_piercing);
		piercing.GetComponentInChildren<UILabel>().text = LocUtils.Localize("TID_TOOLTIP_PIERCING");

		bool isInvoker = Content.UnitsData[CurrentHero.id].category == Common.UnitCategory.Invoker;
		string file = "Powerups/" + Content.UnitsData[CurrentHero.id].prefab;
		// Invokers load the "_minion" image and hide the power-up base. Other units load
		// "_powerup_icon".
		string end = !isInvoker ? "_powerup_icon" : "_minion";
		powerup.GetComponentInChildren<UITexture>().mainTexture = Resources.Load(file + end) as Texture;
		powerup_base.SetActive(!isInvoker);
		// The key is built from the upper-cased id, so an id "abc" looks up
		// "TID_ABC_POWERUP_SHORT".
		powerup.GetComponentInChildren<UILabel>().text = LocUtils.Localize("TID_" + CurrentHero.id.ToUpper() + "_POWERUP_SHORT");
		
		gridIcons.Reposition();
	}
}
