/*
 * Fills one lobby entry. A null player shows the empty root. Otherwise it sets the name, flag and
 * avatar, and switches on one of the two backgrounds, chosen by whether the entry's id matches the
 * local player's profile id.
 */
using UnityEngine;

public class PanelTournamentLobbyPlayer : MonoBehaviour
{
    public GameObject rootEmpty;
    public GameObject rootFilled;
    public UILabel textName;
    public PlayerCountryDisplay flag;
    public PlayerAvatarDisplay avatar;
    public GameObject bgYou;
    public GameObject bgOther;

    public void Set(ServiceMessages.TournamentPlayer data)
    {
        if (data == null)
        {
            rootEmpty.SetActive(true);
            rootFilled.SetActive(false);
            return;
        }

        rootEmpty.SetActive(false);
        rootFilled.SetActive(true);

        textName.text = data.username;
        flag.SetFlag(data.flag);
        avatar.SetAvatarName(data.avatar, false);

        // Both backgrounds are set on each call, so a reused entry never keeps the wrong one from
        // an earlier player.
        if (data.id == PlayerProfile.Instance.data.pub.id)
        {
            bgYou.SetActive(true);
            bgOther.SetActive(false);
        }
        else
        {
            bgYou.SetActive(false);
            bgOther.SetActive(true);
        }
    }
}
