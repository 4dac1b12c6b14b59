/*
 * Keeps a grid of member slots in step with a clan's member list: init reuses slots whose profile
 * id matches a member, creates slots for new members and destroys slots whose member is gone. A
 * custom sort orders the slots, and children without a member slot, such as the invite slot, go
 * last. Awake clears the grid and hooks up the sort; init calls Awake itself if Unity has not yet
 * done so. Start and every later CLAN_DATA_LOADED event schedule a table reposition at the end of
 * the frame. While the panel is enabled, changes in which friends are online refresh each slot's
 * busy flag.
 */
using static Lanes.Content;
using ServiceMessages;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using UnityEngine;

public class PanelClanMembers : MonoBehaviour
{
    public UIGrid grid;
    public UIScrollView scroll;
    public GameObject slotClanMember;
    public GameObject slotInviteFriends;
    public UITable tableWidgets;
    /// <summary>
    /// Set once the invite slot has been added, so repeated init calls add at most one; only the
    /// first Awake clears it.
    /// </summary>
    private bool slotInviteFriendsExists;
    /// <summary>
    /// Guards Awake so that an early call from init is not followed by Unity's own Awake clearing
    /// the freshly built grid again.
    /// </summary>
    private bool awoken = false;
    /// <summary>
    /// Set in Start, which adds the CLAN_DATA_LOADED listener; OnDestroy removes that listener only
    /// when this flag is set.
    /// </summary>
    private bool isStarted = false;
    private bool isEnabled = false;

    void Awake()
    {
        if (!awoken)
        {
            awoken = true;
            NGUITools.DestroyChildren(grid.transform);
            grid.sorting = UIGrid.Sorting.Custom;
            grid.onCustomSort = CompareChildren;
            this.slotInviteFriendsExists = false;
        }
    }

    void OnDestroy()
    {
        if (isStarted)
        {
            Messenger.RemoveListener(MessengerEventsEnum.CLAN_DATA_LOADED, refreshWidgets);
        }
    }

    void Start()
    {
        isStarted = true;
        refreshWidgets();
        Messenger.AddListener(MessengerEventsEnum.CLAN_DATA_LOADED, refreshWidgets);
    }

    private void refreshWidgets() 
    {
        StartCoroutine(refreshWidgetsCoroutine());
    }

    IEnumerator refreshWidgetsCoroutine()
    {
        // Waiting until the end of the frame lets the table reposition after any widgets changed
        // during this frame.
        yield return new WaitForEndOfFrame();

        if (tableWidgets)
        {
            tableWidgets.repositionNow = true;
        }
    }

    void OnEnable()
    {
        isEnabled = true;
        Messenger.AddListener(MessengerEventsEnum.FRIENDS_ONLINE_CHANGED, OnlineChanged);
    }

