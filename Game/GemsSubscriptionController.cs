/*
 * Drives the HUD widget for an active gem subscription. On enable it resets the UI, registers for
 * Messenger events and waits for the connection, the content and the profile before Init reads the
 * subscription state. Update counts down to the next delivery. When a delivery is ready, it shows
 * either the collect button or the collect popup, once per Init. OnCollect applies the collection
 * locally, asks the server for the delivery, sends tracking and schedules the next notification.
 * GemsAdded re-runs Init after the collect animation and may open the renew popup or the
 * last-delivery popup.
 */
using UnityEngine;
using System.Collections;
using InGame.Utils;
using Model;
using Lanes;

public class GemsSubscriptionController : MonoBehaviour {

	public GameObject container;
	public UILabel amount;
	public UILabel countdown;
	public GameObject collectButton;
	public CollectableItem collecableItem;
	public GameObject popupCollect;
	public GameObject gemsIcon;
	bool subscription;
	public GameObject popupRenew;
	public GameObject hand_tutorial;
	/// <summary>
	/// Set when the delivery-ready UI is shown and cleared in DeactivatePopups, so that Update does
	/// not toggle that UI again every frame.
	/// </summary>
	bool collected = false;

	void OnEnable () {
		subscription = false;
		container.SetActive(false);
		hand_tutorial.SetActive(false);
		DeactivatePopups();
		StartCoroutine( Initialize () );
		// Each listener added here is removed in OnDisable, so every enable leaves exactly one
		// registration per event.
		Messenger.AddListener(MessengerEventsEnum.GEMS_SUBSCRIPTION_TUTORIAL, 	ShowHand);
		Messenger.AddListener(MessengerEventsEnum.GEMS_SUBSCRIPTION_COLLECTED, 	GemsAdded);
		Messenger.AddListener(MessengerEventsEnum.GEMS_SUBSCRIPTION_RENEW, 		Init);
		Messenger.AddListener(MessengerEventsEnum.GEMS_SUBSCRIPTION_COLLECT, 	OnCollect);
	}

	void OnDisable () {
		Messenger.RemoveListener(MessengerEventsEnum.GEMS_SUBSCRIPTION_COLLECTED, GemsAdded);
		Messenger.RemoveListener(MessengerEventsEnum.GEMS_SUBSCRIPTION_RENEW, Init);
		Messenger.RemoveListener(MessengerEventsEnum.GEMS_SUBSCRIPTION_TUTORIAL, ShowHand);
		Messenger.RemoveListener(MessengerEventsEnum.GEMS_SUBSCRIPTION_COLLECT, OnCollect);
	}

	IEnumerator Initialize () {
		// Waits for the connection and the downloaded content first, then for the profile and its
		// data, because Init reads the profile.
		while(!ClientSession.IsConnected || !Content.Downloaded) {
			yield return null;
		}

		while(PlayerProfile.Instance == null || PlayerProfile.Instance.data == null) {
			yield return null;
		}

		Init();
	}

	public void Init () {
		subscription = GemsSubscribe.stillSubscribed(PlayerProfile.Instance.data, CurrentServerTime.Instance.now());
		container.SetActive(subscription);
		amount.text = "×"+PlayerProfile.Instance.data.gems_subscription.gems.ToString();
		DeactivatePopups();
	}

	void Update(){
		if ( subscription ) {
			if ( !GemsSubscribe.isDeliveryReady(PlayerProfile.Instance.data, CurrentServerTime.Instance.now()) ) {
				countdown.text = DateTimeTools.countDownDHMS(PlayerProfile.Instance.data.gems_subscription.next_delivery - CurrentServerTime.Instance.now() );
			} else if (!collected) {
				countdown.gameObject.SetActive(false);
				// A value of 0 shows the button and 1 shows the popup; any other value shows
				// neither.
				collectButton.SetActive(Content.Parser.Globals.GetInt("GEMS_SUBSCRIPTION_POPUP_DELIVERY", 0) == 0);
				popupCollect.SetActive(Content.Parser.Globals.GetInt("GEMS_SUBSCRIPTION_POPUP_DELIVERY", 0) == 1);
				collected = true;
			}
		}
	}
	
	public void Collect () {
		collecableItem.init(GetWorldPosition.Objects.Gems, CollectableItem.Type.None, string.Empty, string.Empty);
		// The collectable item sends GEMS_SUBSCRIPTION_COLLECTED, which this controller handles in
		// GemsAdded.
		collecableItem.SetCustomMsg(MessengerEventsEnum.GEMS_SUBSCRIPTION_COLLECTED);
		collecableItem.gameObject.SetActive(true);
		hand_tutorial.SetActive(false);
		OnCollect();
	}

	public void OnCollect () {
		GemsSubscribe.Collect(PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now());
		ClientSession.instance.Send("GetDelivery");

		// The result is the configured length minus the whole days left until expiration; for
		// example, a length of 30 with 25 days and 4 hours left gives 5.
		int daysLeft = Content.Globals.GetInt("GEMS_SUBSCRIPTION_EXPIRATION") - 
					( PlayerProfile.Instance.data.gems_subscription.expiration - CurrentServerTime.Instance.now() ).Days;

		TrackingClient.trackGetCurrency("gems", PlayerProfile.Instance.data.gems_subscription.gems, "subscription", daysLeft.ToString() );
		TrackingClient.trackEvent("subReward", Tracking.Params(
			"reward", Tracking.RewardFromGems("subscription", PlayerProfile.Instance.data.gems_subscription.gems),
			"daysLeft", daysLeft), true);
		// Schedules the next ready notification GEMS_SUBSCRIPTION_DELIVERY days ahead, with a
		// default of 1 day.
		NotificationClient.ScheduleNotification(NotificationClient.NotificationID.GemsSubscriptionReady, System.TimeSpan.FromDays(
			(double)Content.Globals.GetInt("GEMS_SUBSCRIPTION_DELIVERY", 1)));

	}

	void ShowPopup () {
	
		// The renew popup takes precedence when it is enabled and the last delivery has been
		// collected. Otherwise, on the last delivery, the collect popup opens with vee24h shown.
		if(Content.Parser.Globals.GetInt("GEMS_SUBSCRIPTION_POPUP_EXPIRATION", 0) == 1 && 
		   GemsSubscribe.lastDeliveryCollected(PlayerProfile.Instance.data, CurrentServerTime.Instance.now()) ) {
			popupRenew.SetActive(true);
		} else if (Content.Parser.Globals.GetInt("GEMS_SUBSCRIPTION_POPUP_DAY_B4_EXPIRATION", 0) == 1 && 
		           GemsSubscribe.isLastDelivery(PlayerProfile.Instance.data, CurrentServerTime.Instance.now()) ) {
			popupCollect.SetActive(true);
			popupCollect.GetComponent<GemsSubscriptionPopup>().vee24h.SetActive(true);
		} 
	}

	public void ForcePopup () {
		popupCollect.SetActive(true);
		// Opens the collect popup on demand with vee24h hidden, unlike the last-delivery case in
		// ShowPopup.
		popupCollect.GetComponent<GemsSubscriptionPopup>().vee24h.SetActive(false);
	}

	public void GemsAdded () {
		Init();
		if ( gemsIcon ) gemsIcon.SetActive(true);
		ShowPopup();
	}

	void ShowHand () {
		hand_tutorial.SetActive(true);
	}

	void DeactivatePopups () {
		collectButton.SetActive(false);
		if(popupCollect) popupCollect.SetActive(false);
		if(popupRenew) popupRenew.SetActive(false);
		countdown.gameObject.SetActive(true);
		collected = false;
	}
	
	
}
