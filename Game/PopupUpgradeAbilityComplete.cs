/*
 * Fills the upgrade-complete popup for the current hero and then activates it. For a totem, the
 * icon is the hero's minion texture, and the avatar, level and stats come from the totem's minion
 * unit. Otherwise the powerup icon and power level are shown with the active ability's stats.
 */
using UnityEngine;
using Lanes;
using static Lanes.MetaContentParser;
using ServiceMessages;
using InGame.Utils;

// Main class to populate stats in popup when view POWERUP or VIEW TOTEM stats
public class PopupUpgradeAbilityComplete : MonoBehaviour {

	public UITexture icon;
	public GameObject icon_base;
	public UILabel level_value;
	public UI2DSprite avatar;
	public UIGrid grid_stats;
	public GameObject stat_prefab;

	void OnDisable()
	{
		if (XPController.Instance.isNewXP())
		{
			XPController.Instance.showPanel(true);
		}
	}

	public void Initialize(bool isTotem) {

		if(isTotem) {

			// Getting Old and new unit names and loading sprites
			// old
			ServiceMessages.Unit oldTotem = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data);

			icon.mainTexture = Resources.Load("Powerups/" + Content.UnitsData[CurrentHero.id].prefab + "_minion") as Texture;

			// new
			string newTotemMinion = Content.Parser.totems[oldTotem.name].minion;
			// The minion name comes from the totem table keyed by the profile unit's name. The
			// true flag is the same one ShowStats passes for totem units.
			ServiceMessages.Unit newTotem = Model.Unit.FindUnit(newTotemMinion, PlayerProfile.Instance.data, true);

			avatar.sprite2D = newTotem.GetAvatarS(Avatar.Hud);
			level_value.text = newTotem.level.ToString();

			// Stats
			bool isMaxLevel = false;
			ShowStats.unit(newTotemMinion, grid_stats, stat_prefab, isMaxLevel, isTotem, null, true);
		}

		else {
			// Getting new unit and loading sprites
			ServiceMessages.Unit newHero = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data);

			avatar.sprite2D = newHero.GetAvatarS(Avatar.Hud);

			icon.mainTexture = Resources.Load("Powerups/" + Content.UnitsData[CurrentHero.id].prefab + "_powerup_icon") as Texture;
			icon_base.SetActive(true);

			level_value.text = newHero.power_level.ToString();

			// Stats
			bool isMaxLevel = false;
			// Passing power_level minus one makes ShowStats compare the previous level with the
			// new one: at power level 3 it reads levels[1] and levels[2].
			ShowStats.ability(CoreContent.Units[CurrentHero.id].active, Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data).power_level - 1, grid_stats, stat_prefab, isMaxLevel, true);
		}

		this.gameObject.SetActive(true);
	}
}
