/*
 * Drives the PVE campaign map. It creates one hidden dot widget per campaign battle, spread over
 * several frames, and forwards scroll, drag and press input to the shared map camera. On enable it
 * either plays a slow first scroll across the whole map or centres on the current mission. A
 * CAMPAIGN_FIGHT message launches the battle, unless the full slot boxes popup has to be shown
 * first. Widgets can be fetched by mission index once creation has finished, and
 * CampaignMissionMarker uses this to place them.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using InGame.Utils;

public class CampaignContainerPVE : MonoBehaviour {

	/// <summary>
	/// 1000 / 30 is integer division, so this is 33 ms of work allowed per frame while slots are
	/// being created.
	/// </summary>
	private static readonly TimeSpan ELAPSED_THRESHOLD = TimeSpan.FromMilliseconds(1000 / 30);

	public static CampaignContainerPVE Instance { get; private set; }

	public Transform widgetsParent;

	public GameObject dot;
	public GameObject prefabMapCameraController;
	public GameObject headerInfo;
	private bool headerInfoTweenPlayed;
	public GameObject popupSlotBoxesFull;

	private bool isInitialized = false;

	private System.Collections.Generic.List< GameObject > widgets = new System.Collections.Generic.List<GameObject>();

	public float firstScrollTime = 7.5f;
	public AnimationCurve firstScrollCurve = AnimationCurve.Linear( 0, 0, 1, 1 );

	private bool initStart = false;
	private float initMapScroll = 1.0f;
	private bool scrollThroughAllTheMap = false;

	void Awake() {

		// Set before anything else so slot dots and mission markers can reach this container
		// through Instance.
		Instance = this;

		if( !MapCameraController.Instance && prefabMapCameraController ) {
			Instantiate( prefabMapCameraController );
		}
		if( MapCameraController.Instance ) {
			MapCameraController.Instance.gameObject.SetActive( false );
		}
	}

	void OnEnable() {
		Messenger<int>.AddListener( MessengerEventsEnum.CAMPAIGN_FIGHT, FightCampaign );
		Init();
		if( popupSlotBoxesFull )
			popupSlotBoxesFull.SetActive( false );

		if( MapCameraController.Instance ) {
			MapCameraController.Instance.gameObject.SetActive( true );
			// With at most one completed battle, the map scrolls through every mission and the
			// header stays hidden until that scroll ends; otherwise the camera jumps straight to
			// the current mission.
			if( PlayerProfile.Instance.data.campaignBattles.Count( b => b.status == Model.Campaign.Status.Completed ) <= 1 ) {
				scrollThroughAllTheMap = true;
				MapCameraController.Instance.initialScroll = 1;
				headerInfo.SetActive( false );

				StartCoroutine( mapFirstLook() );
			} else {
				centerOnCurrentMission();
			}
		}
		Messenger.Broadcast( MessengerEventsEnum.CAMPAIGN_MAP_ENABLED );

		PlayTweens.ResetTweens( headerInfo, 0 );
		headerInfoTweenPlayed = false;
	}

	void OnDisable() {
		Messenger<int>.RemoveListener( MessengerEventsEnum.CAMPAIGN_FIGHT, FightCampaign );

		if( MapCameraController.Instance ) {
			MapCameraController.Instance.gameObject.SetActive( false );
		}
		Messenger.Broadcast( MessengerEventsEnum.CAMPAIGN_MAP_DISABLED );
	}


	public void OnScroll( float delta ) {
		if( MapCameraController.Instance ) {
			MapCameraController.Instance.OnScroll( delta );
		}
	}

	public void OnClick() {
		if( MapCameraController.Instance ) {
			MapCameraController.Instance.OnClick();
		}
	}

	public void OnPress( bool isDown ) {
		OnPress( isDown, -1 );
	}

	public void OnPress( bool isDown, int pressedButton ) {
		if( MapCameraController.Instance ) {
			MapCameraController.Instance.OnPress( isDown, pressedButton );
		}

		if( scrollThroughAllTheMap ) {

			// Dropping the scroll value to 0 makes mapFirstLook leave its loop on its next pass,
			// so any press cuts the first look short.
			initMapScroll = 0;

			centerOnCurrentMission();

			StopCoroutine( mapFirstLook() );
		}
	}

	private void centerOnCurrentMission() {

		int mission = Model.Campaign.getCurrentMission( PlayerProfile.Instance.data );
		if( mission == -1 )
			mission = PlayerProfile.Instance.data.campaignBattles.Count;
		MapCameraController.Instance.CenterOnMission( mission + 10, true );
		MapCameraController.Instance.CenterOnMission( mission );
	}

	public void OnDrag( Vector2 delta ) {
		if( MapCameraController.Instance ) {
			MapCameraController.Instance.OnDrag( delta );
		}

		hideHeaderInfo();
	}

	public void Init() {
		if( !initStart ) {
			StartCoroutine( CreateOverManyFrames() );
		}
	}

	public IEnumerator InitInactive() {
		// Returns null when creation has already started, so callers must handle a null
		// enumerator.
		return initStart ? null : CreateOverManyFrames();
	}


	private System.Collections.IEnumerator CreateOverManyFrames() {
		// onStart sets initStart, so a later Init or InitInactive won't build the slots a second
		// time, and isInitialized becomes true only after every index has been created.
		return InGame.Utils.UnityUtils.CreateOverManyFrames( onStart: () => { initStart = true; },
																   enumerator: () => Enumerable.Range( 0, Lanes.Content.CampaignPVE.Count ),
																   loopContent: i => CreateSlot( i ),
																   breakContext: n => { },
																   onFinish: n => { isInitialized = true; },
																   elapsedThreshold: ELAPSED_THRESHOLD );
	}

	private void CreateSlot( int i ) {
		// Each widget's index in the list equals its mission number, because slots are created in
		// order from 0 to Count-1.
		GameObject missionObject = InGame.Utils.UnityUtils.CreateEmptyChild( widgetsParent.gameObject, "PVEmission" + i );
		var slot = NGUITools.AddChild( missionObject.gameObject, dot );
		slot.GetComponent<CampaignSlotDot>().num = i;
		missionObject.SetActive( false );
		widgets.Add( missionObject );
	}

	internal GameObject GetMissionObject( int i ) {
		// Returns null until every slot exists, and for any index outside the list.
		return isInitialized && i >= 0 && i < widgets.Count ? widgets[ i ] : null;
	}

	void hideHeaderInfo() {
		// The hide tween plays once per enable, because OnEnable clears headerInfoTweenPlayed.
		if( !headerInfoTweenPlayed ) {
			headerInfoTweenPlayed = true;
			PlayTweens.ResetAndPlay( headerInfo, 0 );
		}
	}

	IEnumerator mapFirstLook() {

		while( !isInitialized ) {
			yield return null;
		}

		// initMapScroll runs from 1 down to 0 over firstScrollTime seconds, passed through
		// firstScrollCurve; at 60 fps with 7.5 s, each frame takes about 0.0022 off it.
		while( initMapScroll > 0.0f ) {

			MapCameraController.Instance.SetScrollAmount( firstScrollCurve.Evaluate( initMapScroll ) );
			yield return null;
			initMapScroll -= Time.deltaTime / firstScrollTime;
		}
		initMapScroll = 0;

		headerInfo.SetActive( true );
		PlayTweens.ResetAndPlay( headerInfo, 1 );
		scrollThroughAllTheMap = false;
	}

	int last_index;

	void FightCampaign( int num ) {
		// While the popup is up, the index is kept so ConfirmFightCampaign can retry; the retry
		// launches only if ShowPopupFullSlots then returns false.
		if( SlotBoxesController.Instance.ShowPopupFullSlots() ) {
			last_index = num;
			popupSlotBoxesFull.SetActive( true );
			SlotBoxesController.Instance.PopupFullSlotsSeen();
		} else {

			GameManager.NextGameMode = Common.EGameMode.Campaign;

			var createConfig = Lanes.BattleConfigurator.CreateConfig( PlayerProfile.Instance.data.AsSingleElement(), Lanes.Content.Parser );
			// The battle scene comes from the content entry keyed by the battle number as a
			// string.
			createConfig.sceneId = Lanes.Content.CampaignPVE[ num.ToString() ].scene;
			createConfig.campaignBattle = num;

			FightLauncher.LaunchOnRoom( FightLauncher.PrivateRoomName(), string.Empty, createConfig, true );
		}
	}

	public void ConfirmFightCampaign() {
		FightCampaign( last_index );
	}

}
