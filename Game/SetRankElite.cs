using System.Collections.Generic;
using Messages;
using UnityEngine;
using System.Linq;

public class SetRankElite : MonoBehaviour 
{
    public GameObject rank;
    public GameObject elite;
    public bool bShowELO;

    public bool isEnemy;
    
    UILabel label;
    void Awake()
	{
		label = GetComponent<UILabel> ();

		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, UpdateValues);
    }

    void OnEnable()
    {
        UpdateValues();
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, UpdateValues);
    }

	void UpdateValues()
	{
		// Coroutines cannot start on an inactive object; OnEnable calls this again once the object
		// is active.
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(UpdateValueRutine());
		}
	}

	// This aux-method UpdateValueRutine has been added to verify that the variables that
	// are going to be used in "UpdateValues()" haven't been initialized to null yet.
	// If they're null we need to wait until the values are initialize or not-null to call
	// on "UpdateValues()"
	System.Collections.IEnumerator UpdateValueRutine()
	{
		while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null ) 
		{
			yield return null;
		}

		//Since this is checking for the GameManager.Instance.gameInfo.playerConfig
		//this only works in the scene that uses/loads the GameManager.
		if(isEnemy)
		{
			while (GameManager.Instance == null || GameManager.Instance.gameInfo == null )
			{
				yield return null;
			}
		}

		int user_rank;

		if (isEnemy) 
		{
			// The enemy is the first player whose id differs from the local player's; First throws
			// if there is none.
			user_rank = GameManager.Instance.gameInfo.playersConfig
			.Where (p => p.profile.id != PlayerProfile.Instance.data.pub.id)
				.First ().profile.rank;
		}
		else
		{
			user_rank = PlayerProfile.Instance.data.pub.rank;
		}
		
		if(rank != null)
			NGUITools.SetActive (rank, user_rank > 0);
		if(elite != null)
			NGUITools.SetActive (elite, user_rank == 0);

		if (user_rank > 0) 
		{
			label.text = user_rank.ToString ();
			label.enabled = true;
		} 
		else 
		{
			// An elite player's rating comes from the enemy's profile when isEnemy is set, otherwise
			// from the local profile.
			label.text = (isEnemy ? GameManager.Instance.gameInfo.playersConfig
				.Where (p => p.profile.id != PlayerProfile.Instance.data.pub.id)
				.First ().profile.elo : PlayerProfile.Instance.data.pub.elo).ToString();
			label.enabled = bShowELO;
        }
	}
}
