/*
 * Wraps Vungle ads. Initialize subscribes to the finished-ad event and starts the SDK with both
 * platform IDs, and PlayAd shows an incentivized ad tagged with the player, OS and hero. After
 * Initialize, app pause and resume are forwarded to the SDK.
 */
using UnityEngine;
using System.Collections.Generic;

public class VungleController : MonoBehaviour {

	private string androidAppId = "YOUR_VUNGLE_ANDROID_APP_ID";
	private string iosAppId = "YOUR_VUNGLE_IOS_APP_ID";

	public bool IsInitialized { get; private set; }

	public void Initialize() 
	{
		IsInitialized = true;
		Vungle.onAdFinishedEvent += onAdFinishedEvent;
		Vungle.init(androidAppId, iosAppId, string.Empty);
	}

	void OnDestroy () 
	{
		// Unsubscribes only if Initialize ran, matching the subscription it made.
		if (IsInitialized) {
			Vungle.onAdFinishedEvent -= onAdFinishedEvent;
		}
	}

	void onAdFinishedEvent(AdFinishedEventArgs arg)
	{
		Debug.Log("******* VungleController: onAdFinishedEvent. watched: " + 
			arg.TimeWatched + ", length: " + 
			arg.TotalDuration + ", isCompletedView: " +
			arg.IsCompletedView);
		// Each finished event is passed on, whatever IsCompletedView says.
		AdsController.instance.onAdFinishedEvent();
	}

	public void PlayAd (string user_id, string hero_id) 
	{
		Debug.Log("******* VungleController.playAd Vungle: " + user_id + ", " + hero_id);
		string os_name = (Application.platform != RuntimePlatform.IPhonePlayer) ? "Android" : "iOS";

		Dictionary<string, object> options = new Dictionary<string, object>();
		options["incentivized"] = true;
		// Colon-separated, for example 42:iOS:7.
		options["userTag"] = user_id + ":" + os_name + ":" + hero_id;
		Vungle.playAdWithOptions(options);
	}

	public bool isAdvertAvailable()
	{
		return Vungle.isAdvertAvailable();
	}



	private void OnApplicationPause (bool pauseStatus)	
	{
		if (IsInitialized)
		{
			if (pauseStatus) {
				Vungle.onPause ();
			} else {
				Vungle.onResume ();
			}
		}
	}
}
