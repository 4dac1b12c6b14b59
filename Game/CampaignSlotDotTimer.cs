/*
 * Shows the gate countdown on a locked campaign dot and polls it every 0.1 s. Once the timer is
 * ready, it plays the wake-up effects, hides itself after 2 s and broadcasts CAMPAIGN_GATE_OPEN so
 * the dot switches to Fight. Players can spend gems to pass the gate early; this sends the request
 * to the server and applies the same change to the local profile.
 */
using UnityEngine;
using System.Collections;
using System;

public class CampaignSlotDotTimer : MonoBehaviour {

	public UILabel timer;
	public UISprite spr_clock;
	public UIAtlas bw_atlas;
	public BoxCollider buttonCollider;
	public GameObject containerPay;
	public UILabel cost;
	public GameObject gateOpenedParticles;
	private int index;

	public void init( int index, Model.Campaign.Status currentStatus ) {
		this.index = index;
		// The dot's collider stays disabled while the timer is shown and is turned back on in
		// CloseThis.
		buttonCollider.enabled = false;

		containerPay.SetActive( true );

		StartCoroutine( TimerUpdate( 0.1f ) );
	}

	IEnumerator TimerUpdate( float delay ) {
		yield return new WaitForSeconds( delay );

		// Until the previous battle is finished, the full configured duration is shown in black
		// and white, no pay option appears, and polling stops.
		if( Model.Campaign.isPreviousBattleFinish( PlayerProfile.Instance.data, index ) ) {
			bool finish = Model.Campaign.isTimerReady( PlayerProfile.Instance.data, Lanes.Content.Parser, index, CurrentServerTime.Instance.now() );

			if( finish ) {
				gateOpenedParticles.SetActive( true );
				PlayTweens.ResetAndPlay( gameObject, ID_TWEEN.UI_Campaign_Sopa_Wakeup );

				StartCoroutine( CloseThis() );

			} else {
				timer.text = DateTimeTools.countDownDHMS( Model.Campaign.ElapsedTime( PlayerProfile.Instance.data, Lanes.Content.Parser, index, CurrentServerTime.Instance.now() ) );
				cost.text = Model.Campaign.CostToPass( PlayerProfile.Instance.data, Lanes.Content.Parser, index, CurrentServerTime.Instance.now() ).ToString();
				containerPay.SetActive( true );

				// Each poll starts a fresh coroutine instead of looping, so exactly one poll chain
				// stays active.
				StartCoroutine( TimerUpdate( 0.1f ) );
			}
		} else {
			timer.text = DateTimeTools.countDownDHMS( Lanes.Content.Parser.campaignPVE[ index.ToString() ].timer );
			spr_clock.atlas = bw_atlas;
			containerPay.SetActive( false );
		}

	}

	public void PayToPass() {
		double elapsed = Model.Campaign.ElapsedTime( PlayerProfile.Instance.data, Lanes.Content.Parser, index, CurrentServerTime.Instance.now() );
		int cost = Model.Campaign.CostToPass( PlayerProfile.Instance.data, Lanes.Content.Parser, index, CurrentServerTime.Instance.now() );

		int playerGems = PlayerProfile.Instance.data.gems;
		// Without enough gems, only the no-gems panel opens and nothing is sent.
		if( cost > playerGems ) {
			DynamicPanelsController.Instance.showPanelNoGems();
			return;
		}

		Lanes.ClientSession.instance.Send( "PayToPass", index );

		// The local profile is updated with the same model call, so the gems and gate state change
		// without waiting for the server.
		Model.Campaign.PayToPass( PlayerProfile.Instance.data, Lanes.Content.Parser, index, CurrentServerTime.Instance.now() );

		Messenger.Broadcast( MessengerEventsEnum.GEMS_UPDATED );

		TrackingClient.trackSpendCurrency( "gems", cost, "campaign", "open_gate", index.ToString() );
		TrackingClient.trackTransaction( "open_gate", "campaign", "PURCHASE", Tracking.ProductFromTime( Convert.ToInt32( elapsed ) ), Tracking.ProductFromGems( cost ) );
	}

	IEnumerator CloseThis() {
		// The 2 s delay lets the particles and wake-up tween play before the timer hides itself.
		yield return new WaitForSeconds( 2.0f );
		gameObject.SetActive( false );
		buttonCollider.enabled = true;
		Messenger<int>.Broadcast( MessengerEventsEnum.CAMPAIGN_GATE_OPEN, index );

		NotificationClient.CancelNotification( NotificationClient.NotificationID.CampaignGateTimer );
	}

}
