/*
 * Drives the hero level panel: current level, stats, the token progress bar, and the level-up and
 * speed-up buttons. initialize recomputes every flag and widget from PlayerProfile and
 * CurrentHero.id. It runs on enable and again on unit-upgraded, ability-upgraded and load-hero
 * events, and OnDisable removes the same three handlers. The speed-up button hands the remaining
 * timer value to the gem payment handler through a broadcast.
 */
using Model;
using ServiceMessages;
using UnityEngine;
using Common;
using GameObject = UnityEngine.GameObject;
using InGame.Utils;
using System;

public class ContainerHeroLevel : MonoBehaviour
{
	public GameObject containerUpgrade;
	public GameObject buttonSpeedup;
	public UILabel remaining_time_upgrade;

	public GameObject content_bar;
	public UILabel cost_value;
	public UISprite token_icon;
	public UISprite bar_fill;
	
	public GameObject buttonLevelup;
	public GameObject notificationButtonLevelup;
	public UILabel current_level;
	public UIGrid grid_stats;
	public GameObject max_level_panel;
	public GameObject stats_prefab;
	public GameObject popupTrainingBusy;
	public UILabel upgradeTime;

	// bool to manage different states
	private bool isMaxLevel;
	private bool isUpgrading;
	private bool isReadyToUpgrade;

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
	/// setUnitLevel has to run first. It both writes the level label and yields the max-level flag
	/// that the stats and layout below depend on.
	/// </summary>
	public void initialize(){
		isMaxLevel = setUnitLevel();
		// This is true only while a pending upgrade exists and it belongs to the hero now shown.
		// An upgrade running on another hero leaves it false.
		isUpgrading = PlayerProfile.Instance.data.unit_upgrade != null? PlayerProfile.Instance.data.unit_upgrade.unit == CurrentHero.id : false;
		isReadyToUpgrade = Model.Unit.isUpgradeUnitReady(CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser);
		
		// stats
		showStats(isMaxLevel);
		
		// bar
		fillBar();
		notificationButtonLevelup.SetActive(isReadyToUpgrade);
		// The bar uses one tint while the upgrade is not ready and another once it is.
		bar_fill.color = !isReadyToUpgrade? new Color(0.01568628f, 0.8078432f, 1f, 1f) : new Color(0.7098039f, 1f, 0.2862745f, 1f);
		
		// setup upgrade reqs
		upgradeRequeriments(CurrentHero.id);
		string unit = Lanes.Content.UnitsData[CurrentHero.id].id;
		token_icon.spriteName = unit + "_token2d";
		
		buttonLevelup.GetComponent<UIButton>().isEnabled = isReadyToUpgrade;
		
		// UI distribution
		containerUpgrade.SetActive(!isUpgrading && !isMaxLevel);
		buttonSpeedup.SetActive(isUpgrading);
		max_level_panel.SetActive(isMaxLevel);

		
	}
	
	private void showStats(bool isMaxLevel){
		ShowStats.unit(CurrentHero.id, grid_stats, stats_prefab, isMaxLevel, false, null, false);
	}
	
	private void fillBar(){
		bar_fill.fillAmount = FillBarRequeriments.fillBar(CurrentHero.id, FillBarRequeriments.Type.Unit, false);
	}
	
	/// <summary>
	/// Only the first token entry of the upgrade cost is used. With no token cost both counts stay
	/// 0, so the label reads "0 / 0" with the enough-tokens tag.
	/// </summary>
	private void upgradeRequeriments(string hero_name){
		Upgrade upgrade = Model.Unit.FindUpgrade(hero_name, PlayerProfile.Instance.data, Lanes.Content.Parser);

		int tokens_in_player = 0;
		int tokens_needed = 0;

		if (upgrade.cost.tokens.Count != 0) {
			tokens_in_player = Lanes.UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, Lanes.Content.Parser, hero_name);
			tokens_needed = upgrade.cost.tokens[0].quantity;
		}
		
		// The first tag marks a shortage. For example, holding 12 of 20 needed gives the shortage
		// tag followed by "12 / 20".
		string tokens_string = tokens_needed > tokens_in_player ? "[D51D1DFF]" : "[B5FF49FF]";
		cost_value.text = tokens_string + tokens_in_player.ToString() + "[FFFFFFFF] / " + tokens_needed.ToString();
		upgradeTime.gameObject.SetActive(false);
	}
	
	private bool setUnitLevel(){
		ServiceMessages.Unit unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data, false);
		int maxLevel = Model.Unit.MaxLevel(CurrentHero.id, Lanes.Content.Parser);
		int level = unit.level;
		current_level.text = level.ToString();
		return level == maxLevel;
	}

	/// <summary>
	/// The server message and the IS_UPGRADE_READY broadcast go out only when the local instant
	/// upgrade returns true.
	/// </summary>
	public void OnButtonUpgradePressed(){
		
		if(Model.Unit.InstantUpgrade(CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser)){
			Message req = Message.Create("UnitInstantUpgrade", new object[]{ CurrentHero.id });
			Lanes.ClientSession.instance.Send(req);
			Messenger.Broadcast(MessengerEventsEnum.IS_UPGRADE_READY);
			Debug.Log("upgrading 2.0 unit: " + CurrentHero.id );
		}

	}

	private void startUpgradingHero(string unit){
 		Messenger<string>.Broadcast(MessengerEventsEnum.UNIT_START_UPGRADE, unit);
		isUpgrading = true;
		containerUpgrade.SetActive(false);
		buttonSpeedup.SetActive(true);
	}
	
	public void OnButtonSpeedUpPressed(){

		if (PlayerProfile.Instance.data.unit_upgrade == null) return;

        TimeSpan h = remaining_time_upgrade.GetComponent<TimerHeroUpgrade>().remainingTime;
        Messenger<string>.Broadcast(MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, h.TotalMilliseconds.ToString());
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_LEVELUP, new Common.Parameters());
	}

	private string SetUpgradeTime(int value){
		TimeSpan dateTime = TimeSpan.FromSeconds(value);
		return DateTimeTools.previewCountDown(dateTime);
	}
}
