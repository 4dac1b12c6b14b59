/*
 * Wraps Unity Ads for rewarded videos. Initialize registers the platform's game ID, and PlayAd
 * shows the rewardedVideo placement tagged with the player, OS and hero. A finished view is
 * reported to AdsController.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdsController : MonoBehaviour {

	//Game ID
	private string gameID_android = "YOUR_UNITY_ADS_ANDROID_GAME_ID";
	private string gameID_iOS = "YOUR_UNITY_ADS_IOS_GAME_ID";

	public bool IsInitialized { get; private set; }

	public void Initialize() 
	{
		if( Advertisement.isSupported ) 
		{
			// The flag is set whenever ads are supported, even on platforms other than Android and
			// iPhone, where no Initialize call is made.
			IsInitialized = true;
			Debug.Log("***** UnityAds supported ************");
			if(Application.platform == RuntimePlatform.Android) 
			{
				Debug.Log("***** UnityAds: RuntimePlatform.Android");
				Advertisement.Initialize(gameID_android, true);
			} 
			else if(Application.platform == RuntimePlatform.IPhonePlayer) 
			{
				Debug.Log("***** UnityAds: RuntimePlatform.IPhonePlayer");
				Advertisement.Initialize(gameID_iOS, true);
			}
		} 
		else {
			Debug.Log("***** UnityAds: Platform not supported for Advertisment");
		}
	}
		
	public bool isAdvertAvailable() 
	{
		
		return Advertisement.IsReady();
	}
		

	public void PlayAd(string user_id, string hero_id) 
	{
		Debug.Log("************ UnityAdsController.playAd UnityAds: " + user_id + ", " + hero_id);

		// Any platform other than iPhone is labelled Android, so user 42 with hero 7 on desktop
		// becomes 42_Android_7.
		string os_name = (Application.platform != RuntimePlatform.IPhonePlayer) ? "Android" : "iOS";

		ShowOptions options = new ShowOptions();
		options.resultCallback = AdCallbackhandler;
		options.gamerSid = user_id + "_" + os_name + "_" + hero_id;

		// If the placement isn't ready, nothing is shown and no callback runs.
		if(Advertisement.IsReady("rewardedVideo")) 
		{
			Advertisement.Show("rewardedVideo", options);
		}

	}

	private void AdCallbackhandler (ShowResult result) 
	{
		switch(result) 
		{
		case ShowResult.Finished:
			Debug.Log("**** UnityAds: AdCallbackhandler Finished");
			AdsController.instance.onAdFinishedEvent();
			break;
		case ShowResult.Skipped:
			Debug.Log("**** UnityAds: AdCallbackhandler skipped");
			break;
		case ShowResult.Failed:
			Debug.Log("**** UnityAds: AdCallbackhandler failed");
			break;
		}
	}
}
