/*
 * Shows another clan's header and member list. Enabling clears the grid, hides the header and
 * shows the loading indicator until init is called with the clan. While the panel is enabled, it
 * hides its content during CLAN_JOIN, rebuilds from ClanManager's clan on CLAN_JOINED, and
 * deactivates itself on CLAN_YOU_LEFT.
 */
using ServiceMessages;
using UnityEngine;

public class PanelFriendClan : MonoBehaviour
{
    public GameObject clanHeader;
    public GameObject slotClanHeader;
    public GameObject slotClanMemeber;
    public UIGrid gridMembers;

    void OnEnable()
    {
        NGUITools.DestroyChildren(gridMembers.transform);
        clanHeader.SetActive(false);

        DynamicPanelsController.Instance.showLoading();
        Messenger<string>.AddListener(MessengerEventsEnum.CLAN_JOIN, joiningClan);
        Messenger.AddListener(MessengerEventsEnum.CLAN_JOINED, refresh);
        Messenger.AddListener(MessengerEventsEnum.CLAN_YOU_LEFT, closeThis);
    }

    void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_JOIN, joiningClan);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_JOINED, refresh);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_YOU_LEFT, closeThis);
    }

    void closeThis() 
    {
        gameObject.SetActive(false);
    }

    public void init(Clan clan)
    {
        NGUITools.DestroyChildren(gridMembers.transform);
        // The header slot and the member slots are both rebuilt from scratch, so repeated init
        // calls don't stack duplicates.
        NGUITools.DestroyChildren(clanHeader.transform);

        DynamicPanelsController.Instance.hideLoading();
        clanHeader.SetActive(true);
        gridMembers.gameObject.SetActive(true);

        GameObject headerClanGO = NGUITools.AddChild(clanHeader.gameObject, slotClanHeader);
        headerClanGO.GetComponent<SlotHeaderClanInfo>().init(clan);

        foreach (PublicProfile member in clan.members)
        {
            GameObject slots = NGUITools.AddChild(gridMembers.gameObject, slotClanMemeber);
            slots.GetComponent<SlotClanMember>().init(member, Model.Clans.getUserCredentials(clan, member));
        }

        gridMembers.repositionNow = true;

        // Broadcast only after all slots exist.
        Messenger.Broadcast(MessengerEventsEnum.CLAN_SET_DEPTH);
    }

    void joiningClan(string clanid)
    {
        // Hides the content and shows loading until CLAN_JOINED triggers refresh.
        clanHeader.gameObject.SetActive(false);
        gridMembers.gameObject.SetActive(false);
        DynamicPanelsController.Instance.showLoading();
    }

    void refresh()
    {
        // If ClanManager still has no clan, the panel stays in its loading state.
        if (ClanManager.Instance.clan != null)
        {
            init(ClanManager.Instance.clan);
            clanHeader.gameObject.SetActive(true);
            gridMembers.gameObject.SetActive(true);
            DynamicPanelsController.Instance.hideLoading();
        }
    }
}
