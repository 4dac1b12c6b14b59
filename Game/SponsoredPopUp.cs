using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Model;
using Lanes;
using ServiceMessages;
using InGame.Utils;

public class SponsoredPopUp : MonoBehaviour
{
	//pop up görsel
	public GameObject popUp;
	public UI2DSprite sprite_avatar;
	public UILabel levelValue;
	public UILabel timeValue;
	public GameObject buttonViewAd;


	////
	public UILabel labelMessage;
	public UILabel labelTimer;

	private PlayerProfile playerProfile;
	private string heroName;

	private CurrentServerTime serverTime;

	void Awake(){
		playerProfile = PlayerProfile.Instance;
		serverTime = CurrentServerTime.Instance;
		popUp.SetActive( false );
	}

	void OnEnable(){
		Messenger<string>.AddListener(MessengerEventsEnum.SHOW_SPONSORED_POPUP, ShowPopUp);
		Messenger.AddListener(MessengerEventsEnum.VIDEO_AD_WATCHED, VideoAdFinished);
		Messenger.AddListener(MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, ServerAnswerTimeOut);

		setupSponsoredFeature();
	}

	void OnDisable(){
		Messenger<string>.RemoveListener(MessengerEventsEnum.SHOW_SPONSORED_POPUP, ShowPopUp);
		Messenger.RemoveListener(MessengerEventsEnum.VIDEO_AD_WATCHED, VideoAdFinished);
		Messenger.RemoveListener(MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, ServerAnswerTimeOut);
	}

	IEnumerator UpdateTimer()
	{
		// let CurrentServerTime be updated before counting down
		yield return new WaitForSeconds(0.5f);

		int timer = Content.Globals.GetInt("SPONSORED_DURATION");
		double elapsedTime = timer - (serverTime.now() - playerProfile.data.sponsored.started).TotalSeconds;
		labelTimer.text = DateTimeTools.countDownDHMS( elapsedTime );
		if( elapsedTime > 0 ){
			StartCoroutine( UpdateTimer() );
		} else {
			popUp.SetActive( false );
			Sponsored.SponsoredHardReset( PlayerProfile.Instance.data );
			ClientSession.instance.Send("GetNewSponsored");
			ClientSession.instance.OnMessage += ProfileLoaded;
			ClientSession.instance.Send("ProfileRequest");
		}
	}

	private void ProfileLoaded( Message m )
	{
		if( m.Type == "ProfileLoaded" ){
			ClientSession.instance.OnMessage -= ProfileLoaded;
			Messenger.Broadcast( MessengerEventsEnum.CHANGE_SPONSORED_UNIT );
			setupSponsoredFeature();
		}
	}

	private void setupSponsoredFeature(){
		SetPopUpStatus();
		if( playerProfile.data.sponsored != null && 
			Content.Globals.GetInt("SPONSORED_FEATURE") == 1 &&
			PlayerProfile.Instance.data.numBattles >= 4 )
		{
			StartCoroutine( UpdateTimer() );
		}
	}
	
	private void SetPopUpStatus(){
		bool bAdAvailable = Sponsored.isAvailable( playerProfile.data, Lanes.Content.Parser );
		
		labelMessage.text =  LocUtils.Localize(
			!bAdAvailable ?
			"TID_SPONSORED_NO_VIDEO"
			: "TID_SPONSORED_CONFIRM_VIDEO"
			);
		
		buttonViewAd.GetComponent<UIButton>().isEnabled = bAdAvailable;
	}

	// popup responsible for showing data
	private void ShowPopUp(string heroName){
		this.heroName = heroName;
		ServiceMessages.Unit unit = playerProfile.data.units.Find(o => o.name == heroName);
		sprite_avatar.sprite2D = unit.GetAvatarS( Lanes.Avatar.Button );
		int heroLvl = Sponsored.GetLevel( playerProfile.data, heroName );
		levelValue.text = LocUtils.Localize("TID_LEVEL_CHAR") + " " + heroLvl.ToString();

#if UNITY_IOS || UNITY_ANDROID
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			if (AdsController.instance != null)
			{
				buttonViewAd.SetActive (AdsController.instance.isAdvertAvailable ());
			}
		}
#endif
		
		popUp.SetActive( true );
	}

	public void OnWatchVideoButtonClicked(){
#if UNITY_IOS || UNITY_ANDROID
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			if (AdsController.instance != null)
			{
				labelMessage.text = LocUtils.Localize("TID_SPONSORED_WAITING_SERVER");
				AdsController.instance.PlayAd (playerProfile.data.pub.id , heroName);
			}
		}
#endif
	}

	private void ServerAnswerTimeOut(){
		labelMessage.text = LocUtils.Localize("TID_SPONSORED_TIMEOUT");
	}

	private void VideoAdFinished(){
		popUp.SetActive(false);
	}
}
