/*
 * On Awake, destroys this object when clan and profile data are loaded and the player has not yet
 * contributed to the clan quest.
 */
using UnityEngine;
using System.Linq;

public class DestroyOnFirstClanFight : MonoBehaviour 
{
	void Awake () 
	{
		if (
			ClanManager.Instance &&  ClanManager.Instance.clan != null &&
			PlayerProfile.Instance && PlayerProfile.Instance.data != null &&
			CheckFirstFight(ClanManager.Instance.clan, PlayerProfile.Instance.data))
		{
			Destroy(gameObject);
		}
	}

	bool CheckFirstFight(ServiceMessages.Clan clan, ServiceMessages.PlayerProfileData profile)
	{
		// This is also true when there is no quest or no pub data.
		return !(ClanManager.Instance.clan.clanQuest != null && profile.pub != null && clan.clanQuest.contribution.Any(c => c.userId == profile.pub.id));
	}
}
