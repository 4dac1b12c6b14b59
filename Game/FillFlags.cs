/*
 * Rebuilds the flag picker from scratch on every enable. It destroys the existing children and
 * adds one button for each entry in Content.CountryFlags, showing the localized name and the
 * sprite named after the lowercased id. Each button's SetFlag gets the shared profile controller,
 * the flag id and its own current-flag marker. The button whose id equals the profile's flag hands
 * its marker to the controller as the current one, and the grid is repositioned at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using Lanes;
using InGame.Utils;

public class FillFlags : MonoBehaviour
{
    public GameObject flagButtonPrefab;
    public UIScrollView scrollView;
    public UserProfileController userProfileController;
    public int childDepth;

    void OnEnable()
    {
        var list = new List<string>();
        NGUITools.DestroyChildren(transform);
        foreach (var flag in Content.CountryFlags)
        {
            GameObject card = NGUITools.AddChild(gameObject, flagButtonPrefab);
            var name = LocUtils.Localize(flag.Value.name);
            list.Add(name);
            // The NO_FLAG entry gets a fixed name instead of one built from its localized label.
            card.name = flag.Value.id == "NO_FLAG" ? "aaa_flag_noflag" : "flagSelect_" + name;
            card.GetComponent<UIDragScrollView>().scrollView = scrollView;
            card.GetComponent<UIWidget>().depth = childDepth;
            var icon = card.GetChildByName("flag_icon").GetComponent<UISprite>();
            var label = card.GetChildByName("Region_Label").GetComponent<UILabel>();
            var currentFlag = card.GetChildByName("Current Flag");
            icon.spriteName = flag.Value.id.ToLower();
            label.text = name;

            // If no id matches the profile's FlagId, CurrentFlagMarker is left unchanged.
            if (userProfileController.FlagId == flag.Value.id)
            {
                userProfileController.CurrentFlagMarker = currentFlag;
            }

            var setFlag = card.GetComponent<SetFlag>();
            setFlag.userProfileController = userProfileController;
            setFlag.id = flag.Value.id;
            setFlag.flagMarker = currentFlag;

        }

        UIGrid grid = GetComponent<UIGrid>();
        grid.Reposition();

    }
}
