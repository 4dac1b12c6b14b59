/*
 * Fills the hero profile panel for the current hero: name and rarity in the rarity color,
 * category, range, speed and clan badge. It redraws when enabled, when the profile loads and when
 * a hero is loaded, and on a hero load it also replays the panel's tweens. Each redraw also checks
 * whether this hero's upgrade ends within a minute and, if so, schedules a finish broadcast a few
 * seconds after the end.
 */
using UnityEngine;
using System.Collections;
using ServiceMessages;
using System;
using Common;
using GameObject = UnityEngine.GameObject;
using Lanes;

public class ProfileHero : MonoBehaviour {

	public UILabel unit_name;
	public UILabel rarity;
	public UILabel unit_category_label;
	public UISprite unit_category_icon;
	public GameObject unit_category_tooltip;
	public UILabel unit_range;
	public UILabel unit_speed;
	public GameObject clan_exclusive;


	void OnEnable() {
		// Listeners added here are removed in OnDisable, so a hidden panel gets no events; the two
		// calls must stay paired.
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);

		// In case of clicking in upgrade ability
		Messenger.AddListener(MessengerEventsEnum.LOAD_HERO, loadNewHero);

		// Update
		if(!string.IsNullOrEmpty(CurrentHero.id)) {
			UpdateHeroProfile(CurrentHero.id);
		}
	}

	void OnDisable() {
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);

		Messenger.RemoveListener(MessengerEventsEnum.LOAD_HERO, loadNewHero);
	}

	private void ProfileLoaded() {
		UpdateHeroProfile(CurrentHero.id);
	}

	// When click on Upgrade ability button or powerup button
	private void loadNewHero() {
		UpdateHeroProfile(CurrentHero.id);
		PlayTweens.ResetAndPlay(this.gameObject, 5);
	}

	public void UpdateHeroProfile(string hero_name) {

		bool isInvoker = Content.UnitsData[hero_name].category == UnitCategory.Invoker;

		Lanes.UnitData unitData = Content.UnitsData[hero_name];
		string colorRarity = HeroStatsTexts.setColorRarity(unitData.rarity);

		rarity.text = colorRarity + HeroStatsTexts.setRarity(unitData.rarity, unitData.category);
		unit_name.text =  colorRarity + InGame.Utils.LocUtils.Localize(unitData.name);
		unit_category_label.text = InGame.Utils.LocUtils.Localize(getCategoryLabel(unitData.category));
		unit_category_icon.spriteName = UnitCategoryHeroProfileUtils.spriteName(hero_name);
		unit_category_tooltip.GetComponent<Tooltip>().tidText = UnitCategoryHeroProfileUtils.tid(hero_name);

		if (clan_exclusive) {
			clan_exclusive.SetActive(unitData.clanExclusive);
		}

		//Range
		Messages.UnitDescription hero = CoreContent.Units[CurrentHero.id];
		float range = hero.stats.range;
		unit_range.text = HeroStatsTexts.rangeStatsText(range);

		//Speed
		float speed = hero.stats.speed;
		unit_speed.text = HeroStatsTexts.speedStatsText(speed);
		// Speed is hidden for Invoker units.
		unit_speed.gameObject.SetActive(!isInvoker);

		checkIsUpgrading ();
	}

	string getCategoryLabel(UnitCategory category){
		if (category.IsDps()){
			return "TID_DPS";
		}else if (category.IsTank()){
			return "TID_TANK";
		}
		else if (category.IsSupport()){
			return "TID_SUPPORT";
		}
		// Any category that is not DPS, tank or support falls back to the invoker label.
		return "TID_INVOKER";
	}

	/// <summary>
	/// Sometimes, callback unit_upgrade doesnt work so is needed to check manually
	/// </summary>
	private void checkIsUpgrading() {

		//Check to update button UPDATE status
		if(PlayerProfile.Instance.data.unit_upgrade != null && PlayerProfile.Instance.data.unit_upgrade.unit != null && PlayerProfile.Instance.data.unit_upgrade.unit == CurrentHero.id)
		{
			// Reached only when the profile's pending upgrade is for the current hero;
			// upgrade.time is read as seconds.
			var upgrade = Model.Unit.FindUpgrade(PlayerProfile.Instance.data.unit_upgrade.unit, PlayerProfile.Instance.data, Content.Parser);
			var upgradeDuration = new TimeSpan (0, 0, upgrade.time);

			var endTime = PlayerProfile.Instance.data.unit_upgrade.started + upgradeDuration;
			//Add a second to correct the fact that crafts are stored with milliseconds also
			var timeRemaining = endTime - CurrentServerTime.Instance.now()+TimeSpan.FromSeconds(1);

			// Example: 20 seconds left becomes 21 after the added second, giving a 26-second
			// delay. An end time already passed gives a 5-second delay.
			if(timeRemaining.TotalSeconds < 60)
			{
				float delay;
				if(timeRemaining.TotalSeconds > 0)
					delay = (float)timeRemaining.TotalSeconds + 5;
				else
					delay = 5;
				StartCoroutine(checkUpgradingTime(delay));
			}
		}
	}

	private IEnumerator checkUpgradingTime(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		// Unity stops this coroutine if the object is deactivated. The broadcast still requires
		// the object to be active and an upgrade still recorded.
		if(gameObject.activeInHierarchy && PlayerProfile.Instance.data.unit_upgrade != null)
			Messenger.Broadcast(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED);
	}
}
