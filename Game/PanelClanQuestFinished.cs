/*
 * Each time the panel is enabled, rebuilds its grid from the previous clan quest's contribution
 * list, with one slot per contributor who is still in clan.members. Slots are sorted by
 * contribution and then by username. A disable that follows an enable broadcasts
 * CLAN_QUEST_FINISHED_CLOSED once.
 */
using UnityEngine;
using System.Linq;
using ServiceMessages;

public class PanelClanQuestFinished : MonoBehaviour
{
    public UIGrid grid;
    public UIScrollView scroll;
    public GameObject slotClanMember;
    /// <summary>
    /// True from OnEnable until the next OnDisable, so the closed broadcast is sent only for a
    /// panel that was opened.
    /// </summary>
    bool isOpen;

    void OnDisable() {
        if(isOpen)
        {
            isOpen = false;
            Messenger.Broadcast(MessengerEventsEnum.CLAN_QUEST_FINISHED_CLOSED);
        }
    }

    void OnEnable()
    {
        isOpen = true;

        NGUITools.DestroyChildren(grid.transform);

        grid.sorting = UIGrid.Sorting.Custom;
        grid.onCustomSort = CompareChildren;

        if(ClanManager.Instance && ClanManager.Instance.clan != null)
        {
            var clan = ClanManager.Instance.clan;
            var prevClanQuest = clan.prevClanQuest;
            foreach(var contrib in prevClanQuest.contribution)
            {
                // Contributors missing from clan.members get no slot.
                var profile = clan.members.FirstOrDefault(p => p.id == contrib.userId);
                if(profile != null)
                {
                    GameObject slotClanMemberGO = NGUITools.AddChild(grid.gameObject, slotClanMember);
                    slotClanMemberGO.name = contrib.userId;

                    var credentials = Model.Clans.getUserCredentials(clan, contrib.userId);
                    var component = slotClanMemberGO.GetComponent<SlotClanMemberQuestFinished>();
                    component.init(profile, contrib, credentials);
                }
            }
        }

        grid.repositionNow = true;
    }

    /// <summary>
    /// Children without SlotClanMemberQuestFinished go last. Otherwise the higher contribution
    /// comes first, and equal contributions fall back to ascending username; for example, 10 for
    /// "bob" and 10 for "amy" puts amy first.
    /// </summary>
    int CompareChildren(Transform a, Transform b)
    {
        var aslot = a.GetComponent<SlotClanMemberQuestFinished>();
        var bslot = b.GetComponent<SlotClanMemberQuestFinished>();

        var aexists = aslot != null;
        var bexists = bslot != null;

        if (!aexists && !bexists)
        {
            return 0;
        }
        else if (!aexists)
        {
            return 1;
        }
        else if (!bexists)
        {
            return -1;
        }

        return bslot.contribution != aslot.contribution ? bslot.contribution.CompareTo(aslot.contribution) : (aslot.profile.username.CompareTo(bslot.profile.username));
    }
}
