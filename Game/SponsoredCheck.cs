/*
 * On enable, waits for content and the profile. If the sponsored feature is off, it sends
 * SponsoredRestore and stops. Players with fewer than four battles get no further check. Otherwise
 * it polls every second until the sponsored units are empty or expired. It then resets them
 * locally, asks the server for new ones, and broadcasts CHANGE_SPONSORED_UNIT once the profile
 * reloads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SponsoredCheck : MonoBehaviour
{
    void OnEnable()
    {
        StartCoroutine(CheckSponsored());
    }

    IEnumerator CheckSponsored()
    {
        //Wait for profile and content loaded
        while (!Lanes.Content.Downloaded)
        {
            yield return null;
        }
        while (PlayerProfile.Instance.data == null)
        {
            yield return null;
        }

		if(Lanes.Content.Globals.GetInt("SPONSORED_FEATURE") == 0) 
		{
			Debug.Log("Check Sponsored deactivated!");
			Lanes.ClientSession.instance.Send("SponsoredRestore");
			yield break;
		}

		if(PlayerProfile.Instance.data.numBattles >= 4)			// only once the player has done 4 battles
		{
			int timer = Lanes.Content.Globals.GetInt("SPONSORED_DURATION");
			System.DateTime started = PlayerProfile.Instance.data.sponsored.started;
			// SPONSORED_DURATION is in seconds; for example, 3600 gives one hour after started.
			System.TimeSpan duration = new System.TimeSpan(0, 0, timer);
			
			if(PlayerProfile.Instance.data.sponsored.units.Count == 0 || started + duration < CurrentServerTime.Instance.now())
			{
				Debug.Log("Check Sponsored hard reset team");
				Model.Sponsored.SponsoredHardReset(PlayerProfile.Instance.data);
				Lanes.ClientSession.instance.Send("GetNewSponsored");
				// The handler is attached before ProfileRequest is sent so the reply is not
				// missed.
				Lanes.ClientSession.instance.OnMessage += ProfileLoaded;
				Lanes.ClientSession.instance.Send("ProfileRequest");
			}
			else
			{
				yield return new WaitForSeconds(1);
				// Rechecks by starting a new coroutine one second later rather than looping.
				StartCoroutine(CheckSponsored());
			}
		}
    }
	
	void ProfileLoaded(ServiceMessages.Message m)
	{
		if(m.Type == "ProfileLoaded") {
			// Detaches on the first ProfileLoaded, so the broadcast happens once per reset.
			Lanes.ClientSession.instance.OnMessage -= ProfileLoaded;
			Messenger.Broadcast(MessengerEventsEnum.CHANGE_SPONSORED_UNIT);
		}
	}
}
