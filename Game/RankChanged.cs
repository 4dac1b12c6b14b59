/*
 * Drives the popup shown after a ranked game changes the player's rank. init fills the current
 * rank and up to two neighbours on each side, plays the opening tweens and draws the ELO bar at
 * its starting point. StartFillingBar then steps the bar toward the profile's ELO and refreshes
 * the unlock list, and CloseThis copies the new values into RankController and hides the popup.
 * The bar keeps ELO as an offset from the bottom of the rank, so InitValuesBar must set the min,
 * max and current fields together before any animation. Disabling the popup stops the animation
 * and reports that its feature sequence has ended.
 */
using UnityEngine;
using System.Collections;
using Lanes;
using static Lanes.Content;
using System.Collections.Generic;
using Common;
using GameObject = UnityEngine.GameObject;
using ServiceMessages;

public class RankChanged : MonoBehaviour
{
    public UISprite bar_fill;
    public UILabel added_elo_value;
    public GameObject added_elo_medal;
    public UILabel bottom_elo_value;
    public UILabel top_elo_value;
    public GameObject container_bar;

    public UITable table_rewards;

    public RankVisual current_rank;
    public RankVisual rank_minus_1;
    public RankVisual rank_plus_1;

    public RankVisual rank_minus_2;
    public RankVisual rank_plus_2;

    public GameObject elitePopupPrefab;

    /// <summary>
    /// Bar position as ELO above min_elo_per_rank, not the absolute value; add min_elo_per_rank
    /// back to display it.
    /// </summary>
    private float current_elo;
    private double extra_elo;
    /// <summary>
    /// After InitValuesBar this holds the width of the rank's ELO span, not an absolute ELO.
    /// </summary>
    private float max_elo_per_rank;
    private float min_elo_per_rank;
    private bool bFinish;

    /// <summary>
    /// Sequence number passed in by init and broadcast back by OnDisable, so the caller learns this
    /// step is over.
    /// </summary>
    private int feature_sequence;

    public void OnDisable()
    {
        // Ends the FillBar chain before reporting, so the broadcast goes out however the popup is
        // hidden, including through DelayCloseThis.
        StopAllCoroutines();
        Messenger<int>.Broadcast(MessengerEventsEnum.END_FEATURE_SEQUENCE, feature_sequence);
    }

    public void init(double extra_elo, int feature_sequence, bool rankUp)
    {
        this.extra_elo = extra_elo;
        this.feature_sequence = feature_sequence;

        current_rank.init(RankController.Instance.rank, false, "0", false);

        // A neighbour slot is filled only while that rank stays above 0 and below the last index
        // of Parser.ranks; the SetActive calls below repeat the same tests to hide slots left
        // unfilled.
        if (RankController.Instance.rank - 1 > 0)
        {
            rank_minus_1.init(RankController.Instance.rank - 1, false, "0", false);
        }
        if (RankController.Instance.rank + 1 < Parser.ranks.Count - 1)
        {
            rank_plus_1.init(RankController.Instance.rank + 1, false, "0", false);
        }
        if (RankController.Instance.rank - 2 > 0)
        {
            rank_minus_2.init(RankController.Instance.rank - 2, false, "0", false);
        }
        if (RankController.Instance.rank + 2 < Parser.ranks.Count - 1)
        {
            rank_plus_2.init(RankController.Instance.rank + 2, false, "0", false);
        }

        // At rank 14 the next slot is filled with Model.Rank.MAX_RANK instead, and it stays
        // visible even when the range test above fails.
        if (RankController.Instance.rank == 14)
        {
            rank_plus_1.init(Model.Rank.MAX_RANK, false, "0", false);
        }

        rank_minus_1.gameObject.SetActive(RankController.Instance.rank - 1 > 0);
        rank_plus_1.gameObject.SetActive(RankController.Instance.rank + 1 < Parser.ranks.Count - 1 || RankController.Instance.rank == 14);
        rank_minus_2.gameObject.SetActive(RankController.Instance.rank - 2 > 0);
        rank_plus_2.gameObject.SetActive(RankController.Instance.rank + 2 < Parser.ranks.Count - 1);

        gameObject.SetActive(true);
        // Tween group 52 plays every time; the second group depends on the sign of extra_elo, 51
        // for a loss and 50 otherwise.
        PlayTweens.ResetAndPlay(gameObject, 52);

        PlayTweens.ResetAndPlay(gameObject, (extra_elo < 0) ? 51 : 50);

        InitValuesBar(rankUp);
    }

