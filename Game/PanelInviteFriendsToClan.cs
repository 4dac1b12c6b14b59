/*
 * Lists the player's friends who are not clan mates, one page at a time. init collects their ids
 * and subscribes to session messages. RefreshPage creates placeholder slots named by id for the
 * current page and requests their profiles. The FriendsListProfiles reply fills the matching slots
 * and shows the grid. A paging slot at the end of a page moves between pages.
 */
using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;
using UnityEngine;

public class PanelInviteFriendsToClan : MonoBehaviour
{
    public UIGrid grid;
    public GameObject slotInvite;
    public GameObject slotMoreFriends;
    public GameObject text_noFriends;

    /// <summary>
    /// Records the subscription made in init, so OnDisable unsubscribes only once per init.
    /// </summary>
    private bool isInitialized = false;
    private int curPage = 0;
    public int friendsPerPage = 25;

    void OnDisable()
    {
        if (isInitialized)
        {
            isInitialized = false;
            ClientSession.instance.OnMessage -= OnMessage;
        }
    }

    private List<string> friendIds = new List<string>();
    public void init()
    {
        isInitialized = true;
        ClientSession.instance.OnMessage += OnMessage;

        friendIds.Clear();
        foreach (FriendProfile profile in FriendsManager.Instance.Friends)
        {
            if (!Model.Clans.isClanMate(ClanManager.Instance.clan, profile.id))
            {
                friendIds.Add(profile.id);
            }
        }

        curPage = 0;
        RefreshPage();

        if (text_noFriends)
        {
            text_noFriends.SetActive(friendIds.Count == 0);
        }
    }

    public void OnNextPage()
    {
        curPage++;
        RefreshPage();
    }

    public void OnPrevPage()
    {
        curPage--;
        RefreshPage();
    }

    private void RefreshPage()
    {
        NGUITools.DestroyChildren(grid.transform);

        PublicIdList list = new PublicIdList();

        int start = curPage * friendsPerPage;

        FriendSlotMore moreSlot = null;
        // Fills up to friendsPerPage slots starting at curPage * friendsPerPage. A paging slot
        // with next enabled is added only if a friend exists beyond the page. With 60 friends and
        // 25 per page: page 0 shows ids 0–24 plus a paging slot; page 1 shows ids 25–49 plus a
        // paging slot; page 2 shows ids 50–59, and the paging slot is created below.
        for (int i=start; i<friendIds.Count; i++)
        {
            string id = friendIds[i];

            if (list.ids.Count < friendsPerPage)
            {
                GameObject slot = NGUITools.AddChild(grid.gameObject, slotInvite);
                slot.name = id;
                list.ids.Add(id);
            }
            else
            {
                GameObject slot = NGUITools.AddChild(grid.gameObject, slotMoreFriends);
                moreSlot = slot.GetComponent<FriendSlotMore>();
                moreSlot.PrevPageEnabled = false;
                moreSlot.NextPageEnabled = true;
                break;
            }
        }

        // Every page after the first gets a paging slot with previous enabled. Next stays enabled
        // only if the loop found a friend beyond this page.
        if (curPage > 0)
        {
            if (moreSlot == null)
            {
                GameObject slot = NGUITools.AddChild(grid.gameObject, slotMoreFriends);
                moreSlot = slot.GetComponent<FriendSlotMore>();
                moreSlot.NextPageEnabled = false;
            }
            moreSlot.PrevPageEnabled = true;
        }

        if (moreSlot != null)
        {
            // Old paging slots are destroyed with the grid children, so the handlers are attached
            // only to the new one.
            moreSlot.OnNextPage += OnNextPage;
            moreSlot.OnPrevPage += OnPrevPage;
        }

        if (list.ids.Count > 0)
        {
            RequestProfiles(list);
        }

        // The grid stays hidden until the profile reply arrives. When no ids were requested, no
        // reply shows it again.
        grid.gameObject.SetActive(false);
        grid.repositionNow = true;
    }

    private void RequestProfiles(PublicIdList list)
    {
        Message req = Message.Create("FriendsListProfiles");
        list.Serialize(req);
        ClientSession.instance.Send(req);
    }

    private void OnMessage(Message msg)
    {
        if (msg.Type == "FriendsListProfiles")
        {
            PublicProfileList reply = new PublicProfileList();
            reply.ParseFromMessage(msg);

            foreach (PublicProfile profile in reply.profiles)
            {
                // Slots are found by name, which RefreshPage set to the friend id. Profiles whose
                // slot is no longer present, for example after a page change, are ignored.
                Transform slot = grid.transform.Find(profile.id);
                if (slot != null)
                {
                    slot.GetComponent<SlotFriendInviteToClan>().init(profile);
                }
            }

            grid.gameObject.SetActive(true);
            grid.repositionNow = true;
        }
    }
}
