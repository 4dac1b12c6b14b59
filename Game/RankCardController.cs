/*
 * Sets up a unit card: colour or black-and-white avatar, enabled or disabled background, rarity
 * background and localized name. HideName only hides the name label.
 */
using GameObject = UnityEngine.GameObject;
using UnityEngine;
using Lanes;
using System.Linq;
using InGame.Utils;
using Common;

public class RankCardController : MonoBehaviour {
	public UIAtlas regular;
	public UIAtlas blackAndWhite;
	public UISprite sprite;
    public GameObject bgEnabled;
    public GameObject bgDisabled;
    public UILabel hero_name;

    public GameObject[] bgRarities;

	public void InitWithUnit(UnitData unitData)
	{
		// A unit is available when its rank number is at or above the player's. For example, with
		// the player at rank 5, a unit at rank 7 shows in colour.
		var canUnlock = unitData.rank >= PlayerProfile.Instance.data.pub.rank;
		sprite.atlas = canUnlock ? regular : blackAndWhite;
		sprite.spriteName = unitData.id + "_avatar_long";

		bgEnabled.SetActive(canUnlock);
		bgDisabled.SetActive(!canUnlock);

        for (int i = 0; i < bgRarities.Count(); i++)
        {
            // Rarity values are one higher than the bgRarities indices. For example, rarity value
            // 1 shows bgRarities[0].
            bgRarities[i].SetActive(i == ((int)unitData.rarity - 1));
        }

        hero_name.text = unitData.name.Localize();
	}

    public void HideName()
    {
        hero_name.gameObject.SetActive(false);
    }
}
