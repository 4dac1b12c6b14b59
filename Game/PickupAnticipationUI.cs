/*
 * Indicator for a pickup. SetValue fills the sprite inversely to value, so 0.25 gives a fill of
 * 0.75. SetIcon maps a pickup id to an icon sprite and leaves the icon unchanged for an unknown
 * id.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickupAnticipationUI : MonoBehaviour {

    public UISprite sprite;
    public UISprite icon;

    public void SetValue(float value)
    {
        sprite.fillAmount = 1 - value;
    }

    public void SetIcon(string pickupId)
    {
        Dictionary<string, string> idToName = new Dictionary<string, string>()
        {
            {"PICKUP_MANA", "icon_pickup_mana"},
            {"PICKUP_INVINCIBLE", "icon_pickup_shield"},
            {"PICKUP_DMG", "icon_pickup_damage"},
        };

        if (idToName.ContainsKey(pickupId))
        {
            icon.spriteName = idToName[pickupId];
        }

    }
}
