using UnityEngine;
using ServiceMessages;

/// <summary>
/// The clan part of another player's profile panel: the clan's name, banner and the player's role
/// when the player is in a clan (the banner opens the clan), else the "no clan" marker.
/// </summary>
public class ClanInfoPlayerProfile : MonoBehaviour
{
	public PlayerClanDisplayer clanDisplayer;
	public GameObject withClan;
	public GameObject noClan;

	public void init(PublicProfile profile)
	{
		bool hasClan = Model.Clans.hasClan(profile);

		if (withClan)
		{
			withClan.SetActive(hasClan);
		}
		if (noClan)
		{
			noClan.SetActive(!hasClan);
		}
		if (clanDisplayer)
		{
			clanDisplayer.Display(profile.clan);
		}
	}
}
