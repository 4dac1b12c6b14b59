/*
 * Drives the power-up panel of the current hero. Invoker heroes are treated as totems, and their
 * panel covers the minion unit instead of the active ability. initialize sets the totem flag, then
 * the level fields, then the readiness flag and the widgets, because each step reads what the
 * previous one stored. Pressing upgrade sends the server request, applies the same level-up to the
 * local profile, records tracking and broadcasts ABILITY_UPGRADED. This panel and the hero level
 * panel both listen for that event and rebuild.
 */
using Lanes;
using Model;
using ServiceMessages;
using UnityEngine;
using Common;
using GameObject = UnityEngine.GameObject;
using System.Linq;

public class ContainerHeroPowerup : MonoBehaviour
{
	public GameObject containerUpgrade;
	public GameObject content_bar;
	public UILabel cost_value;
	public UISprite material_icon;
	public UISprite bar_fill;
	public GameObject buttonLevelup;
	public GameObject notificationButtonLevelup;
	public UITexture icon;
	public Tooltip icon_tooltip;
	public UILabel current_level;
	public UIGrid grid_stats;
	public GameObject max_level_panel;
	public GameObject stats_prefab;
	public UILabel NeedsHeroLevel;
	public UILabel title_label;

	// bool to manage different states
	private bool isMaxLevel;
	private bool isReadyToUpgrade;
	private bool isTotem;
	/// <summary>
	/// This is true when the hero's level is above the shown power or minion level, which is what
	/// allows another power-up.
	/// </summary>
	private bool RequireLevel;
	/// <summary>
	/// The shown power or minion level is kept for the "need hero level" text, which asks for level
	/// + 1.
	/// </summary>
	private int level;

	void OnEnable() {
		initialize();
		Messenger.AddListener(MessengerEventsEnum.UNIT_UPGRADED, initialize);
		Messenger<bool>.AddListener(MessengerEventsEnum.ABILITY_UPGRADED, abilityUpgraded);
		Messenger.AddListener(MessengerEventsEnum.LOAD_HERO, initialize);
	}
	
	
	void OnDisable() {
		Messenger.RemoveListener(MessengerEventsEnum.UNIT_UPGRADED, initialize);
		Messenger<bool>.RemoveListener(MessengerEventsEnum.ABILITY_UPGRADED, abilityUpgraded);
		Messenger.RemoveListener(MessengerEventsEnum.LOAD_HERO, initialize);
	}

	void abilityUpgraded(bool b){
		initialize();
	}
	
