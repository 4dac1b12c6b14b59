/*
 * Turns HERO_PROFILE_NAVIGATION broadcasts into screen changes while enabled. Each message
 * reactivates the profile panel and the navigation container. The action "show" then asks for the
 * hero to be reloaded through LOAD_HERO, and "info" opens the info panel for CurrentHero. Any
 * other action only reactivates the two objects.
 */
using UnityEngine;

public class NavigationController : MonoBehaviour {

	public GameObject panelHeroLocked;
	public GameObject panelProfileHero;
	public GameObject containerOptNavigations;
	public GameObject backButton;
	public GameObject panelHeroInfo;
	public GameObject panelHeroUnlocked;

	private void OnEnable(){
		Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, startNavigation);
	}
	
	private void OnDisable(){
		Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, startNavigation);
	}

	private void startNavigation(Common.Parameters parameters){
		panelProfileHero.SetActive(true);
		containerOptNavigations.SetActive(true);
		if (parameters.ParseString("action", string.Empty) == "show")
		{
			Messenger.Broadcast(MessengerEventsEnum.LOAD_HERO);
		}
		if (parameters.ParseString("action", string.Empty) == "info")
		{
			showInfo(CurrentHero.id);
		}
	}

	/// <summary>
	/// Hides the locked and profile panels before showing info. PanelInfo sends "show" back when it
	/// is disabled.
	/// </summary>
	private void showInfo(string hero_name){
		panelHeroLocked.SetActive(false);
		panelProfileHero.SetActive(false);
		panelHeroInfo.SetActive(true);
		panelHeroInfo.GetComponent<PanelInfo>().createPopup(hero_name);
		PlayTweens.ResetAndPlay(panelHeroInfo, 5);
	}
}
