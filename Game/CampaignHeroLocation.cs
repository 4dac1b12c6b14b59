/*
 * Places a 3D hero model at this transform on the menu scene. A non-negative mission takes the
 * hero from that campaign battle's content and that battle's progress status. A negative mission
 * uses heroName with Locked status. The model is loaded asynchronously from Resources, then
 * instantiated through MainMenuCamera on a frame when no other prefab was instantiated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InGame.Utils;

public class CampaignHeroLocation : MonoBehaviour {

	[Lanes.Comment("only valid if mission >= 0")]
	public int mission = 0;
	[Lanes.Comment("only valid if mission < 0")]
	public string heroName;

	private GameObject hero;

	private void OnEnable() {
		// A hero that is already loaded is kept, so enabling the object again does not reload it.
		if( !hero )
			StartCoroutine( Setup() );
	}

	IEnumerator Setup() {

		while( !PlayerProfile.Instance || PlayerProfile.Instance.data == null )
			yield return null;

		// Mission 0 and above use campaign content; negative missions use heroName.
		if( mission >= 0 ) {

			var campaignProgress = PlayerProfile.Instance.data.campaignBattles;
			if( !hero ) {

				// Both the player's progress list and the campaign content must have an entry for
				// this mission, otherwise no hero is loaded.
				if( campaignProgress.Count > mission && Lanes.Content.CampaignPVE.ContainsKey( mission.ToString() ) ) {

					var heroName = Lanes.Content.CampaignPVE[ mission.ToString() ].hero;

					if( !string.IsNullOrEmpty( heroName ) ) {
						yield return StartCoroutine( LoadHero( heroName, campaignProgress[ mission ].status ) );
					}
				}
			}
		} else if( !string.IsNullOrEmpty( heroName ) ) {
			yield return StartCoroutine( LoadHero( heroName, Model.Campaign.Status.Locked ) );

		}
	}

	IEnumerator LoadHero( string heroName, Model.Campaign.Status status ) {

		var resource = Resources.LoadAsync( "Characters/" + heroName );

		while( !resource.isDone ) {
			yield return null;
		}

		var customSetup = string.Empty;

		switch( status ) {
			case Model.Campaign.Status.Hidden:
				customSetup = "";
				break;
			case Model.Campaign.Status.Locked:
				customSetup = "";
				break;
			case Model.Campaign.Status.Fight:
				customSetup = "";
				break;
			case Model.Campaign.Status.Completed:
				customSetup = "";
				break;
		}

		// MainMenuCamera instantiates at most one prefab per frame here, so this waits for a free
		// frame.
		while( MainMenuCamera.instantiatedThisFrame ) {
			yield return null;
		}
		hero = MainMenuCamera.SetupPrefab( resource.asset as GameObject, heroName, MainMenuCamera.PrefabLoadContext.Custom, transform, true, customSetup );

		// This layer is the one CampaignMissionMarker uses to find its 3D camera.
		hero.SetLayerRecursively( LayerMask.NameToLayer( "Interactive Scenary" ) );
	}

}
