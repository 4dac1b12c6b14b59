/*
 * Handles the invite slot of the clan list. A player with invite rights and at least one friend
 * opens the friend list. A player with no friends sees a tooltip, and a player with friends but no
 * rights gets nothing.
 */
using UnityEngine;

public class SlotClanMemberInviteToClan : MonoBehaviour
{
    public GameObject tooltip_invite_friends;

	void OnEnable ()
    {
        tooltip_invite_friends.SetActive(false);
	}
	
	public void OnClick ()
    {
        if (Model.Clans.CanSendInvites(PlayerProfile.Instance.data, ClanManager.Instance.clan.info.access) && FriendsManager.Instance.Friends.Count > 0)
        {
            Messenger.Broadcast(MessengerEventsEnum.SHOW_LIST_TO_INVITE_CLAN);
        }
        else if (FriendsManager.Instance.Friends.Count == 0)
        {
            PlayTweens.ResetAndPlay(tooltip_invite_friends, 90);
            tooltip_invite_friends.SetActive(true);
        }
    }
}
