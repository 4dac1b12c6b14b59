/*
 * Shows one friend in the invite-to-clan list, with a status icon and an invite button that
 * broadcasts CLAN_INVITE with the friend's id.
 */
using UnityEngine;

public class SlotFriendInviteToClan : MonoBehaviour
{
    public UIButton buttonInvite;
    public GameObject[] status_icon;
    private string profileID;
    enum status
    {
        Online,
        Offline,
        Busy
    }

    public void init(ServiceMessages.PublicProfile profile)
    {
        profileID = profile.id;
        // The button starts disabled while ClanManager reports recent activity under "invite" plus
        // this id.
        buttonInvite.isEnabled = !ClanManager.Instance.recentActivity("invite" + profileID);
        GetComponent<FillProfileFields>().UpdateProfile(profile);

        // The local player always shows as online. The busy icon is set on its own, so it can show
        // together with another icon.
        status_icon[(int)status.Online].SetActive(FriendsManager.Instance.IsFriendOnline(profile.id) || (PlayerProfile.Instance.data.pub.id == profile.id));
        status_icon[(int)status.Offline].SetActive(!FriendsManager.Instance.IsFriendOnline(profile.id) && (PlayerProfile.Instance.data.pub.id != profile.id));
        status_icon[(int)status.Busy].SetActive(FriendsManager.Instance.IsFriendBusy(profile.id));
    }

    public void Invite()
    {
        // The button is disabled at once, so a second tap does not broadcast the invite again.
        buttonInvite.isEnabled = false;
        Debug.Log("Inviting an user profileID " + profileID);
        Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_INVITE, profileID);
    }
}
