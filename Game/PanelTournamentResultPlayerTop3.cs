/*
 * Fills one top-three result row with a player's name and flag. It picks the "you" background when
 * the row's id matches the local profile's public id, otherwise the "other" background.
 */
using UnityEngine;

public class PanelTournamentResultPlayerTop3 : MonoBehaviour
{
    public UILabel textName;
    public PlayerCountryDisplay flag;
    public PlayerAvatarDisplay avatar;
    public GameObject bgYou;
    public GameObject bgOther;

    public void SetPlayer(ServiceMessages.TournamentPlayer data)
    {
        this.textName.text = data.username;
        this.flag.SetFlag(data.flag);
        // Exactly one of the two backgrounds ends up active.
        if (data.id == PlayerProfile.Instance.data.pub.id)
        {
            this.bgYou.SetActive(true);
            this.bgOther.SetActive(false);
        }
        else
        {
            this.bgYou.SetActive(false);
            this.bgOther.SetActive(true);
        }
    }
}