	/// <summary>
	/// setLevel must run before the readiness check and the NeedsHeroLevel text, since it fills
	/// RequireLevel and level.
	/// </summary>
	public void initialize(){
		isTotem = Lanes.Content.UnitsData[CurrentHero.id].category == UnitCategory.Invoker;
		isMaxLevel = setLevel(isTotem);
		// Readiness needs all three: resources ready, not at max, and the hero level above the
		// power level. For example, hero level 5 with power level 5 is not ready whatever the
		// materials.
		isReadyToUpgrade = Model.Unit.isUpgradePowerReady(CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser) && !isMaxLevel && RequireLevel;

		title_label.text = !isTotem? InGame.Utils.LocUtils.Localize("TID_ACTIVE_ABILITY") : InGame.Utils.LocUtils.Localize("TID_MINIONS");
		
		// stats
		showStats();
		
		// bar
		fillBar();
		notificationButtonLevelup.SetActive(isReadyToUpgrade);
		bar_fill.color = !isReadyToUpgrade? new Color(0.01568628f, 0.8078432f, 1f, 1f) : new Color(0.7098039f, 1f, 0.2862745f, 1f);
		
		// setup button
		upgradeRequeriments(CurrentHero.id);
		setIcon();
		buttonLevelup.GetComponent<UIButton>().isEnabled = isReadyToUpgrade;
		NeedsHeroLevel.text = InGame.Utils.LocUtils.Localize("TID_YOU_NEED_HERO_LEVEL", InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[CurrentHero.id].name), (level + 1).ToString());
		// The hero-level hint shows exactly when the hero level is the blocker.
		NeedsHeroLevel.gameObject.SetActive(!RequireLevel);
		icon_tooltip.text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[CurrentHero.id].powerup_desc);

		// UI distribuition
		max_level_panel.SetActive(isMaxLevel);
		containerUpgrade.SetActive(!isMaxLevel);
	}
	
	/// <summary>
	/// Totems show the stats of their minion unit. Other heroes show their active ability at the
	/// current power level.
	/// </summary>
	private void showStats(){
		if (isTotem) {
			string minion = Lanes.Content.Parser.totems[CurrentHero.id].minion;
			ShowStats.unit(minion, grid_stats, stats_prefab, isMaxLevel, true, null, false);
		}
		else
		{
			ShowStats.ability(Lanes.CoreContent.Units[CurrentHero.id].active, Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data, false).power_level, grid_stats, stats_prefab, isMaxLevel, false);
		}
	}
	
	private void fillBar(){
		bar_fill.fillAmount = FillBarRequeriments.fillBar(CurrentHero.id, FillBarRequeriments.Type.Powerup, isTotem);
	}
	
	/// <summary>
	/// Totems take the level of the minion unit, looked up with the true flag. Others take the
	/// hero's power_level. Both are compared to the hero's own max level.
	/// </summary>
	private bool setLevel(bool isTotem){
		int maxLevel = Model.Unit.MaxLevel(CurrentHero.id, Lanes.Content.Parser);
		level = 0;
		
		ServiceMessages.Unit unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data, false);
		if (isTotem) {
			string minion = Lanes.Content.Parser.totems[CurrentHero.id].minion;
			ServiceMessages.Unit powLevel = Model.Unit.FindUnit(minion, PlayerProfile.Instance.data, true);
			level = powLevel.level;
		} else {
			level = unit.power_level;
		}	
		
		current_level.text = level.ToString();
		RequireLevel = unit.level > level;
		return level == maxLevel;
	}
	
	/// <summary>
	/// Only the first material of the power-up cost counts. With no materials the label reads "0 /
	/// 0" with the enough tag, and the icon keeps its previous sprite.
	/// </summary>
	private void upgradeRequeriments(string hero_name){
		Upgrade upgrade = Model.Unit.FindUpgrade(hero_name, PlayerProfile.Instance.data, Lanes.Content.Parser);

		Bundle bundle = null;
		bundle = upgrade.powerup_cost;

		int materials_in_player = 0;
		int materials_needed = 0;
		string material_name;
		if (bundle.materials.Count != 0) {
			material_name = bundle.materials[0].id;
			materials_in_player = Lanes.UnitExtensions.GetNumMaterials(PlayerProfile.Instance.data, Lanes.Content.Parser, material_name);
			materials_needed = bundle.materials[0].quantity;
			material_icon.spriteName = Lanes.Content.Materials[bundle.materials[0].id].icon;
		}
		
		string color = materials_needed > materials_in_player ? "[D51D1DFF]" : "[B5FF49FF]";
		cost_value.text = color + materials_in_player.ToString() + "[FFFFFFFF] / " + materials_needed.ToString();
		
	}

	private void setIcon () {
		string end = isTotem ? "_minion" : "_powerup_icon";
		// The texture comes from Resources under "Powerups/" plus the unit prefab name, with
		// "_minion" for totems and "_powerup_icon" otherwise.
		icon.mainTexture = Resources.Load("Powerups/" + Lanes.Content.UnitsData[CurrentHero.id].prefab + end) as Texture;
	}
	
	/// <summary>
	/// Tracking runs after the local LevelUp call, so it reads whatever level that call left in the
	/// profile.
	/// </summary>
	public void OnButtonUpgradePressed(){
		if (isTotem) {
			Message req = Message.Create("LevelUpMinions", new object[]{CurrentHero.id});
			ClientSession.instance.Send(req);
			Model.Unit.LevelUpMinions(CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser);
			TrackUpgradeMinions();
		} else {
			Message req = Message.Create("UnitLevelUpPowerup", new object[]{CurrentHero.id});
			ClientSession.instance.Send(req);
			Model.Unit.LevelUpPowerup(CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser);
			TrackUpgradePowerup();
		}
		// This broadcast is what rebuilds this panel and the level panel with the new values.
		Messenger<bool>.Broadcast(MessengerEventsEnum.ABILITY_UPGRADED, isTotem);
	}
	
	private void TrackUpgradePowerup () {
		Upgrade upgrade = Model.Unit.FindUpgrade(CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser);
		ServiceMessages.Unit powerup = PlayerProfile.Instance.data.units.Where(o => o.name == CurrentHero.id).FirstOrDefault();

		TrackingClient.trackCost(upgrade.powerup_cost, "powerup_level_up", CurrentHero.id, powerup.power_level.ToString());
		TrackingClient.trackLevelUp(powerup.power_level, "powerup");
		TrackingClient.trackTransaction(CurrentHero.id, "powerup_level_up", "PURCHASE", Tracking.ProductFromGems(0), Tracking.ProductFromBundle(upgrade.powerup_cost));
	}

	private void TrackUpgradeMinions () {
		Upgrade upgrade = Model.Unit.FindUpgrade(CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser);
		ServiceMessages.Unit unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data, false);
		// The totem's minion is looked up by the unit's name from the totem table.
		string minion = Lanes.Content.Parser.totems[unit.name].minion;
		ServiceMessages.Unit powerup = Model.Unit.FindUnit(minion, PlayerProfile.Instance.data, true);
		
		TrackingClient.trackCost(upgrade.powerup_cost, "minion_level_up", powerup.name, powerup.level.ToString());
		TrackingClient.trackLevelUp(powerup.level, "minion");
		TrackingClient.trackTransaction(powerup.name, "minion_level_up", "PURCHASE", Tracking.ProductFromGems(0), Tracking.ProductFromBundle(upgrade.powerup_cost));
	}
	
}
