using System.Collections;
using UnityEngine;
using Lanes;

/// <summary>
/// Plays the rewarded video ads that lend a sponsored hero. It hands each ad to the network chosen
/// in AdSource (UnityAdsController or VungleController, both on this object). The reward itself is
/// granted by the lobby, which the ad network tells of the view; so once an ad is finished the
/// profile is asked again until the hero shows as equippable (VIDEO_AD_WATCHED), or the wait times
/// out (SERVER_ANSWER_TIME_OUT).
/// </summary>
public class AdsController : MonoBehaviour
{
	public static AdsController instance { get; private set; }

	/// <summary>
	/// True while an ad plays over the game: from PlayAd until the ad ends or the game comes back
	/// to the front.
	/// </summary>
	public static bool IsPlaying { get; private set; }

	public enum AdSources
	{
		UNITY_ADS,
		VUNGLE,
	}

	/// <summary>
	/// The ad network rewarded videos are asked from; the debug panel switches it.
	/// </summary>
	public static AdSources AdSource { get; set; }

	/// <summary>
	/// Whether a video may lend a hero now; the team screen sets it from Model.Sponsored.isAvailable.
	/// </summary>
	public bool isAdAvailable;

	/// <summary>
	/// Seconds to wait for the lobby to grant the watched video, and between two profile requests.
	/// </summary>
	public float serverAnswerTimeOut = 30f;
	public float profileRequestInterval = 3f;

	private UnityAdsController unityAds;
	private VungleController vungle;
	private bool watched;

	void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);

		unityAds = GetComponent<UnityAdsController>();
		if (unityAds == null)
			unityAds = gameObject.AddComponent<UnityAdsController>();
		vungle = GetComponent<VungleController>();
		if (vungle == null)
			vungle = gameObject.AddComponent<VungleController>();
		unityAds.Initialize();
		vungle.Initialize();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// The game comes back once the ad's screen is closed, however the ad ended.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
			IsPlaying = false;
	}

	public bool isAdvertAvailable()
	{
		return AdSource == AdSources.VUNGLE ? vungle.isAdvertAvailable() : unityAds.isAdvertAvailable();
	}

	/// <summary>
	/// The ad carries the player and the hero, so the lobby knows whom to lend which hero. Nothing
	/// plays when the network has no ad ready.
	/// </summary>
	public void PlayAd(string user_id, string hero_id)
	{
		if (!isAdvertAvailable())
		{
			Debug.Log("AdsController.PlayAd: no ad available from " + AdSource);
			return;
		}

		IsPlaying = true;
		StopAllCoroutines();
		StartCoroutine(WaitForReward(hero_id));

		if (AdSource == AdSources.VUNGLE)
			vungle.PlayAd(user_id, hero_id);
		else
			unityAds.PlayAd(user_id, hero_id);
	}

	/// <summary>
	/// Called by the network's controller when a video was watched to the end.
	/// </summary>
	public void onAdFinishedEvent()
	{
		IsPlaying = false;
		watched = true;
	}

	/// <summary>
	/// Waits for the ad to be watched (a skipped or failed ad leaves it waiting until the next
	/// PlayAd), then asks for the profile until the lobby has made the hero
	/// equippable, for at most serverAnswerTimeOut seconds.
	/// </summary>
	IEnumerator WaitForReward(string hero_id)
	{
		watched = false;
		while (!watched)
			yield return null;

		float giveUp = Time.realtimeSinceStartup + serverAnswerTimeOut;
		while (Time.realtimeSinceStartup < giveUp)
		{
			if (ClientSession.IsConnected)
				ClientSession.instance.Send("ProfileRequest");
			yield return new WaitForSecondsRealtime(profileRequestInterval);

			if (PlayerProfile.Instance.data != null && Model.Sponsored.CanEquip(PlayerProfile.Instance.data, Content.Parser, hero_id))
			{
				isAdAvailable = Model.Sponsored.isAvailable(PlayerProfile.Instance.data, Content.Parser);
				Messenger.Broadcast(MessengerEventsEnum.VIDEO_AD_WATCHED, MessengerMode.DONT_REQUIRE_LISTENER);
				yield break;
			}
		}

		Debug.Log("AdsController: no answer from the server for the video of " + hero_id);
		Messenger.Broadcast(MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, MessengerMode.DONT_REQUIRE_LISTENER);
	}
}
