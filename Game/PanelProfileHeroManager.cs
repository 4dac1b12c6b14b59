/*
 * Runs the hero profile screen and the hero upgrade cycle. showHero picks the locked, new-hero,
 * normal or sponsored panel for CurrentHero. An upgrade is sent to the server and applied locally,
 * a notification is scheduled and tracking is recorded. When the timer ends, the server is asked
 * whether the upgrade is ready. A positive reply clears the profile's pending upgrade, starts any
 * queued hero, requests the profile and sets isUpgradeFinish. The completed popup then appears on
 * the next profile load. Server replies are subscribed from Awake to OnDestroy, while Messenger
 * listeners exist only while the component is enabled.
 */
using UnityEngine;
using System.Collections;

using ServiceMessages;

using Lanes;

public class PanelProfileHeroManager : MonoBehaviour{
	
	public Unit hero;

	public GameObject popupAbilityUpgradeCompleted;
	private GameObject currentPanel;
	public GameObject panelLocked;
	public GameObject panelProfileHero;
	public GameObject containerOptNavigations;
	public GameObject popupUpgradeCompleted;
	public GameObject popupTrainingBusy;
	public GameObject back_button;
	public GameObject panelSponsoredProfile;
	public GameObject panelHeader;
		
	/// <summary>
	/// Set by a positive ready reply and read by ProfileLoaded. showHero and upgradeIsReady reset
	/// it, so the popup shows once.
	/// </summary>
	private bool isUpgradeFinish;

	/// <summary>
	/// Hero id queued through UPGRADE_NEXT_HERO and started right after the current upgrade is
	/// confirmed. It is cleared on enable and once started.
	/// </summary>
	private string nextHeroToUpgrade;

	void Awake(){
		ClientSession.instance.OnMessage += UpgradeConfirmation;
	}

	void OnDestroy(){
		ClientSession.instance.OnMessage -= UpgradeConfirmation;
	}
	
	private void OnEnable(){
		panelHeader.SetActive (false);
		Messenger.AddListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);		
		Messenger.AddListener(MessengerEventsEnum.UPGRADE_HERO_FROM_TRAINING_POPUP, OnButtonUpgradePressed);
		Messenger<string>.AddListener(MessengerEventsEnum.UPGRADE_NEXT_HERO, delayUpgradeNextHero);
		Messenger.AddListener(MessengerEventsEnum.IS_UPGRADE_READY, upgradeIsReady);
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		
		showHero();	
		
