/*
 * Shows the migration bonus popup. On enable it resets the containers and shows the player's
 * current gems on the receptor. GetReward flies a collectable to the receptor, marks the migration
 * complete locally and on the server, and disables the claim button. The GEMS_COLLECTED broadcast
 * from the collectable then refreshes the gems label, plays the receptor tween and closes the
 * popup after one second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lanes;

public class PopupMigrationV2 : MonoBehaviour 
{
	public UILabel quantity;
	public UIButton claim;
	
	public GameObject receptor;	
	public UILabel receptor_value;
	
	public CollectableItem collectable;
	
	public GameObject label;
	public GameObject Container_1;
	public GameObject Container_2;
	public GameObject Container_3;
	public GameObject Container_4;
	public GameObject Container_5;
	
	/// <summary>
	/// Tracks whether the listener was added, so OnDisable removes it only once.
	/// </summary>
	bool isEnabled;
		
	void OnEnable()
	{
		if(label) label.SetActive(true);
		if(Container_1) Container_1.SetActive(true);		
		if(Container_2) Container_2.SetActive(false);
		if(Container_3) Container_3.SetActive(false);
		if(Container_4) Container_4.SetActive(false);
		if(Container_5) Container_5.SetActive(false);
		
		PlayTweens.ResetAndPlay(receptor, (int)TweenID.receptor_reset);
		if(receptor_value) receptor_value.text = PlayerProfile.Instance.data.gems.ToString();
		if(quantity) quantity.text = Lanes.Content.Globals.GetInt("MIGRATION_2_0_BONUS_GEMS", 5000).ToString();
		
		isEnabled = true;		
		Messenger.AddListener(MessengerEventsEnum.GEMS_COLLECTED, GemsCollected);		
	}
	
	void OnDisable()
	{
		if(isEnabled) {
			isEnabled = false;
			Messenger.RemoveListener(MessengerEventsEnum.GEMS_COLLECTED, GemsCollected);
		}
	}
	
	public void GetReward()
	{		
		// Uses the same condition as the MigrationV2 spawner. Once claimed, the button is disabled
		// so it cannot be pressed again.
		if(Lanes.Content.Globals.GetInt("MIGRATION_2_0_BONUS_GEMS", 5000) != 0 && !PlayerProfile.Instance.data.migrated_v2_0)
		{
			collectable.init(GetWorldPosition.Objects.Custom, CollectableItem.Type.None, string.Empty, string.Empty);
			collectable.SetDestination(receptor_value.gameObject);
			// The collectable raises GEMS_COLLECTED on arrival, which triggers GemsCollected.
			collectable.SetCustomMsg(MessengerEventsEnum.GEMS_COLLECTED);
			collectable.gameObject.SetActive(true);		
						
			Model.Profile.ProfileMigrationV2Completed(PlayerProfile.Instance.data, Lanes.Content.Parser);
			ClientSession.instance.Send("ProfileMigrationV2Completed");
			claim.isEnabled = false;
			claim.state = UIButtonColor.State.Disabled;
		}
	}
	
	void GemsCollected()
	{
		// Reads gems from the profile again, which now includes the migration step.
		receptor_value.text = PlayerProfile.Instance.data.gems.ToString();
		PlayTweens.ResetAndPlay(receptor, (int)TweenID.receptor);	
		
		StartCoroutine(closeThis());
	}
	
	IEnumerator closeThis()
	{
		yield return new WaitForSeconds(1);
		gameObject.SetActive(false);			
	}
}
