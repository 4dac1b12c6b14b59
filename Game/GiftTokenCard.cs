/*
 * Builds a card for one hero that can be requested as a gift. initialize looks up the player's
 * unit, then sets the label, avatar, progress bar, token icon, frame, background and optional
 * particle effect. It must run before OnClick, which sends that unit's name to FriendsController
 * as the gift request. Calling it again replaces any earlier effect.
 */
using UnityEngine;
using System.Linq;
using ServiceMessages;
using Lanes;
using Token = ServiceMessages.Token;

public class GiftTokenCard : MonoBehaviour 
{
    public GameObject container_hero_data;
    public UILabel maxQuantity;
    public UISprite avatar;
    public UILabel tks_quantity;
    public UISprite bar_fill;
    public UISprite token_icon;
    public GameObject[] card_background;
    public GameObject[] frame_rarity;

    private GameObject fx;
    /// <summary>
    /// Set by initialize and read by OnClick and the frame and effect helpers.
    /// </summary>
    private Unit unit;
    /// <summary>
    /// Values match indices into frame_rarity, so Common activates element 0.
    /// </summary>
    enum FrameRarity
    {
        Common,
        Rare,
        Epic,
        Legend
    }
    /// <summary>
    /// Values index card_background: Unlocked is 0, Locked is 1.
    /// </summary>
    enum CardBackground
    {
        Unlocked,
        Locked,
    };

    #region INIT
    public void initialize(string heroName, int maxQ)
    {
        this.maxQuantity.text = maxQ.ToString();
        PlayerProfileData dt = PlayerProfile.Instance.data; 
        unit = Model.Unit.FindUnit(heroName, dt, false);

        avatar.spriteName = heroName + "_avatar_long";
        bar_fill.fillAmount = FillBarRequeriments.fillBar(heroName, FillBarRequeriments.Type.Unit, false);

        // Locked units (level 0) and maxed units show only the plain token count; the others show
        // the colored owned/needed upgrade cost.
        tks_quantity.text =unit.level == 0 || unit.level >= Model.Unit.MaxLevel(heroName, Lanes.Content.Parser) ? 
            Lanes.UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, Lanes.Content.Parser, unit.name).ToString() : setUpgradeCost(unit.name);

        string unitId = Lanes.Content.UnitsData[heroName].id;
        token_icon.spriteName = unitId + "_token2d";
      
        container_hero_data.SetActive(true);

        // The progress bar is hidden once the unit reaches its maximum level.
        bar_fill.gameObject.SetActive(unit.level < Model.Unit.MaxLevel(heroName, Lanes.Content.Parser));

        setBackground();
        setFrameRarity();
        setParticlesFX();
    }
    #endregion

    #region PARTICLES
    private void setParticlesFX()
    {
        DeleteFx();

        GameObject fxObj = Resources.Load("Avatars/fx/" + unit.name + "_fx") as GameObject;

        // No effect is added for a locked unit or when no prefab exists at this resource path.
        if (fxObj != null && unit.level != 0)
        {
            fx = NGUITools.AddChild(gameObject, fxObj);
        }
    }

    private void DeleteFx()
    {
        if (fx != null)
            Destroy(fx);
    }
    #endregion

    #region GET_DATA
    private string setUpgradeCost(string unitName)
    {
        string cost = string.Empty;
        Upgrade upgrade = Model.Unit.FindUpgrade(unitName, PlayerProfile.Instance.data,Lanes.Content.Parser);
        int numTokens = Lanes.UnitExtensions.GetNumTokens(PlayerProfile.Instance.data,Lanes.Content.Parser, unitName);

        // If several tokens have a nonzero quantity, the string built for the last one is
        // returned; if none do, the result is empty.
        foreach (Token t in upgrade.cost.tokens)
        {
            if (t.quantity != 0)
            {
                // Red when the player owns fewer tokens than needed, green otherwise; for example,
                // 4 owned of 10 needed gives a red 4 followed by a white /10.
                string numColor = numTokens < t.quantity ? "[D51D1DFF]" : "[B5FF49FF]";
                cost = numColor + numTokens.ToString() + "[FFFFFFFF]/" + t.quantity;
            }
        }
        return cost;
    }

    private void setBackground()
    {
        card_background[((int)CardBackground.Locked)].SetActive(false);
        card_background[((int)CardBackground.Unlocked)].SetActive(true);
    }

    private void setFrameRarity()
    {    
        Common.Rarity rarity = Content.UnitsData[unit.name].rarity;
        FrameRarity rarityenum;

        switch (rarity)
        {
            case Common.Rarity.Common:
                rarityenum = FrameRarity.Common;
                break;
            case Common.Rarity.Rare:
                rarityenum = FrameRarity.Rare;
                break;
            case Common.Rarity.Epic:
                rarityenum = FrameRarity.Epic;
                break;
            // Any rarity not listed above uses the Common frame.
            default:
                rarityenum = FrameRarity.Common;
                break;
        }

        // Only the frame at the rarity's index stays active.
        for (int i = 0; i < frame_rarity.Count(); i++)
        {
            frame_rarity[i].SetActive(((int)rarityenum) == i);
        }
    }
    #endregion

    void OnClick()
    {
        FriendsController.Instance.SetGiftRequest(unit.name);
    }
}
