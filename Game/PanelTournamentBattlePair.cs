/*
 * Shows one tournament match as two player slots with a winner or loser highlight on each side,
 * plus a running elapsed-time label while the match is in progress. Set stores the pair state and
 * start time, turns the pair state into a highlight for each side, and hands each side to its
 * PanelTournamentBattlePairSingle. It then switches the empty, filled, active and past groups on
 * or off. Update calls the timer refresh every frame, but the label only changes while the stored
 * state is IN_PROGRESS.
 */
using UnityEngine;

public class PanelTournamentBattlePair : MonoBehaviour
{
    public GameObject parentEmpty; 
    public GameObject parentFilled;
    public PanelTournamentBattlePairSingle playerLeft;
    public PanelTournamentBattlePairSingle playerRight;

    // Winner labels
    public GameObject parentPastBattle;
    public GameObject parentActiveBattle; // in progress
    public UILabel textBattleTime;

    public UIButton buttonSpectateOrReplay;

    public GameObject[] disableUntilPlayerFinishAllBattles; // For actions only allowed if your battle is over, like replay/spectate

    public enum State
    {
        NONE,
        IN_PROGRESS,
        WON_LEFT,
        WON_RIGHT,
    }

    State state;
    System.DateTime startTime;

    public void SetEmpty()
    {
        // With NONE the timer never reads the start time, so MaxValue is never subtracted.
        Set(
            null,
            null,
            State.NONE,
            System.DateTime.MaxValue
        );
    }

    public void Set(ServiceMessages.TournamentPlayer dataLeft, ServiceMessages.TournamentPlayer dataRight, State state, System.DateTime startTime)
    {
        this.state = state;
        this.startTime = startTime;

        PanelTournamentBattlePairSingle.State highlightLeft;
        PanelTournamentBattlePairSingle.State highlightRight;

        if (state == State.NONE || state == State.IN_PROGRESS)
        {
            highlightLeft = PanelTournamentBattlePairSingle.State.NONE;
            highlightRight = PanelTournamentBattlePairSingle.State.NONE;
        }
        else if (state == State.WON_LEFT)
        {
            highlightLeft = PanelTournamentBattlePairSingle.State.WINNER;
            highlightRight = PanelTournamentBattlePairSingle.State.LOSER;
        }
        else if (state == State.WON_RIGHT)
        {
            highlightLeft = PanelTournamentBattlePairSingle.State.LOSER;
            highlightRight = PanelTournamentBattlePairSingle.State.WINNER;
        }
        else
        {
            // Any value outside the four named states, such as an integer cast to State, throws
            // here before any object is switched.
            throw new System.NotImplementedException();
        }

        // The early return leaves the battle labels and the replay/spectate objects as an earlier
        // Set left them, although state and startTime are already overwritten.
        if (dataLeft == null && dataRight == null)
        {
            parentEmpty.SetActive(true);
            parentFilled.SetActive(false);
            return;
        }

        parentEmpty.SetActive(false);
        parentFilled.SetActive(true);

        // If only one side is null, the filled group still shows and that side's slot shows its
        // own placeholder.
        playerLeft.Set(dataLeft, highlightLeft);
        playerRight.Set(dataRight, highlightRight);

        if (state == State.IN_PROGRESS)
        {
            parentActiveBattle.SetActive(true);
            // Refreshing here sets the label right away instead of waiting for the next Update.
            RefreshProgressTimeText();
        }
        else
        {
            parentActiveBattle.SetActive(false);
        }

        parentPastBattle.SetActive(state == State.WON_LEFT || state == State.WON_RIGHT);

        // The check uses the shared tournament data and the local player's id, so every pair gates
        // its objects on the viewer's progress, not on this match.
        bool playerFinishedAllBattles = Model.Tournament.HasPlayerFinishedAllBattles(PanelTournamentManager.data, PlayerProfile.Instance.data.pub.id);

        foreach(GameObject go in disableUntilPlayerFinishAllBattles)
        {
            go.SetActive(playerFinishedAllBattles);
        }
    }

    void Update ()
    {
        RefreshProgressTimeText();
    }

    void RefreshProgressTimeText ()
    {
        if (state == State.IN_PROGRESS)
        {
            System.TimeSpan broadcastDuration = CurrentServerTime.Instance.now() - startTime;
            // The cast truncates and minutes are not capped: 125.7 s gives 2 and "05", so "2:05",
            // and 3725 s gives "62:05".
            int totalSecs = (int)broadcastDuration.TotalSeconds;
            string printedTimeText;

            int min = totalSecs / 60;
            printedTimeText = min + ":" + (totalSecs % 60).ToString("00");

            textBattleTime.text = printedTimeText;
        }
    }
}
