/*
 * Fills one player slot of a match pair. A null player shows the empty placeholder. Otherwise it
 * sets the name and flag, and the highlights from the local player's id and the state passed in by
 * the pair.
 */
using UnityEngine;

public class PanelTournamentBattlePairSingle : MonoBehaviour
{
    public GameObject parentEmpty; // can be unset, e.g. BYE in first round
    public GameObject parentFilled;
    public UILabel textName;
    public PlayerCountryDisplay flag;
    public GameObject highlightYou;
    public GameObject highlightWinner;
    public GameObject highlightLoser;

    public enum State
    {
        NONE,
        WINNER,
        LOSER
    }

    public void Set(ServiceMessages.TournamentPlayer data, State state)
    {
        if (data == null)
        {
            parentEmpty.SetActive(true);
            parentFilled.SetActive(false);
            return;
        }

        parentEmpty.SetActive(false);
        parentFilled.SetActive(true);

        textName.text = data.username;
        flag.SetFlag(data.flag);

        // This is independent of the winner and loser highlights, so the viewer's own slot can
        // show "you" and "winner" at the same time.
        bool isMyself = data.id == PlayerProfile.Instance.data.pub.id;

        highlightYou.SetActive(isMyself);
        highlightWinner.SetActive(state == State.WINNER);
        highlightLoser.SetActive(state == State.LOSER);
    }
}
