/*
 * Fills a tooltip for an enemy hero. Awake finds the child widgets by fixed transform paths, so
 * they must exist before Initialize runs. Initialize sets the localized name, the level as "L"
 * plus the number, the powerup icon and the category sprite. Every frame the base and bar depths
 * are reset so the bars draw above the base.
 */
using System.Linq;
using UnityEngine;

public class TooltipCtrl : MonoBehaviour {
	UISprite healthBarSprite;
	UISprite shieldBarSprite;
	UISprite baseSprite;
	UILabel nameLabel;
	UILabel descrLabel;
	UITexture powerupTex;
	UISprite categorySprite;

	void Awake() {
		healthBarSprite = transform.Find("HealthBar").GetComponent<UISprite>();
		shieldBarSprite = transform.Find("ShieldBar").GetComponent<UISprite>();
		baseSprite = transform.Find("base").GetComponent<UISprite>();
		nameLabel = transform.Find("powerup1/Label_name").GetComponent<UILabel>();
		descrLabel = transform.Find("powerup1/Label_description").GetComponent<UILabel>();
		powerupTex = transform.Find("powerup1/Icon Powerup").GetComponent<UITexture>();
		categorySprite = transform.Find("powerup1/icon category").GetComponent<UISprite>();
	}

	public void Initialize(string heroName) {
		nameLabel.text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[heroName].name);

		// Uses the first enemy-team config, and heroName must appear both in its units and in
		// UnitsData.
		var config = GameManager.Instance.gameInfo.playersConfig.Where(p => p.connection.team == GameManager.Instance.GetEnemyTeam()).FirstOrDefault ();
		var unit = config.units.Find(o => o.name == heroName);

		descrLabel.text = "L" + unit.level;

		// Loads "Powerups/<prefab>_powerup_icon". The as cast yields null when the resource is
		// missing or not a texture.
		powerupTex.mainTexture = Resources.Load("Powerups/" + Lanes.Content.UnitsData[unit.name].prefab + "_powerup_icon") as Texture;

		categorySprite.spriteName = UnitCategoryHeroProfileUtils.spriteName(heroName);
	}

	void Update()
	{
		NormalizeHealthDepths ();
	}

	void NormalizeHealthDepths()
	{
		baseSprite.depth = 40;
		healthBarSprite.depth = 41;
		shieldBarSprite.depth = 41;
	}
}