		Messenger.AddListener(MessengerEventsEnum.LOAD_HERO, showHero);
		Messenger<bool>.AddListener(MessengerEventsEnum.ABILITY_UPGRADED, openPopupAbilityUpgradeCompleted);
		Messenger<string>.AddListener(MessengerEventsEnum.UNIT_START_UPGRADE, startUpgradingHero);
		nextHeroToUpgrade = null;
	}

	private void showHero(){
		hero = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data, false);
		var isSponsored = Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Content.Parser, hero.name);
		// A level-0 hero is treated as locked unless it is sponsored. A sponsored level-0 hero
		// goes on to the new-hero or normal branch.
		if (hero.level == 0 && !isSponsored){
			containerOptNavigations.SetActive(true);
			panelLocked.SetActive(true);
			panelProfileHero.SetActive(false);
			panelLocked.GetComponent<PanelHeroLocked>().createPanel();
			panelSponsoredProfile.SetActive(false);
			PlayTweens.ResetAndPlay(panelLocked, 10);
		}else if (hero.isNew){
			containerOptNavigations.SetActive(false);
			panelLocked.SetActive(false);
			panelProfileHero.SetActive(false);
			back_button.SetActive(false);
			// Hides every panel and the back button, then announces HERO_IS_NEW after the frame
			// has ended.
			StartCoroutine(heroIsNew());
			panelSponsoredProfile.SetActive(false);
		}else{
			containerOptNavigations.SetActive(true);
			panelLocked.SetActive (false);
			panelProfileHero.SetActive (!isSponsored);
			panelSponsoredProfile.SetActive(isSponsored);
		}
		popupUpgradeCompleted.SetActive(false);
		isUpgradeFinish = false;
	}

	private IEnumerator heroIsNew(){
		yield return new WaitForEndOfFrame();
		Messenger.Broadcast(MessengerEventsEnum.HERO_IS_NEW);
	}
	
	private void OnDisable(){
		panelHeader.SetActive (true);
		Messenger.RemoveListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
		Messenger.RemoveListener(MessengerEventsEnum.UPGRADE_HERO_FROM_TRAINING_POPUP, OnButtonUpgradePressed);
		Messenger<string>.RemoveListener(MessengerEventsEnum.UPGRADE_NEXT_HERO, delayUpgradeNextHero);
		Messenger.RemoveListener(MessengerEventsEnum.IS_UPGRADE_READY, upgradeIsReady);
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		Messenger.RemoveListener(MessengerEventsEnum.LOAD_HERO, showHero);
		Messenger<bool>.RemoveListener(MessengerEventsEnum.ABILITY_UPGRADED, openPopupAbilityUpgradeCompleted);
		Messenger<string>.RemoveListener(MessengerEventsEnum.UNIT_START_UPGRADE, startUpgradingHero);
	}
	
	private void ShowPanelAndTweens(GameObject go)
	{
		go.SetActive(true);
		
		// The true argument also finds tweens on inactive children, and each one restarts from its
		// beginning.
		UITweener[] tweeners = go.GetComponentsInChildren<UITweener>(true);
		foreach(UITweener tweener in tweeners)
		{
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
	}
	
	private void DisableAnchors(GameObject target)
	{
		UIRect[] anchors = target.GetComponentsInChildren<UIRect>(true);
		foreach(UIRect a in anchors)
		{
			a.SetAnchor((Transform)null);
		}
	}

	public void openPopupAbilityUpgradeCompleted(bool isTotem){
		popupAbilityUpgradeCompleted.GetComponent<PopupUpgradeAbilityComplete>().Initialize(isTotem);
	}
	
	/// <summary>
	/// Only one upgrade may run at a time. A pending unit_upgrade opens the busy popup instead.
	/// </summary>
	public void OnButtonUpgradePressed() {
		if (PlayerProfile.Instance.data.unit_upgrade == null) {
			startUpgradingHero(CurrentHero.id);
		} else {
			popupTrainingBusy.SetActive(true);
		}
	}

	/// <summary>
	/// The UNIT_START_UPGRADE listener and the queued path reach this directly, without the busy
	/// check. The notification fires upgrade.time seconds from now.
	/// </summary>
	private void startUpgradingHero(string unit){
		Message msg = Message.Create("UnitUpgrade", unit);
		ClientSession.instance.Send(msg);
		Model.Unit.Upgrade(unit, PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now());
		Messenger.Broadcast(MessengerEventsEnum.UNIT_UPGRADING);
		Upgrade upgrade = Model.Unit.FindUpgrade(unit, PlayerProfile.Instance.data, Content.Parser);
		NotificationClient.ScheduleNotification(NotificationClient.NotificationID.HeroLevelUp, System.TimeSpan.FromSeconds(upgrade.time));
		TrackingClient.trackCost(upgrade.cost, "hero_level_up", unit, upgrade.level.ToString());
		TrackingClient.trackLevelUp(upgrade.level, "hero");
		TrackingClient.trackTransaction(unit, "hero_level_up", "PURCHASE", Tracking.ProductFromGems(0), Tracking.ProductFromBundle(upgrade.cost), null);
	}

	public void delayUpgradeNextHero(string hero) {
		nextHeroToUpgrade = hero;
	}
	
	private void TimerHeroUpgradeFinished() {
		// No ready query is sent while the busy popup is open.
		if (!popupTrainingBusy.activeSelf)
			ClientSession.instance.Send("UnitIsUpgradeReady");
	}

	private void UpgradeConfirmation(Message m) {
		if (m.Type == "UnitIsUpgradeReady") {
			// A true first value finishes the upgrade. A false one retries every 2 seconds, but
			// only while this component is active and enabled.
			if (m.GetBoolean(0u)) {
				isUpgradeFinish = true;
				PlayerProfile.Instance.data.unit_upgrade = null;
				if (!string.IsNullOrEmpty(nextHeroToUpgrade)) {
					startUpgradingHero(nextHeroToUpgrade);
					nextHeroToUpgrade = null;
				}
				ClientSession.instance.Send("ProfileRequest");
				Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_LEVELUP, new Common.Parameters());
			}else if (this.isActiveAndEnabled) {
				StartCoroutine(RepeatUpgradeConfirmation());
			}
		}
	}
	
	/// <summary>
	/// Also reached through IS_UPGRADE_READY. It cancels the level-up notification scheduled by
	/// startUpgradingHero.
	/// </summary>
	public void upgradeIsReady(){
		isUpgradeFinish = false;
		LabelsManager.instance.UpdateHeader();
		ShowPanelAndTweens(popupUpgradeCompleted);
		Messenger.Broadcast(MessengerEventsEnum.UNIT_UPGRADED);
		NotificationClient.CancelNotification(NotificationClient.NotificationID.HeroLevelUp);
	}

	private void ProfileLoaded(){
		// Uses the hero stored by the last showHero. Nothing happens unless a confirmed upgrade is
		// still waiting.
		if (hero.level != 0 && isUpgradeFinish) {
			upgradeIsReady(); 
		}
	}

	private IEnumerator RepeatUpgradeConfirmation() {
		yield return new WaitForSeconds(2F);
		ClientSession.instance.Send("UnitIsUpgradeReady");
	}
	
	private void ChangePanel(GameObject panel)
	{
		NGUITools.SetActive(panel, true);
		
		TweenPosition tweenParent = panel.transform.parent.GetComponent<TweenPosition>();
		
		tweenParent.ResetToBeginning();
		tweenParent.PlayForward();
		
		NGUITools.SetActive(currentPanel, false);
		currentPanel = panel;
	}

}