    void OnDisable()
    {
        // Only removes the listener while OnEnable's subscription is still recorded, so a repeated
        // disable does nothing.
        if (isEnabled)
        {
            isEnabled = false;
            Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_ONLINE_CHANGED, OnlineChanged);
        }
    }

    void OnlineChanged()
    {
        List<Transform> slots = grid.GetChildList();
        foreach(Transform t in slots)
        {
            SlotClanMember slot = t.GetComponent<SlotClanMember>();
            if (slot != null)
            {
                // A child without SlotClanMember, such as the invite slot, is skipped.
                slot.SetBusy(FriendsManager.Instance.IsFriendBusy(slot.profile.id));
            }
        }
    }

    private int compareMembers(PublicProfile p1, PublicProfile p2)
    {
        if (p1.is_online && !p2.is_online)
        {
            return -1;
        }
        if (!p1.is_online && p2.is_online)
        {
            return +1;
        }

        return (-1) * p1.elo.CompareTo(p2.elo);
    }

    /// <summary>
    /// Children without SlotClanMember sort after those that have one. When a's slot has
    /// contribution display active, slots are ordered by contribution from high to low, with ties
    /// broken by username in ascending order; otherwise they are ordered by elo from high to low.
    /// For example, contributions of 30 and 50 put the 50 slot first, and two slots with 50 are
    /// ordered alphabetically.
    /// </summary>
    int CompareChildren(Transform a, Transform b)
    {
        var aslot = a.GetComponent<SlotClanMember>();
        var bslot = b.GetComponent<SlotClanMember>();

        var aexists = aslot != null;
        var bexists = bslot != null;

        if (!aexists && !bexists) return 0;
        else if (!aexists) return 1;
        else if (!bexists) return -1;

        if (aslot.isClanContributionActive)
        {
            return bslot.contribution != aslot.contribution ? bslot.contribution.CompareTo(aslot.contribution) : (aslot.profile.username.CompareTo(bslot.profile.username));
        }
        return bslot.profile.elo.CompareTo(aslot.profile.elo);
    }

    public void init(Clan clan)
    {
        if (!awoken)
        {
            Awake();
        }
        var members = new List<PublicProfile>(clan.members);
        // Snapshot of the current children. An entry is nulled when a member claims it, so the
        // entries still non-null after the loop belong to players who are no longer in the clan.
        // Children without SlotClanMember appear as null entries and are never destroyed.
        var slotClanMemberComponents = grid.transform.Children().Select(t => t.GetComponent<SlotClanMember>()).ToArray();

        foreach (var member in members)
        {
            var index = slotClanMemberComponents.IndexOf(s => s && s.profile != null && s.profile.id == member.id);
            var slotClanMemberComponent = index >= 0 ? slotClanMemberComponents[index] : null;

            if (!slotClanMemberComponent)
            {
                GameObject slotClanMemberGO = NGUITools.AddChild(grid.gameObject, slotClanMember);
                slotClanMemberComponent = slotClanMemberGO.GetComponent<SlotClanMember>();
            }
            else
            {
                // Clears the entry so the slot can't be matched twice and survives the destroy
                // pass below.
                slotClanMemberComponents[index] = null;
            }

            slotClanMemberComponent.gameObject.name = member.id;
            slotClanMemberComponent.init(member, Model.Clans.getUserCredentials(clan, member));
            slotClanMemberComponent.SetBusy(FriendsManager.Instance.IsFriendBusy(member.id));
        }

        // Where(o => o) uses Unity's bool conversion, so nulled entries and destroyed objects are
        // both skipped.
        foreach(var slotClanMemberComponent in slotClanMemberComponents.Where(o => o))
        {
            Destroy(slotClanMemberComponent.gameObject);
        }

        if (!slotInviteFriendsExists)
        {
            // The invite slot is added only when the clan is below maxCapacity and CanSendInvites
            // allows it, judged from the player's data and ClanManager's current clan access
            // setting rather than the clan passed in.
            if ((clan.members.Count < clan.info.maxCapacity) && Model.Clans.CanSendInvites(PlayerProfile.Instance.data, ClanManager.Instance.clan.info.access))
            {
                this.slotInviteFriendsExists = true;
                GameObject slotInviteFriendsGO = NGUITools.AddChild(grid.gameObject, slotInviteFriends);
            }
        }

        grid.repositionNow = true;

        if (tableWidgets)
        {
            tableWidgets.repositionNow = true;
        }

        // GetInt defaults to 0, so the scroll view is reset when either feature flag is 0 or
        // unset; only when both are non-zero is the scroll position left as it is.
        if (Globals.GetInt("CLAN_BOSS_FEATURE", 0) == 0 ||
            Globals.GetInt("CLAN_BOX_FEATURE", 0) == 0)
        {
            StartCoroutine(UpdateScrollView());
        }
    }

    IEnumerator UpdateScrollView()
    {
        // Waits 0.1 seconds after init has requested the grid and table repositions, then resets
        // the scroll view to its start position.
        yield return new WaitForSeconds(0.1f);
        scroll.ResetPosition(false);
    }
}
