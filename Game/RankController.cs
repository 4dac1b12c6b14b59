/*
 * Keeps one persistent snapshot of the player's ELO and rank, taken from the profile, so that
 * screens can compare it with newer values. After a ranked game it stores the difference between
 * the game result's profile and the snapshot in added_elo and added_rank. UpdateElo later moves
 * the snapshot to the profile and zeroes both differences. It also decides whether the
 * end-of-season tooltip may appear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RankController : MonoBehaviour
{
    private double _elo;
    private int _rank;

    public static RankController Instance { get; private set; }

    public double added_elo;

    public int added_rank;
    public bool seen_tooltip_endseason;

    private string userId;

    public double elo { get { return _elo; } set { _elo = value; } }

    public int rank { get { return _rank; } set { _rank = value; } }

    public bool Initialized { get; private set; }

    private void Awake()
    {
        // Listeners are added before the singleton check; a duplicate still destroys itself, and
        // OnDestroy then removes its listeners again.
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);

        if (RankController.Instance == null)
        {
            RankController.Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);
    }

    private IEnumerator Start()
    {
        // Waits for the connection, the loaded profile and the downloaded content, because
        // UpdateElo reads the profile; Initialized lets other components wait for this point.
        while (!Lanes.ClientSession.IsConnected || !PlayerProfile.IsLoaded || !Lanes.Content.Downloaded)
            yield return null;

        if (!Initialized)
        {
            userId = PlayerProfile.Instance.UserId;
            UpdateElo();

            Initialized = true;
        }
    }

    private void OnProfileLoaded()
    {
        // Takes a new snapshot only when a different user loads after initialization; before Start
        // sets userId it is empty, so this is skipped.
        if(!string.IsNullOrEmpty(userId) && userId != PlayerProfile.Instance.UserId)
        {
            userId = PlayerProfile.Instance.UserId;
            UpdateElo();
        }
    }

    private void OnGameFinished()
    {
        if (GameManager.NextGameMode != Common.EGameMode.Ranked)
            return;

        // Example: a snapshot of 1100 and a result of 1125 give an added_elo of 25.
        added_elo = GameManager.Instance.GameResult.profile.pub.elo - elo;
        added_rank = GameManager.Instance.GameResult.profile.pub.rank - rank;

        Debug.Log("OnGameFinished --> Added ELO: " + added_elo.ToString() + "  added RANK: " + added_rank.ToString());
    }

    public void UpdateElo()
    {
        elo = PlayerProfile.Instance.data.pub.elo;
        rank = PlayerProfile.Instance.data.pub.rank;
        added_elo = 0.0;
        added_rank = 0;
    }

    public bool ShowTooltipEndSeason()
    {
        if (!PlayerProfile.Instance.data.seenElitePopup)
            return false;

        // The global setting defaults to 1 when it is absent; any other value turns the tooltip
        // off.
        if (Lanes.Content.Parser.Globals.GetInt("TOOLTIP_ENDSEASON_RANK", 1) != 1)
            return false;

        if (seen_tooltip_endseason)
            return false;

        return true;
    }

    public void ShowTooltipEndSeason(bool b)
    {
        seen_tooltip_endseason = b;
    }
}
