/*
 * Displays one row of a ranking list and tells its TopRanking owner when the row scrolls out of
 * view. Rows are reused: Clear puts a row into a loading state with ranking -1, and
 * InitWithProfile fills it from a RankingEntry and wires its button. A watch-live marker follows
 * the entry's inBattle flag and is hidden when a spectator request for that user fails.
 */
using System.Collections;
using UnityEngine;
using ServiceMessages;

public class RankingSlot : MonoBehaviour
{
    public FillProfileFields profile;
    public UILabel position;
    public UILabel prevPosition;
    public GameObject highlight;
    public GameObject loading;
    public GameObject[] hideOnLoading;
    public UIButton button;

    public GameObject rankUp;
    public GameObject rankSame;
    public GameObject rankDown;

    public UITable table;
    public GameObject watchLive;

    bool prevVisible;
    public bool isPlayer { get; private set; }
    public ServiceMessages.PublicProfile publicProfile { get; private set; }

    internal UIWidget widget;
    internal TopRanking mainController;
    /// <summary>
    /// Negative while the row is cleared; Update and Cleared use this to tell an empty row from a
    /// filled one.
    /// </summary>
    internal long ranking;
    internal bool inBattle;

    public bool Cleared { get { return ranking < 0; } }

    bool isEnabled;

    internal bool Visible
    {
        get
        {
            // False when there is no owner; otherwise asks the owner's scroll panel whether the
            // row's widget is in view.
            return mainController != null && mainController.scroll.panel.IsVisible(widget);
        }
    }

    void Awake()
    {
        // Falls back to the first UIWidget among the children, inactive ones included.
        widget = GetComponent<UIWidget>() ?? GetComponentInChildren<UIWidget>(true);
        Clear();
    }

    void OnEnable()
    {
        // Redraws the marker in case SetWatchLive ran while the row was inactive and could not
        // start the coroutine.
        StartCoroutine(OnUpdateWatchLive());

        Messenger<string>.AddListener(MessengerEventsEnum.SPECTATOR_BATTLE_NOT_FOUND, OnWatchLiveFailed);

        // Tracked so that OnDisable removes the listener only when OnEnable has added it.
        isEnabled = true;
    }

    void OnDisable()
    {
        if (isEnabled)
        {
            Messenger<string>.RemoveListener(MessengerEventsEnum.SPECTATOR_BATTLE_NOT_FOUND, OnWatchLiveFailed);
        }

        isEnabled = false;
    }

    void Update()
    {
        if (ranking >= 0 && mainController)
        {
            bool visible = Visible;
            // Reports only the change from visible to hidden, once per change, and only while the
            // row holds data.
            if (prevVisible && !visible)
            {
                mainController.OnHidden(ranking);
            }
            prevVisible = visible;
        }
    }

    internal void InitWithProfile(ServiceMessages.RankingEntry entry, bool isPlayer)
    {
        this.isPlayer = isPlayer;
        publicProfile = entry.pub;
        ranking = entry.ranking;

        foreach (var gameObject in hideOnLoading)
        {
            gameObject.SetActive(true);
        }

        if (loading)
        {
            loading.SetActive(false);
        }

        if (profile)
        {
            profile.UpdateProfile(entry.pub);
        }

        if (position)
        {
            position.text = entry.ranking.ToString();
        }

        if (prevPosition)
        {
            prevPosition.text = entry.last_season_ranking.ToString();
        }

        if (highlight)
        {
            highlight.SetActive(isPlayer);
        }

        // The player's own row either opens the player ranks view or is disabled, as the owner's
        // playerRankVariation decides; every other row opens the profile of its entry.
        if (isPlayer)
        {
            switch (mainController.playerRankVariation)
            {
                case TopRanking.PlayerRankVariation.GoToPlayerRanks:
                    if (button)
                    {
                        button.isEnabled = true;
                        // A reused row may still hold the profile handler from an earlier init,
                        // so it is removed before this one is added.
                        EventDelegate.Remove(button.onClick, GoToProfile);
                        EventDelegate.Add(button.onClick, mainController.GoToPlayerRanks);
                    }
                    break;
                case TopRanking.PlayerRankVariation.DisableButton:
                default:
                    if (button)
                    {
                        button.isEnabled = false;
                    }
                    break;
            }
        }
        else if (button)
        {
            button.isEnabled = true;
            if (mainController != null)
            {
                // Removes the player-row handler a reused row may still carry before adding
                // GoToProfile.
                EventDelegate.Remove(button.onClick, mainController.GoToPlayerRanks);
            }
            EventDelegate.Add(button.onClick, GoToProfile);
        }
        SetWatchLive(entry.inBattle);
    }

    internal void SetWatchLive(bool inBattle)
    {
        this.inBattle = inBattle;

        // A coroutine cannot start on an inactive object, so OnEnable starts this one later
        // instead.
        if(isActiveAndEnabled)
        {
            StartCoroutine(OnUpdateWatchLive());
        }
    }

    IEnumerator OnUpdateWatchLive()
    {
        // A row that has never been filled has no profile, so the marker is left alone.
        if (publicProfile == null)
        {
            yield break;
        }

        yield return new WaitForSeconds(0.1f);

        if (watchLive)
        {
            watchLive.SetActive(inBattle);
            if (table)
            {
                // The table is repositioned after the marker toggles, so the row's layout follows
                // its new visibility.
                table.repositionNow = true;
            }
        }
    }

    internal void Clear()
    {
        isPlayer = false;
        // Ranking -1 marks the row empty; publicProfile is not reset and keeps its last value.
        ranking = -1;

        foreach (var gameObject in hideOnLoading)
        {
            gameObject.SetActive(false);
        }

        if (button)
        {
            button.isEnabled = false;
        }

        if (profile)
        {
            profile.Clear();
        }

        if (position)
        {
            position.text = string.Empty;
        }

        if (highlight)
        {
            highlight.SetActive(false);
        }

        if (rankUp)
        {
            rankUp.SetActive(false);
        }

        if (rankSame)
        {
            rankSame.SetActive(false);
        }

        if (rankDown)
        {
            rankDown.SetActive(false);
        }

        if (loading)
        {
            loading.SetActive(true);
        }
    }

    public void GoToProfile()
    {
        DynamicPanelsController.Instance.showPlayerProfile(publicProfile);
    }

    public void OnWatchLiveClick()
    {
        SpectatorGameClient.StartSpectateUser(publicProfile.id);
    }

    void OnWatchLiveFailed(string userId)
    {
        // The message carries a user id, so only the row showing that user hides its marker.
        if (publicProfile != null && publicProfile.id == userId)
        {
            SetWatchLive(false);
        }
    }
}
