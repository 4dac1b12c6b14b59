/*
 * Sets up the ranked PVP panel. It shows the player's rank and elo, and keeps the fight button
 * disabled until enough campaign battles are complete, with a localized count of the battles still
 * needed. The first time the button unlocks on this device, an unlock animation plays and a
 * PlayerPrefs flag stops it from playing again.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;

public class CampaignContainerPVP : MonoBehaviour {

	public RankVisual rank;
	public GameObject waitingOpponentPanel;
	public UIButton buttonFight;
	public FormatLabel unlockChampionship;
	public GameObject Anim_PVP_Unlocked;

	private string TID_CHAMPIONSHIP_LOCKED_SINGULAR = "TID_CHAMPIONSHIP_LOCKED_ONE";
	private string TID_CHAMPIONSHIP_LOCKED_PLURAL = "TID_CHAMPIONSHIP_LOCKED";

	void OnEnable() {

		if( rank ) {
			rank.init( PlayerProfile.Instance.data.pub.rank, true, PlayerProfile.Instance.data.pub.elo.ToString(), true );
		}

		// Example: UNLOCK_PVP_BUTTON = 3 with 1 completed battle gives 2 left, so the button stays
		// disabled and the plural text shows "2".
		int battlesLeft = Lanes.Content.Globals.GetInt( "UNLOCK_PVP_BUTTON", 3 ) 
							- PlayerProfile.Instance.data.campaignBattles.Count( b => b.status == Model.Campaign.Status.Completed );
		buttonFight.isEnabled = battlesLeft <= 0;

		if( !buttonFight.isEnabled ) {
			StartCoroutine( disableFightButton( battlesLeft ) );
		}

		if( unlockChampionship ) {
			unlockChampionship.gameObject.SetActive( battlesLeft > 0 );
			// The singular key is used only when exactly one battle is left.
			unlockChampionship.localizeBase = ( battlesLeft != 1 ) ? TID_CHAMPIONSHIP_LOCKED_PLURAL : TID_CHAMPIONSHIP_LOCKED_SINGULAR;
			unlockChampionship.param = battlesLeft.ToString();
		}

		bool pvPUnlockAnimShown = PlayerPrefs.GetInt( "animPVPShown", 0 ) > 0;
		Anim_PVP_Unlocked.SetActive( battlesLeft == 0 && !pvPUnlockAnimShown );
		if( battlesLeft == 0 && !pvPUnlockAnimShown ) {
			if( Anim_PVP_Unlocked ) PlayTweens.ResetAndPlay( Anim_PVP_Unlocked, ID_TWEEN.Anim_PVP_Unlocked );
			PlayerPrefs.SetInt( "animPVPShown", 1 );
		}
	}

	public void FightButton() {
		GameManager.NextGameMode = Common.EGameMode.Ranked;

		waitingOpponentPanel.SetActive( true );
		waitingOpponentPanel.GetComponent<FightLauncher>().Launch();
	}
	/// <summary>
	/// Each frame this forces the button and its "gradient" child off again, overriding anything
	/// else that enables them while this component runs.
	/// </summary>
	IEnumerator disableFightButton( int battlesLeft ) {
		while( true ) {
			buttonFight.isEnabled = false;
			buttonFight.gameObject.GetChildByName( "gradient" ).SetActive( false );
			yield return new WaitForEndOfFrame();
		}
	}

}
