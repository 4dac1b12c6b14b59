/*
 * Builds one selectable avatar card under this grid for each unit in the player's profile. A card
 * is coloured and clickable only if its unit name ends one of the avatar rewards from claimed
 * achievements. Cards are pooled across enables, so reopening the panel refreshes the existing
 * cards instead of adding more. The card for the current user's avatar gets its frame switched on.
 * After the grid is repositioned, that card's index is used to scroll its row into view.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ServiceMessages;
using System.Linq;
using Lanes;

public class FillAvatarSelectors : MonoBehaviour
{
    public GameObject avatarButtonPrefab;
    public UIScrollView scrollView;
    public SetSelectedAvatar setSelectedAvatar;
    public int childDepth;
    public UIAtlas atlasBW;
    public UIAtlas atlasColor;

    /// <summary>
    /// Lives as long as the component, so it keeps its cards between OnEnable calls; nothing here
    /// ever removes an entry.
    /// </summary>
    List<GameObject> cardsPool = new List<GameObject>();
    List<string> availableAvatars = new List<string>();

    void OnEnable()
    {
        scrollView.ResetPosition(false);
        UserProfileController current = UserProfileController.Instance;
        string avatarName = current.avatar.AvatarName;

        int order = 0;
        int i = 0;

        var d = PlayerProfile.Instance.data;

        // A claimed achievement whose id is missing from Content.Achievements is skipped, so the
        // dictionary lookup in SelectMany cannot fail on it.
        availableAvatars = d.achievements.Where(a => a.claimed && Content.Achievements.ContainsKey(a.id))
                                         .SelectMany(a => Content.Achievements[a.id].reward.avatars)
                                         .ToList();

        foreach(var data in d.units)
        {
            GameObject card = null;
            var unit = Model.Unit.FindUnit(data.name, d, false);

            // Cards are created only for units that have no pooled card yet. Otherwise
            // they are looked up by name, so each card's name must stay "avatarSelect_" plus the
            // unit name.
            if (!cardsPool.Exists(u => u.name == "avatarSelect_" + data.name))
            {
                card = NGUITools.AddChild(gameObject, avatarButtonPrefab);
                card.name = "avatarSelect_" + data.name;
                NGUITools.AdjustDepth(card, childDepth);
                cardsPool.Add(card);
            }
            else
            {
                card = cardsPool.Find(u => u.name == "avatarSelect_" + data.name);
                card.transform.parent = gameObject.transform;
            }

            var icon = card.GetChildByName("sprite_avatar_circle").GetComponent<UISprite>();

            // This is a suffix match: any reward string ending with the unit name unlocks that
            // unit, for example "set_knight" for a unit named "knight".
            var available = availableAvatars.Exists(e => e.EndsWith(unit.name));

            SelectAvatar sa = card.GetComponent<SelectAvatar>();

            icon.spriteName = unit.name + "_avatar_long";
            icon.atlas = available ? atlasColor : atlasBW;
            card.GetComponent<UIButton>().isEnabled = available;
            sa.setSelected = setSelectedAvatar;
            sa.bgUnlocked.SetActive(available);
            sa.avatarName = unit.name;
            
            card.GetComponent<UIDragScrollView>().scrollView = scrollView;

            // If several cards match, order keeps the last matching index; if none matches, it
            // stays 0.
            if (avatarName == sa.avatarName)
            {
                sa.frameOn();
                order = i;
            }

            i++;
        }
        
        UIGrid grid = GetComponent<UIGrid>();
        grid.repositionNow = true;

        scrollView.SetDragAmount(0f, 0f, true);
        scrollView.RestrictWithinBounds(true);
        
        // Turns the card index into a row number, for example index 9 with maxPerLine 4 gives row
        // 2.
        order = order / grid.maxPerLine;
        // Scrolls so the selected row sits two rows down from the top; rows 0 and 1 give a
        // negative or zero move, which keeps the top in place.
        scrollView.MoveRelative(new Vector3(0, grid.cellHeight * (order - 2), 0));
    }
}
