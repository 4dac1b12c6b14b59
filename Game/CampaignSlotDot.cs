/*
 * Shows one campaign battle on the map. It picks the status button from the player's progress, and
 * shows a gate timer when the battle is locked. If the battle rewards a hero the player hasn't
 * unlocked yet, it shows a hero token with a repeating tooltip instead. The dot reacts to
 * CAMPAIGN_GATE_OPEN for its own index, and it passes map input and fight clicks on to the PVE
 * container with its mission number.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class CampaignSlotDot : MonoBehaviour {

	public GameObject[] buttons;
	public int num { get; set; }
	private Model.Campaign.Status currentStatus;
	public GameObject hero;
	public UISprite avatar;
	public UIAtlas colorAtlas;
	public UIAtlas blackWhiteAtlas;
	public GameObject locker;
	public CampaignSlotDotTimer timer;
	public GameObject unlock_tooltip;

	void OnEnable() {
		if( timer ) timer.gameObject.SetActive( false );
		StartCoroutine( CampaignBattleStatus() );
		Messenger<int>.AddListener( MessengerEventsEnum.CAMPAIGN_GATE_OPEN, GateOpen );

	}

	void OnDisable() {
		Messenger<int>.RemoveListener( MessengerEventsEnum.CAMPAIGN_GATE_OPEN, GateOpen );
		StopAllCoroutines();
	}

	IEnumerator CampaignBattleStatus() {

		// Status is read only after the frame ends, so a num assigned right after the dot is
		// enabled is used.
		yield return new WaitForEndOfFrame();

		currentStatus = PlayerProfile.Instance.data.campaignBattles[ num ].status;

		// A battle that can be fought but still has a running timer is shown as Locked.
		if( currentStatus == Model.Campaign.Status.Fight
			&& Model.Campaign.hasActiveTimer( PlayerProfile.Instance.data, Lanes.Content.Parser, num, currentStatus,
										 CurrentServerTime.Instance.now() ) ) {
			currentStatus = Model.Campaign.Status.Locked;
		}

		if( !checkRewardHero( currentStatus ) ) {
			activateStatus( currentStatus );
		}

		if( currentStatus == Model.Campaign.Status.Locked ) {
			SetTimer();
		}
	}

	private void SetTimer() {
		if( !Model.Campaign.hasTimer( Lanes.Content.Parser, num, currentStatus ) )
			return;

		if( Tutorial.Running ) {
			// During the tutorial, only the lowest-id battle with a non-zero timer shows its
			// timer; with timers on "3" and "5", only "3" does.
			var first = Lanes.Content.CampaignPVE.Values.OrderBy( c => int.Parse( c.id ) ).Where( c => c.timer != 0 ).First().id;

			if( num.ToString() != first ) {
				return;
			}
		}

		if( timer ) {
			timer.gameObject.SetActive( true );
			timer.init( num, currentStatus );
		}
	}

	void GateOpen( int num ) {

		// Every dot receives the broadcast, so only the one whose num matches reacts.
		if( this.num != num ) return;

		currentStatus = Model.Campaign.Status.Fight;

		if( !checkRewardHero( currentStatus ) ) {
			activateStatus( currentStatus );
		} else {
			StopAllCoroutines();
			unlock_tooltip.SetActive( false );
		}
	}

	public void Click() {
		Messenger<int>.Broadcast( MessengerEventsEnum.CAMPAIGN_BUTTON_CLICKED, num );
	}

	void OnDrag( Vector2 delta ) {
		if( CampaignContainerPVE.Instance ) {
			CampaignContainerPVE.Instance.OnDrag( delta );
		}
	}

	void OnPress( bool isDown ) {
		if( CampaignContainerPVE.Instance ) {
			CampaignContainerPVE.Instance.OnPress( isDown, num );
		}
	}

	void OnScroll( float delta ) {
		if( CampaignContainerPVE.Instance ) {
			CampaignContainerPVE.Instance.OnScroll( delta );
		}
	}

	/// <summary>
	/// The button array is indexed by the numeric value of the status, so its order must follow the
	/// Status enum.
	/// </summary>
	void activateStatus( Model.Campaign.Status st ) {

		for( int i = 0; i < buttons.Length; i++ ) {
			buttons[ i ].SetActive( ( int )st == i );
		}
	}

	/// <summary>
	/// Returns true when a locked hero reward replaces the normal buttons. A completed battle
	/// always returns false and uses the status buttons.
	/// </summary>
	bool checkRewardHero( Model.Campaign.Status st ) {

		if( st == Model.Campaign.Status.Completed ) return false;

		string heroName = Lanes.Content.Parser.campaignPVE[ num.ToString() ].hero;

		if( !string.IsNullOrEmpty( heroName ) && !Model.Unit.IsUnitUnlocked( heroName, PlayerProfile.Instance.data ) ) {

			avatar.atlas = ( st == Model.Campaign.Status.Locked ) ? blackWhiteAtlas : colorAtlas;
			avatar.spriteName = Lanes.Content.Parser.campaignPVE[ num.ToString() ].hero + "_token2d";
			hero.SetActive( true );
			locker.SetActive( st == Model.Campaign.Status.Locked );
			buttons[ 0 ].SetActive( false );

			if( st == Model.Campaign.Status.Fight ) {
				hero.gameObject.GetChildByName( "buttonFight" ).gameObject.SetActive( true );
			}

			if( st == Model.Campaign.Status.Locked )
				StartCoroutine( showTooltip() );

			return true;
		}

		return false;
	}

	IEnumerator showTooltip() {
		// Together with hideTooltip this loops forever: a random 1–10 s wait, the tooltip shown
		// for 3 s, then its out tween. The loop ends only through StopAllCoroutines, on disable or
		// when the gate opens.
		yield return new WaitForSeconds( Random.Range( 1f, 10f ) );
		unlock_tooltip.SetActive( true );
		PlayTweens.ResetAndPlay( unlock_tooltip, ID_TWEEN.UI_Form_Icons_Loop );
		StartCoroutine( hideTooltip() );
	}

	IEnumerator hideTooltip() {
		yield return new WaitForSeconds( 3f );
		PlayTweens.ResetAndPlay( unlock_tooltip, ID_TWEEN.UI_Form_Icons_Loop_out );
		float max_time = PlayTweens.getLongestDuration( unlock_tooltip, ID_TWEEN.UI_Form_Icons_Loop_out );
		yield return new WaitForSeconds( max_time );
		unlock_tooltip.SetActive( false );
		StartCoroutine( showTooltip() );

	}

	public void FightButton() {
		Messenger<int>.Broadcast( MessengerEventsEnum.CAMPAIGN_FIGHT, num );
	}

}
