/*
 * Drives the sponsored-hero panel when the current hero is sponsored. It shows whether an ad can
 * be watched, counts down the sponsored period, and switches between the watch-ad view and the
 * available view. Message listeners exist only while the component is enabled. When the countdown
 * runs out, it resets the sponsored data, asks the server for a new sponsorship and the profile,
 * and rebuilds the panel once the profile arrives.
 */
using System.Collections;
using UnityEngine;
using Lanes;

public class SponsoredController : MonoBehaviour
{
	public GameObject buttonViewAd;
	public UILabel labelMessage;
	public UILabel labelTimer;

	public GameObject labelAvailable;
	public UILabel labelTimerAvailable;
	public GameObject labelLimitedTime;

	private PlayerProfile playerProfile;
	private CurrentServerTime serverTime;

	void Awake()
	{
		playerProfile = PlayerProfile.Instance;
		serverTime = CurrentServerTime.Instance;
	}

	void OnEnable()
	{
		Messenger.AddListener (MessengerEventsEnum.VIDEO_AD_WATCHED, VideoAdWatched);
        Messenger.AddListener(MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, ServerAnswerTimeOut);

		setupSponsoredFeature ();
	}
	void OnDisable()
	{
		Messenger.RemoveListener (MessengerEventsEnum.VIDEO_AD_WATCHED, VideoAdWatched);
		Messenger.RemoveListener (MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, ServerAnswerTimeOut);
    }
    

	IEnumerator UpdateTimer(){
		yield return new WaitForSeconds (0.5f);

		int timer = Content.Globals.GetInt ("SPONSORED_DURATION");
		// This holds the remaining seconds of the sponsored period; for example, a duration of
		// 3600 started 600 seconds ago gives 3000. The coroutine reruns itself every half second
		// until this reaches zero.
		double elapsedTime = timer - (serverTime.now () - playerProfile.data.sponsored.started).TotalSeconds;
		labelTimer.text = DateTimeTools.countDownDHMS (elapsedTime);
		labelTimerAvailable.text = labelTimer.text;

		if (elapsedTime > 0) {
			StartCoroutine (UpdateTimer());
		} else {
			Model.Sponsored.SponsoredHardReset (PlayerProfile.Instance.data);
			ClientSession.instance.Send ("GetNewSponsored");
			// The handler is added before the profile request so the reply is caught, and it
			// removes itself on the first ProfileLoaded message.
			ClientSession.instance.OnMessage += ProfileLoaded;
			ClientSession.instance.Send ("ProfileRequest");
			Messenger.Broadcast (MessengerEventsEnum.LOAD_HERO);
		}
	}

	private void ProfileLoaded(ServiceMessages.Message m)
	{
		if (m.Type == "ProfileLoaded") {
			ClientSession.instance.OnMessage -= ProfileLoaded;
			Messenger.Broadcast (MessengerEventsEnum.CHANGE_SPONSORED_UNIT);
			setupSponsoredFeature ();
		}
	}
	private void setupSponsoredFeature()
	{	
		if(!Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Content.Parser, CurrentHero.id))  return;

		// Besides the hero check, the panel needs sponsored data, the feature flag set to 1 and at
		// least four battles played.
		if (playerProfile.data.sponsored != null && Content.Globals.GetInt ("SPONSORED_FEATURE") == 1 && PlayerProfile.Instance.data.numBattles >= 4) 
		{
			bool existVideo = checkVideoAvailability ();
			labelMessage.text = InGame.Utils.LocUtils.Localize (!existVideo ? "TID_SPONSORED_NO_VIDEO" : "TID_SPONSORED_CONFIRM_VIDEO");

			StartCoroutine (UpdateTimer());

			bool sponsoredComplete = Model.Sponsored.CanEquip(PlayerProfile.Instance.data, Content.Parser, CurrentHero.id);
			setVisiblePanels(sponsoredComplete);
		}
	}
	private bool checkVideoAvailability()
	{
		bool adAvailable = false;
		// Without an ads controller the result is false and the button is left as it was.
		if(AdsController.instance != null)
		{
			adAvailable = AdsController.instance.isAdAvailable;
			buttonViewAd.GetComponent<UIButton>().isEnabled = adAvailable;
		}

		return adAvailable;
	}

	public void OnWatchVideoButtonClicked()
	{
		// Ads play only on Android and iPhone players, and elsewhere the click does nothing.
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {

			if (AdsController.instance != null) {
				labelMessage.text = InGame.Utils.LocUtils.Localize("TID_SPONSORED_WAITING_SERVER");
				AdsController.instance.PlayAd (playerProfile.data.pub.id, CurrentHero.id);
			}
		} 
	}
    
    private void ServerAnswerTimeOut(){
	    labelMessage.text = InGame.Utils.LocUtils.Localize("TID_SPONSORED_TIMEOUT");
    }

	private void VideoAdWatched()
	{
		setVisiblePanels (true);
	}
	/// <summary>
	/// True shows the available label and hides the ad request view and timers, and false does the
	/// reverse.
	/// </summary>
	private void setVisiblePanels(bool b)
	{
		labelMessage.gameObject.SetActive(!b);
		buttonViewAd.SetActive (!b);

		labelTimer.gameObject.SetActive (!b);
		labelLimitedTime.SetActive (!b);
	
		labelAvailable.SetActive (b);
	}
}
