/*
 * Passes one mission index to the dot and team children of a slot. Reset fills both references
 * from the children in the editor, including inactive ones.
 */
using UnityEngine;

public class CampaignSlot : MonoBehaviour {

	public CampaignSlotDot dot;
	public CampaignSlotTeam team;

	void Reset() {
		dot = GetComponentInChildren<CampaignSlotDot>( true );
		team = GetComponentInChildren<CampaignSlotTeam>( true );
	}

	public void Init( int n ) {
		if( dot ) {
			dot.num = n;
		}

		if( team ) {
			team.num = n;
		}
	}

}
