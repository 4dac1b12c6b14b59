/*
 * Shows the upgrade-in-progress overlay on a hero card. On each enable or HERO_CARDS_SWAP it hides
 * everything, then at the end of the frame shows the speed-up button and content if the profile's
 * running upgrade belongs to the parent card's hero. The finished-timer broadcast swaps the
 * speed-up button for the ready button. Speeding up broadcasts the remaining milliseconds for a
 * gem payment; a true UnitIsUpgradeReady reply requests the profile, and PROFILE_LOADED then opens
 * that hero and broadcasts IS_UPGRADE_READY.
 */
using System;
using System.Collections;
using Lanes;
using ServiceMessages;
using UnityEngine;

public class HeroCardUpgrading : MonoBehaviour {

	public GameObject content;
	public GameObject button_speed_up;
	public GameObject button_ready;
	public UILabel time_value;
	public GameObject parent;
	string hero_name;


	string tmp_hero_name;

	void OnEnable() {
		Messenger.AddListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
		Messenger.AddListener(MessengerEventsEnum.HERO_CARDS_SWAP, init);

		init();
	}

	private void init() {
		button_speed_up.SetActive(false);
		content.SetActive(false);
		button_ready.SetActive(false);
		StartCoroutine(isUpgrading());
	}

	/// <summary>
	/// The hero name comes from the parent's HeroCardManager and is read at the end of the frame.
	/// </summary>
	IEnumerator isUpgrading() {
		yield return new WaitForEndOfFrame();
		UnitUpgrade unit_upgrade = PlayerProfile.Instance.data.unit_upgrade;
		hero_name = parent.GetComponent<HeroCardManager>().heroName;
		if (unit_upgrade != null && unit_upgrade.unit == hero_name) {
			button_ready.SetActive(false);
			button_speed_up.SetActive(true);
			content.SetActive(true);
		}

	}

	void OnDisable() {
		Messenger.RemoveListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
		Messenger.RemoveListener(MessengerEventsEnum.HERO_CARDS_SWAP, init);
	}

	void TimerHeroUpgradeFinished() {
		button_speed_up.SetActive(false);
		button_ready.SetActive(true);
	}

	public void OnButtonReadyPressed() {

		if(PlayerProfile.Instance.data.unit_upgrade==null){
			Debug.Log ("ERROR: Esto no deberia ocurrir");
			return;
		}
		PanelHeaderManager.instance.HeroButtonClicked(PlayerProfile.Instance.data.unit_upgrade.unit, true, false);
		ClientSession.instance.Send("UnitIsUpgradeReady");
	}

	public void OnButtonSpeedUpPressed() {
		// Stored so that ProfileLoaded can open the same hero after the profile reload.
		tmp_hero_name = PlayerProfile.Instance.data.unit_upgrade.unit;


		TimeSpan time = time_value.GetComponent<TimerHeroUpgrade>().remainingTime;
		if(PanelHeaderManager.instance.moreOptions){
			PanelHeaderManager.instance.moreOptions.Hide ();
		}

		Messenger<string>.Broadcast(MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, time.TotalMilliseconds.ToString());


		// Removed first, so a press after a cancelled popup does not subscribe twice.
		ClientSession.instance.OnMessage -= UpgradeConfirmation;
		ClientSession.instance.OnMessage += UpgradeConfirmation;
	}

	/// <summary>
	/// Removes itself first, so that a single PROFILE_LOADED opens the popup only once.
	/// </summary>
	void ProfileLoaded() {
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);	
		loadHeroUpgradePopup(tmp_hero_name);

	}


	void loadHeroUpgradePopup(string unit){
		PanelHeaderManager.instance.HeroButtonClicked(unit, true, false);
		Messenger.Broadcast(MessengerEventsEnum.IS_UPGRADE_READY);
	}

	void UpgradeConfirmation(Message m) {
		if (m.Type == "UnitIsUpgradeReady") {
			ClientSession.instance.OnMessage -= UpgradeConfirmation;
			if (m.GetBoolean(0)) {
				ClientSession.instance.Send("ProfileRequest");

				Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);

			}

		}
	}




}
