/*
 * Fills the hero info popup with the localized name and description. Disabling it broadcasts
 * navigation with action "show", which returns the screen to the hero profile.
 */
using UnityEngine;


public class PanelInfo : MonoBehaviour {

	public UILabel unit_name;
	public UILabel unit_desc;

	public void createPopup(string hero_name){
		unit_name.text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[hero_name].name);
		unit_desc.text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[hero_name].hero_desc);
	}
	
	private void OnDisable(){
		Common.Parameters parameters = new Common.Parameters();
		parameters.Add("action", "show");
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, parameters);
	}
}
