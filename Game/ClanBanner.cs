/*
 * Shows a clan banner by naming its background, frame and icon sprites from a single id string.
 */
using UnityEngine;

public class ClanBanner : MonoBehaviour
{
    public UISprite icon;
    public UISprite frame;
    public UISprite bg;

    const string _frame = "frame_";
    const string _icon = "icon_";
    const string _bg = "bg_";

    public void init(string id)
    {
        // For example, "2-5-7" gives bg_2, frame_5 and icon_7, and an id with fewer than three
        // parts falls back to the _0 sprite for all three.
        string[] data = id.Split('-');
        if (bg)
            bg.spriteName = data.Length >= 3 ? _bg + data[0] : "bg_0";

        if (frame)
            frame.spriteName = data.Length >= 3 ? _frame + data[1] : "frame_0";

        if (icon)
            icon.spriteName = data.Length >= 3 ? _icon + data[2] : "icon_0";
    }
}
