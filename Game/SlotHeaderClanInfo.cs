/*
 * Draws a clan's header (name, banner, flag, member count, access type and score) and decides
 * which edit, leave, join, join-request and accept-invitation buttons the local player sees. init
 * shows the clan it is given. While the header is enabled, it redraws from ClanManager's current
 * clan whenever clan data loads or clan info updates. Most button handlers act on the stored clan.
 * If the player already belongs to a clan, they open a confirmation popup; otherwise they
 * broadcast the action directly.
 */
using UnityEngine;
using ServiceMessages;

public class SlotHeaderClanInfo : MonoBehaviour
{
    public UILabel clan_name;
    public UILabel members;
    public ClanBanner clan_banner;
    public CountryFlag clan_flag;
    public UILabel clan_score;
    Model.Clans.Access currentTypeOfClan;
    public GameObject[] typeOfClan;
    public UIButton edit;
    public UIButton leave;
    public UIButton join;
    public UIButton joinRequest;
    public UIButton acceptInvitation;
    [Lanes.Comment("These GameObjects can be NONE (null)")]
    public UIButton info;
    public GameObject label_requestsent;
    /// <summary>
    /// init sets this, and the button handlers other than Edit read it, so init must have run with
    /// a non-null clan first.
    /// </summary>
    ServiceMessages.Clan clan;
    void OnEnable()
    {

        Messenger.AddListener(MessengerEventsEnum.CLAN_DATA_LOADED, dataLoaded);
        Messenger.AddListener(MessengerEventsEnum.CLAN_INFO_UPDATED, dataLoaded);
    }

    void OnDisable()
    {

        Messenger.RemoveListener(MessengerEventsEnum.CLAN_DATA_LOADED, dataLoaded);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_INFO_UPDATED, dataLoaded);
    }

    void dataLoaded()
    {
        // This replaces whatever clan init last showed with the player's own clan.
        init(ClanManager.Instance.clan);
    }

    public void init(ServiceMessages.Clan clan)
    {
        if (clan == null)
            return;
        this.clan             = clan;
        clan_name.text        = clan.info.name;
        clan_banner.init(clan.info.banner);
        members.text          = clan.members.Count.ToString() + "/" + clan.info.maxCapacity.ToString();
        clan_flag.init(clan.info.countryflag, true,CountryFlag.textPos.Side);
        currentTypeOfClan     = clan.info.access;
        activateTypeOfClan(currentTypeOfClan);
        clan_score.text       = Model.Clans.getClanScore(clan, Lanes.Content.Parser).ToString();

        bool isClanMate       = Model.Clans.isMyClan(clan.info.id, PlayerProfile.Instance.data.pub);
        bool isClanAdmin      = Model.Clans.isAdmin(PlayerProfile.Instance.data.pub.id, clan.admin);
        // A hidden clan never counts as having room. Join and join request both need room, no
        // membership and no pending invitation. PUBLIC clans get the join button, and every other
        // access type gets the request button.
        bool hasMemberCap     = clan.info.access != Model.Clans.Access.HIDDEN && Model.Clans.hasCapacity(clan);
        bool isClanOpen       = clan.info.access == Model.Clans.Access.PUBLIC;
        bool hasClanInvite    = ClanManager.Instance.playerHasInvitation(clan);

        bool showJoin         = hasMemberCap && !isClanMate && isClanOpen == true && !hasClanInvite;
        bool showJoinRequest  = hasMemberCap && !isClanMate && !isClanOpen && !hasClanInvite;
        edit.gameObject.SetActive(isClanAdmin);
        leave.gameObject.SetActive(isClanMate);
        leave.isEnabled = isClanMate;
        // Accept-invitation shows for a non-member who holds an invitation when the clan has room.
        acceptInvitation.gameObject.SetActive(!isClanMate && hasClanInvite && Model.Clans.hasCapacity(clan));
        acceptInvitation.isEnabled = hasClanInvite && Model.Clans.hasCapacity(clan);
        join.gameObject.SetActive( showJoin );
        join.isEnabled = showJoin;
        joinRequest.gameObject.SetActive( showJoinRequest );
        // While ClanManager reports recent activity under "joinrequest" plus the clan id, the
        // request button is disabled and the request-sent label shows.
        joinRequest.isEnabled = showJoinRequest && !ClanManager.Instance.recentActivity("joinrequest" + clan.info.id);
        if (label_requestsent != null) label_requestsent.SetActive(ClanManager.Instance.recentActivity("joinrequest" + clan.info.id));
    }

    void activateTypeOfClan(Model.Clans.Access type)
    {
        // Entry i matches the Access value whose integer is i, so typeOfClan must follow that
        // enum's order. Only the matching entry is active.
        for (int i = 0; i < typeOfClan.Length; i++) typeOfClan[i].SetActive((int)type == i);
    }

    public void Edit()
    {
        Messenger.Broadcast(MessengerEventsEnum.CLAN_EDIT_INFO);
    }

    public void Leave()
    {
        DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.CLAN_LEAVE, null, clan);
    }

    public void Join()
    {
        // A player already in a clan first confirms through the popup, which broadcasts the clan
        // id on accept. Otherwise the button is disabled and the join is broadcast at once.
        if (ClanManager.Instance.clan != null)
        {
            DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.CLAN_JOIN, null, null, clan.info);
        }
        else
        {
            join.isEnabled = false;
            Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_JOIN, clan.info.id);
        }
    }

    public void JoinRequest()
    {
        // Nothing happens while a recent join request for this clan is recorded.
        if(!ClanManager.Instance.recentActivity("joinrequest" + clan.info.id))
        {
            if (ClanManager.Instance.clan != null)
            {
                DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.CLAN_JOIN_REQUEST, null, null, clan.info);
            }
            else
            {
                joinRequest.isEnabled = false;
                Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_JOIN_REQUEST, clan.info.id);
                if (label_requestsent != null) label_requestsent.SetActive(true);
            }
        }
    }

    public void AcceptInvitation()
    {
        if (ClanManager.Instance.clan != null)
        {
            DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.CLAN_ACCEPT_INVITATION, null, clan);
        }
        else
        {
            acceptInvitation.isEnabled = false;
            acceptInvitation.gameObject.SetActive(false);
            Messenger<ServiceMessages.Clan>.Broadcast(MessengerEventsEnum.CLAN_ACCEPT_INVITATION, clan);
        }
    }

    public void showExpandedInfo()
    {
        Messenger<ServiceMessages.Clan>.Broadcast(MessengerEventsEnum.CLAN_SHOW_INFO, clan);
    }
}
