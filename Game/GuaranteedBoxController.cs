/*
 * Keeps the player's guaranteed box current. After connecting and loading the profile, it reads
 * the active flag and the timer from the first guaranteed shop item. It asks the server for a new
 * box when the profile's box has id 0 or its timer has run out. A true answer triggers a profile
 * request. The CHANGE_GUARANTEED_BOX event starts the same request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using InGame;
using ServiceMessages;
using Lanes;

public class GuaranteedBoxController : MonoBehaviour {

	bool isActive;
	int timer;
	System.TimeSpan duration;

	IEnumerator Start () {		
		while(!ClientSession.IsConnected) yield return null;
		isActive = false;
		StartCoroutine(checkGuaranteedBox());
	}

	IEnumerator checkGuaranteedBox () {
		while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null ) yield return null;

		foreach (var item in Content.Shop) {
			if(item.Value.type == ShopItem.Type.guaranteed ) {
				// If no guaranteed item exists, isActive stays false and ChangeGuaranteedBox sends
				// nothing.
				isActive = item.Value.isActive;
				timer = item.Value.timer;
				break;
			}
		}
		if(PlayerProfile.Instance.data.guaranteed_box != null) {
			if(PlayerProfile.Instance.data.guaranteed_box.id == 0) {
				ChangeGuaranteedBox ();
			}
			System.DateTime started = PlayerProfile.Instance.data.guaranteed_box.started;
			// The timer is read as seconds, so 3600 gives a duration of one hour.
			duration = new System.TimeSpan(0,0, timer);
			if (started + duration < CurrentServerTime.Instance.now() ) { 
				ChangeGuaranteedBox();
			}
		}
	}

	void ChangeGuaranteedBox () {
		if(!isActive) return;
		ClientSession.instance.OnMessage += GuaranteedMessage;
		ClientSession.instance.Send("GachaGuaranteed");
	}

	void GuaranteedMessage ( Message msg ) {
		if(msg.Type == "GachaGuaranteedAnswer" ) {
			// Unsubscribes when the answer arrives, so the handler acts once per request.
			ClientSession.instance.OnMessage -= GuaranteedMessage;
			if(msg.GetBoolean(0)){
				ClientSession.instance.Send("ProfileRequest");
			}
		}
	}
#region Messenger
	void Awake () {
		Messenger.AddListener(MessengerEventsEnum.CHANGE_GUARANTEED_BOX, ChangeGuaranteedBox);
	}
	
	void OnDestroy () {
		Messenger.RemoveListener(MessengerEventsEnum.CHANGE_GUARANTEED_BOX, ChangeGuaranteedBox);
	}
#endregion
}
