/*
 * When disabled with no pending level-ups, broadcasts the hero level-up animation trigger.
 */
using UnityEngine;
using Lanes;

public class TriggerAnimHeroLevelUp : MonoBehaviour 
{
	void OnDisable()
	{		
		if(PlayerProfile.Instance.data.xp_level_up_nlevels == 0 ) Messenger.Broadcast (MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP);
	}
}
