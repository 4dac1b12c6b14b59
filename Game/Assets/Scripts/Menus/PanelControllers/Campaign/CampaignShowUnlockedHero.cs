/*
 * Waits until the player profile, its data and the dynamic panels controller all exist, then shows
 * the hero tied to the battle just before the current mission once. An "Unlock_" entry in the
 * completed tutorials list marks the hero as already shown, and the profile is saved before the 3D
 * hero panel opens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lanes;

namespace Assets.Scripts.Menus.PanelControllers.Campaign {
	class CampaignShowUnlockedHero : MonoBehaviour {

		const string UNLOCK_PREFIX = "Unlock_"; 

		IEnumerator Start() {

			yield return new WaitUntil( () => PlayerProfile.Instance && PlayerProfile.Instance.data != null && DynamicPanelsController.Instance );

			ShowHeroIfRequired();
		}

		private void ShowHeroIfRequired() {
			int mission = Model.Campaign.getCurrentMission( PlayerProfile.Instance.data );
			// A negative mission is replaced by the battle count, so the key looked up becomes
			// Count-1, the last battle; mission 0 has no previous battle and shows nothing.
			if( mission < 0 )
				mission = Lanes.Content.CampaignPVE.Count;
			if( mission == 0 )
				return;

			var campaignBattle = Lanes.Content.CampaignPVE[ ( mission - 1 ).ToString() ];
			if( string.IsNullOrEmpty( campaignBattle.hero ) )
				return;

			var completedTutorials = PlayerProfile.Instance.data.completed_tutorials;
			if( completedTutorials.Contains( UNLOCK_PREFIX + campaignBattle.hero ) )
				return;

			completedTutorials.Add( UNLOCK_PREFIX + campaignBattle.hero );
			PlayerProfile.Instance.Save();
			DynamicPanelsController.Instance.showHero3D( campaignBattle.hero, true );
		}
	}
}