    private void InitValuesBar(bool rankup)
    {
        // The bar spans from this rank's descend value up to the elo value stored for rank - 1.
        min_elo_per_rank = Parser.ranks[PlayerProfile.Instance.data.pub.rank.ToString()].descend;
        max_elo_per_rank = Parser.ranks[(PlayerProfile.Instance.data.pub.rank - 1).ToString()].elo;

        // A gain starts the bar at this rank's elo value and a loss at rank - 1's descend value;
        // with no change, the rankup flag picks between the same two. Example: descend 1000, top
        // 1200 and start 1100 give a span of 200, a start of 100 and a bar filled to 0.5.
        current_elo = (extra_elo != 0)
                    ? ((extra_elo > 0) ? Parser.ranks[PlayerProfile.Instance.data.pub.rank.ToString()].elo : Parser.ranks[(PlayerProfile.Instance.data.pub.rank - 1).ToString()].descend)
                    : ((!rankup) ? Parser.ranks[(PlayerProfile.Instance.data.pub.rank - 1).ToString()].descend : Parser.ranks[PlayerProfile.Instance.data.pub.rank.ToString()].elo);

        max_elo_per_rank = max_elo_per_rank - min_elo_per_rank;
        current_elo = current_elo - min_elo_per_rank;
        bottom_elo_value.text = min_elo_per_rank.ToString();
        // Adds the offset back so the top label shows the absolute upper ELO.
        top_elo_value.text = (max_elo_per_rank + min_elo_per_rank).ToString();
        FillBars(current_elo, max_elo_per_rank);
        DrawCurrentElo(current_elo, max_elo_per_rank);
    }

    public void StartFillingBar()
    {
        ShowAnimBar();
        ShowRankUnlocks();
    }

    private void ShowRankUnlocks()
    {
        BroadcastMessage("Refresh", PlayerProfile.Instance.data.pub.rank);
        table_rewards.Reposition();
    }

    void ShowAnimBar()
    {
        // The value is truncated to int, so a change of less than one point only redraws the bar
        // and does not animate.
        if ((int)extra_elo == 0)
        {
            FillBars(current_elo, max_elo_per_rank);
            DrawCurrentElo(current_elo, max_elo_per_rank);
        }
        else
        {
            // The per-tick step is extra_elo divided by min(|extra_elo|, 20), using integer
            // division. 45 gives 2 points a tick and -7 gives -1, so any change of 20 or less
            // moves one point a tick.
            int elo_to_add = (Mathf.Abs((int)extra_elo) >= 20) ? 20 : Mathf.Abs((int)extra_elo);
            StartCoroutine(FillBar(1, (int)extra_elo / elo_to_add));
        }
    }

    private void FillBars(float current, float max)
    {
        bar_fill.fillDirection = UIBasicSprite.FillDirection.Horizontal;
        bar_fill.fillAmount = current / max;
    }

    private void DrawCurrentElo(float current, float max)
    {
        // The label reads the current_elo field; both callers pass that same field, so it matches
        // the current parameter. The medal sits at the container's left edge plus the filled
        // fraction of its width: width 400 at x 0 with fraction 0.5 puts it at 0.
        added_elo_value.text = ((int)(current_elo + min_elo_per_rank)).ToString();
        float width = container_bar.GetComponent<UIWidget>().localSize.x;
        float end_position_x = container_bar.transform.localPosition.x - (width / 2) + ((width * (current / max)));
        added_elo_medal.transform.localPosition = new Vector3(end_position_x, added_elo_medal.transform.localPosition.y, added_elo_medal.transform.localPosition.z);
    }

    /// <summary>
    /// Each tick moves current_elo by q, redraws, and schedules the next tick with a tenth of the
    /// delay (1, 0.1, 0.01 s…), so the bar speeds up. It stops once the absolute value reaches or
    /// passes the profile ELO in the direction of q.
    /// </summary>
    IEnumerator FillBar(float delay, int q)
    {
        yield return new WaitForSeconds(delay);

        current_elo += q;

        bFinish = ((q > 0 && (int)(current_elo + min_elo_per_rank) >= PlayerProfile.Instance.data.pub.elo)
                      || (q < 0 && (int)(current_elo + min_elo_per_rank) <= PlayerProfile.Instance.data.pub.elo));

        FillBars(current_elo, max_elo_per_rank);
        DrawCurrentElo(current_elo, max_elo_per_rank);

        if (!bFinish)
            StartCoroutine(FillBar(delay / 10, q));
    }

    public void CloseThis()
    {
        // The RankController snapshot is synced to the profile first, so UPDATE_RANK_ELO_VALUES
        // listeners such as RankPrefab redraw from the new values.
        RankController.Instance.UpdateElo();

        Messenger.Broadcast(MessengerEventsEnum.UPDATE_RANK_ELO_VALUES);

        // The elite popup appears at most once: when the rank is 3 or lower and the profile has
        // not seen it. It is then recorded through Model.Profile.HasReachedElite and the server is
        // sent ProfileHasReachedElite.
        if (PlayerProfile.Instance.data.pub.rank <= 3 && !PlayerProfile.Instance.data.seenElitePopup)
        {
            GameObject elitePopup = NGUITools.AddChild(gameObject.transform.parent.gameObject, elitePopupPrefab);
            elitePopup.SetActive(true);

            Model.Profile.HasReachedElite(PlayerProfile.Instance.data);
            Lanes.ClientSession.instance.Send("ProfileHasReachedElite");
        }
        PlayTweens.ResetAndPlay(gameObject, 53);

        // Waits for the longest tween in the closing group before deactivating, so the close
        // animation finishes first; deactivation then runs OnDisable.
        float fDuration = PlayTweens.getLongestDuration(gameObject, 53);
        StartCoroutine(DelayCloseThis(fDuration));
    }

    IEnumerator DelayCloseThis(float delay)
    {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
    }
}
