/*
 * While enabled, relays PLAY_ANIM_HERO_LEVEL_UP to the main menu camera's "Upgrade" trigger.
 * Removing the listener on disable makes a disabled instance ignore the event.
 */
using UnityEngine;

public class PlayAnimHeroLevelUp : MonoBehaviour {
	
	private void OnEnable(){
		Messenger.AddListener(MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP, playAnimHeroLevelUp);
	}
	
	private void OnDisable(){
		Messenger.RemoveListener(MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP, playAnimHeroLevelUp);
	}
	
	private void playAnimHeroLevelUp(){
		MainMenuCamera.instance.SetTrigger("Upgrade");
	}
}
