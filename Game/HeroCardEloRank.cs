/*
 * Fills a hero card from the unit data keyed by hero name: localized name, long avatar sprite,
 * background and rarity frame. init must run first, because every other method reads heroName. A
 * card counts as locked when the unit's rank number is below the player's. A locked card takes the
 * black-and-white atlas and the locked background; otherwise it takes the colour atlas and the
 * unlocked background.
 */
using GameObject = UnityEngine.GameObject;
using UnityEngine;
using System;
using Lanes;
using System.Linq;
using InGame.Utils;
using Common;

public class HeroCardEloRank : MonoBehaviour
{
    public UISprite avatar;

    public UIAtlas atlasBW;
    public UIAtlas atlasColor;
    public UILabel unit_name;

    public GameObject[] card_background;
    public GameObject[] frame_rarity;

    private string heroName;

    public void init(string heroName)
    {
        this.heroName = heroName;
        var unit = Lanes.Content.UnitsData[heroName];

        unit_name.text = unit.name.Localize();
        avatar.atlas = isLocked() ? atlasBW : atlasColor;
        avatar.spriteName = heroName + "_avatar_long";
        avatar.gameObject.SetActive(true);
        setBackground();
        setFrameRarity();
    }

    private bool isLocked()
    {
        var diff = Lanes.Content.UnitsData[heroName].rank;
        var curr = PlayerProfile.Instance.data.pub.rank;
        // Lower numbers are higher ranks. For example, a unit at rank 3 with a player at rank 5 is
        // locked (3 < 5), while a player at rank 3 or better sees it unlocked.
        return diff < curr;
    }

    private void setBackground()
    {
        // The enum values index card_background, so slot 0 must hold the unlocked object and slot
        // 1 the locked one.
        card_background[(int) CardBackground.Locked].SetActive(isLocked());
        card_background[(int) CardBackground.Unlocked].SetActive(!isLocked());
    }

    private void setFrameRarity()
    {
        var r = Lanes.Content.UnitsData[heroName].rarity;
        FrameRarity frameRare;
        // Any rarity other than Common, Rare or Epic falls back to the Common frame.
        switch(r)
        {
            case Rarity.Common: frameRare = FrameRarity.Common; break;
            case Rarity.Rare: frameRare = FrameRarity.Rare; break;
            case Rarity.Epic: frameRare = FrameRarity.Epic; break;
            default: frameRare = FrameRarity.Common; break;
        }

        // Only the frame whose index equals the enum value stays active. For example, Rare (1)
        // shows frame_rarity[1] and hides every other frame.
        for (int i = 0; i < frame_rarity.Count(); i++)
        {
            frame_rarity[i].SetActive((int)frameRare == i);
        }
    }

    /// <summary>
    /// The declaration order sets the array indices used in setBackground, so reordering these
    /// values swaps the two backgrounds.
    /// </summary>
    private enum CardBackground : int
    {
        Unlocked,
        Locked
    }

    /// <summary>
    /// The declaration order sets the indices into frame_rarity.
    /// </summary>
    private enum FrameRarity : int
    {
        Common,
        Rare,
        Epic,
        Legend
    }
}
