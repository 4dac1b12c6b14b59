/*
 * Sets a reward tile's icon and amount. Gems use the currency sprite from the gem atlas with a
 * plain number. A gacha uses the box atlas, the image named for its type, and an amount prefixed
 * with "×".
 */
using Lanes;
using UnityEngine;

public class SeasonRewardController : MonoBehaviour {
    public UISprite icon;
    public UILabel amount;
    public UIAtlas boxesAtlas;
    public UIAtlas gemAtlas;

    public void StartWithGems(int amount)
    {
        this.amount.text = amount.ToString();
        icon.atlas = gemAtlas;
        icon.spriteName = "icon_currency";
    }

    public void StartWithGacha(string type, int amount)
    {
        this.amount.text = "×" + amount;
        icon.atlas = boxesAtlas;
        icon.spriteName = Content.Boxes[type].image;
    }
}
