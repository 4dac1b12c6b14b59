/*
 * Fills the hero-unlocked popup from UnitsData for CurrentHero with a rarity-coloured rarity label
 * and name and a token icon, then replays its tweens. Closing it reactivates the back button and
 * broadcasts navigation "show" so the hero profile reloads.
 */
using UnityEngine;

using Lanes;

public class PopupHeroUnlocked : MonoBehaviour {

	public UILabel heroName;
	public UISprite icon;
	public UILabel rarity;
	public GameObject back_button;

	private void OnEnable(){
		string res_color = HeroStatsTexts.setColorRarity(Content.UnitsData[CurrentHero.id].rarity);
		rarity.text = res_color + HeroStatsTexts.setRarity(Content.UnitsData[CurrentHero.id].rarity, Content.UnitsData[CurrentHero.id].category);
		heroName.text = res_color + InGame.Utils.LocUtils.Localize(Content.UnitsData[CurrentHero.id].name);
		
		string icon_name = Content.UnitsData[CurrentHero.id].id;
		// The icon sprite name is the unit id plus "_token2d", the same pattern PanelHeroLocked
		// uses.
		icon.spriteName = icon_name + "_token2d";

		PlayTweens.ResetAndPlay(gameObject, 5);
	}
	
	private void OnDisable(){
		back_button.SetActive(true);
		Common.Parameters parameters = new Common.Parameters();
		parameters.Add("action", "show");
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, parameters);
	}
}
