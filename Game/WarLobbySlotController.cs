/*
 * Fills one lobby slot with a hero's small avatar sprite, found through the profile, and shows the
 * hero's level when a level label exists.
 */
using UnityEngine;
using Lanes;

public class WarLobbySlotController : MonoBehaviour {
    public UI2DSprite heroIcon;
    public UILabel level_value;
    public bool isInvoker;
	public GameObject[] colors;

	void ResetValues () {
        if (level_value != null) {
            level_value.text = string.Empty;
        }

        heroIcon.sprite2D = null;
    }
	void SetElementColor(string hero_name)
	{
		// Needs at least three colour objects. It hides them all and then shows index 0 for water,
		// 1 for nature or 2 for fire; any other element leaves all of them hidden.
		if(colors.Length < 3) return;
		
		foreach(GameObject g in colors) {
			g.SetActive(false);
		}
		
		string element = Inventory.CardController.GetElement(hero_name);
		if(element == "water") {
			colors[0].SetActive(true);
		} else if(element == "nature") {
			colors[1].SetActive(true);
		} else if(element == "fire") {
			colors[2].SetActive(true);
		}
	}
    public void SetHeroIconWarLobby(string heroName, int tier, int level) {

        ServiceMessages.Unit unit = Model.Unit.FindUnit(heroName, PlayerProfile.Instance.data);

        heroIcon.sprite2D = unit.GetAvatarS(!isInvoker ? Lanes.Avatar.Avatar3 : Lanes.Avatar.Avatar3);

        if (level_value != null) {
            level_value.text = level.ToString();
        }        
    }
}
