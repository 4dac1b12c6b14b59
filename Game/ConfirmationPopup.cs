/*
 * Shows a localized confirmation dialog for a clan or tournament action and, once the player
 * answers, broadcasts the same messenger event with the payload that action needs. A caller sets
 * profile, clan, clanInfo or sendValue as the event requires and then calls show, which stores the
 * event and fills the title and body. ClickAccept and ClickCancel later read that stored event, so
 * show must run first.
 */
using ServiceMessages;
using UnityEngine;

public class ConfirmationPopup : MonoBehaviour
{
    MessengerEventsEnum confirmationEvent { get; set; }
    
    public UILabel text;
    public UILabel title;

    public PublicProfile profile { get; set;}
    public Clan clan { get; set;}
    public ClanInfo clanInfo { get; set;}

    /// <summary>
    /// For INBOX_CONFIRM_INVITE this is the value sent on accept. On cancel, true makes the popup
    /// broadcast false on the stored event, and false sends nothing.
    /// </summary>
    public bool sendValue { get; set; }

    public void show(MessengerEventsEnum type)
    {
        confirmationEvent = type;
        switch (type)
        {
            case MessengerEventsEnum.CLAN_JOIN:
                title.text = InGame.Utils.LocUtils.Localize("TID_WAIT_A_MOMENT");
                text.text =  InGame.Utils.LocUtils.Localize("TID_CLAN_CONFIRM_JOIN_CONFLICT");
                break;

            case MessengerEventsEnum.CLAN_JOIN_REQUEST:
                title.text = InGame.Utils.LocUtils.Localize("TID_WAIT_A_MOMENT");
                text.text =  InGame.Utils.LocUtils.Localize("TID_CLAN_CONFIRM_REQUEST_CONFLICT");
                break;

            case MessengerEventsEnum.CLAN_ACCEPT_INVITATION:
            case MessengerEventsEnum.INBOX_CONFIRM_INVITE:
                title.text = InGame.Utils.LocUtils.Localize("TID_WAIT_A_MOMENT");
                text.text =  InGame.Utils.LocUtils.Localize("TID_CLAN_CONFIRM_JOIN_CONFLICT");
                break;

            case MessengerEventsEnum.CLAN_KICK:
                title.text = InGame.Utils.LocUtils.Localize("TID_WAIT_A_MOMENT");
                // profile must be set before show for a kick, because its upper-cased username is
                // put into the body text.
                text.text =  InGame.Utils.LocUtils.Localize("TID_CLAN_CONFIRM_KICK", profile.username.ToUpper());
                break;

            case MessengerEventsEnum.CLAN_LEAVE:
                title.text = InGame.Utils.LocUtils.Localize("TID_WAIT_A_MOMENT");

                // An admin of a one-member clan gets the clan-deletion text, any other admin gets
                // the leader text, and a non-admin gets the member text. clan must be set for this
                // case.
                if (Model.Clans.isAdmin(PlayerProfile.Instance.data.pub.id, clan.admin))
                    text.text = clan.members.Count == 1 ? InGame.Utils.LocUtils.Localize("TID_CLAN_LEAVE_DELETE_DESC") : InGame.Utils.LocUtils.Localize("TID_CLAN_LEAVE_LEADER_DESC");
                else
                    text.text =  InGame.Utils.LocUtils.Localize("TID_CLAN_LEAVE_MEMBER_DESC");

                break;

            case MessengerEventsEnum.TOURNAMENT_LEAVE:
                title.text = InGame.Utils.LocUtils.Localize("TID_TOURNAMENTS_LEAVE_TITLE");
                text.text = InGame.Utils.LocUtils.Localize("TID_TOURNAMENTS_LEAVE_CONTENT");
                break;
        }
    }

    public void ClickCancel()
    {
        gameObject.SetActive(false);
        if (sendValue)Messenger<bool>.Broadcast(confirmationEvent, false);
    }

    public void ClickAccept()
    {
        // CLAN_JOIN and CLAN_JOIN_REQUEST send clanInfo's id, CLAN_KICK sends the kicked profile's
        // id, and CLAN_ACCEPT_INVITATION sends the clan. CLAN_LEAVE, TOURNAMENT_LEAVE and other
        // events go out with no payload.
        switch (confirmationEvent)
        {
            case MessengerEventsEnum.CLAN_JOIN:
            case MessengerEventsEnum.CLAN_JOIN_REQUEST:
                Messenger<string>.Broadcast(confirmationEvent, clanInfo.id);
                break;

            case MessengerEventsEnum.INBOX_CONFIRM_INVITE:
                Messenger<bool>.Broadcast(confirmationEvent, sendValue);
                break;

            case MessengerEventsEnum.CLAN_ACCEPT_INVITATION:
                Messenger<ServiceMessages.Clan>.Broadcast(confirmationEvent, clan);
                break;

            case MessengerEventsEnum.CLAN_KICK:
                Messenger<string>.Broadcast(confirmationEvent, profile.id);
                break;

            default:
                Messenger.Broadcast(confirmationEvent);
                break;
        }
        gameObject.SetActive(false);
    }
}
