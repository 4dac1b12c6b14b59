/*
 * Shows the player's rank and ELO bar on a menu and animates the change from the last ranked game.
 * On enable it waits until RankController is initialized, then draws from RankController's
 * snapshot rather than the live profile, so the bar starts at the pre-game value. When feature 2
 * of the feature sequence starts, the bar steps by added_elo. A rank change hands the leftover ELO
 * to the RankChanged popup; otherwise the snapshot is updated and the end of feature 2 is
 * broadcast. UPDATE_RANK_ELO_VALUES, sent by RankChanged when it closes, redraws the bar from the
 * updated snapshot.
 */
using UnityEngine;
using System.Collections;

public class RankPrefab : MonoBehaviour
{
    public RankVisual rank;
    public ParticleBurst elo_particles;
    public UISprite bar_fill;
    public UILabel elo_value;
    public RankChanged popup_rank_changed;
    public GameObject LosingElo;
    public GameObject container_bar;
    public GameObject tooltip_endseason;

    /// <summary>
    /// After InitRankValues this is an offset from min_elo_per_rank, like the bar itself.
    /// </summary>
    private double current_elo;
    private float max_elo_per_rank;
    private float min_elo_per_rank;
    private bool bFinish;
    private bool initialized;

    /// <summary>
    /// ELO left over once the bar reaches the edge of this rank during a rank change; it is passed
    /// on to the popup.
    /// </summary>
    private double extra_elo_to_add;
    private bool losingEloParticles;

    private void OnEnable()
    {
        // Cleared on each enable, so a feature request waits in InitAnimation until InitRank has
        // redrawn the bar.
        initialized = false;
        Messenger<int>.AddListener(MessengerEventsEnum.FEATURE_SEQUENCE, StartFeature);
        Messenger.AddListener(MessengerEventsEnum.UPDATE_RANK_ELO_VALUES, InitRankValues);
        StartCoroutine(InitRank());

        popup_rank_changed.gameObject.SetActive(false);

        container_bar.SetActive(false);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.UPDATE_RANK_ELO_VALUES, InitRankValues);
        Messenger<int>.RemoveListener(MessengerEventsEnum.FEATURE_SEQUENCE, StartFeature);
        StopAllCoroutines();
    }

    private IEnumerator InitRank()
    {
        // Waits for the connection, the profile and the content, then for RankController, whose
        // snapshot is read next.
        while (!Lanes.ClientSession.IsConnected || PlayerProfile.Instance == null || PlayerProfile.Instance.data == null || !Lanes.Content.Downloaded)
            yield return null;

        while (!RankController.Instance.Initialized)
            yield return null;

        yield return new WaitForEndOfFrame();
        InitRankValues();

        if (RankController.Instance.ShowTooltipEndSeason())
            StartCoroutine(ShowEndSeasonTooltip());
        else
            tooltip_endseason.SetActive(false);

        initialized = true;
    }

    private void InitRankValues()
    {
        current_elo = (float)RankController.Instance.elo;
        int n_rank = RankController.Instance.rank;

        rank.init(n_rank, true, ((int)current_elo).ToString(), true);

        // Same span as RankChanged: from this rank's descend value up to the elo value of rank -
        // 1. It is stored as a width, and current_elo is stored as an offset from the bottom.
        min_elo_per_rank = Lanes.Content.Parser.ranks[RankController.Instance.rank.ToString()].descend;
        max_elo_per_rank = Lanes.Content.Parser.ranks[(RankController.Instance.rank - 1).ToString()].elo;

        max_elo_per_rank = max_elo_per_rank - min_elo_per_rank;
        current_elo = current_elo - min_elo_per_rank;

        FillBars((float)current_elo, max_elo_per_rank);

        elo_value.gameObject.SetActive(true);
        elo_value.text = ((int)(current_elo + min_elo_per_rank)).ToString();

        // The bar is hidden while the profile's rank is 1; the ELO label stays visible.
        bar_fill.gameObject.SetActive(PlayerProfile.Instance.data.pub.rank != 1);
    }

    private void FillBars(float current, float max)
    {
        bar_fill.fillDirection = UIBasicSprite.FillDirection.Horizontal;
        bar_fill.fillAmount = current / max;
    }

    private void InitRankParticles()
    {
        // A change of less than one point skips the animation and ends feature 2 almost at once.
        if ((int)RankController.Instance.added_elo == 0)
        {
            StartCoroutine(EndAnimation(0.01f));
            return;
        }

        // q is the per-tick step, as in RankChanged: added_elo divided by min(|added_elo|, 20),
        // truncated.
        int q = (Mathf.Abs((int)RankController.Instance.added_elo) >= 20) ? 20 : Mathf.Abs((int)RankController.Instance.added_elo);
        bool rankup = (RankController.Instance.added_rank != 0);

        if (rankup)
        {
            // The leftover is the change minus the distance to the bar's edge in its direction.
            // Gain: added 50, span 200 and current 180 give 50 - 20 = 30. Loss: added -30 and
            // current 10 give -30 - (0 - 10) = -20.
            float sum = RankController.Instance.added_elo > 0 ? max_elo_per_rank : 0;
            extra_elo_to_add = RankController.Instance.added_elo - (sum - current_elo);
        }

        // Particles play only for gains; they fire q times, enabling elo_particles at each step.
        if (RankController.Instance.added_elo > 0)
            StartCoroutine(EloParticles(0, q, (float)1 / q));

        losingEloParticles = (RankController.Instance.added_elo < 0);
        // A loss starts after 0.1 s and a gain after 1 s; each later tick divides the delay by 10.
        StartCoroutine(FillBar(RankController.Instance.added_elo < 0 ? 0.1f : 1, (int)RankController.Instance.added_elo / q, rankup));
    }

    IEnumerator EloParticles(float delay, int q, float n_delay = 0)
    {
        yield return new WaitForSeconds(delay);

        if (q > 0)
        {
            elo_particles.enabled = true;
            q--;
            StartCoroutine(EloParticles(n_delay, q));
        }
    }

    IEnumerator FillBar(float delay, int q, bool rankup)
    {
        yield return new WaitForSeconds(delay);

        bFinish = false;

        current_elo += q;

        // On a rank change the bar runs to its edge (the span for gains, 0 for losses); otherwise
        // it stops at the profile ELO measured from the bottom of the rank.
        double elo_high_limit = rankup ? max_elo_per_rank : PlayerProfile.Instance.data.pub.elo - min_elo_per_rank;
        double elo_low_limit = rankup ? 0 : PlayerProfile.Instance.data.pub.elo - min_elo_per_rank;

        if ((q > 0 && current_elo >= elo_high_limit)
             || (q < 0 && current_elo <= elo_low_limit))
        {
            if (rankup)
            {
                PlayTweens.ResetTweens(popup_rank_changed.gameObject);
                // Hands over to the popup with sequence 2; from here the popup's OnDisable
                // broadcasts the end of feature 2 instead of this component.
                popup_rank_changed.init(extra_elo_to_add, 2, (q > 0));
            }
            else
            {
                RankController.Instance.UpdateElo();
                // Snaps to the exact profile value, because steps of q can overshoot the target.
                current_elo = RankController.Instance.elo - min_elo_per_rank;
                StartCoroutine(EndAnimation(0.5f));
            }

            bFinish = true;
        }

        elo_value.text = ((int)(current_elo + min_elo_per_rank)).ToString();
        FillBars((float)current_elo, max_elo_per_rank);

        // For losses the losing-ELO marker follows the bar's fill fraction, and its container is
        // hidden once the bar stops.
        if (losingEloParticles)
        {
            ShowParticlesLosingElo((float)current_elo / max_elo_per_rank);
            container_bar.SetActive(!bFinish);
        }

        PlayTweens.ResetAndPlay(bar_fill.gameObject, 75);

        if (!bFinish)
            StartCoroutine(FillBar(delay / 10, q, rankup));
    }

    private void ShowParticlesLosingElo(float percentage)
    {
        float width = container_bar.GetComponent<UIWidget>().localSize.x;
        float end_position_x = container_bar.transform.localPosition.x - (width / 2) + ((width * percentage));
        LosingElo.transform.localPosition = new Vector3(end_position_x, LosingElo.transform.localPosition.y, LosingElo.transform.localPosition.z);
    }

    private void StartFeature(int feature)
    {
        // Only feature 2 is handled here; any other feature number is ignored.
        if (feature != 2)
            return;

        StartCoroutine(InitAnimation());
    }

    IEnumerator InitAnimation()
    {
        while (!initialized)
            yield return null;

        InitRankParticles();
    }

    IEnumerator EndAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);
        Messenger<int>.Broadcast(MessengerEventsEnum.END_FEATURE_SEQUENCE, 2);
    }

    IEnumerator ShowEndSeasonTooltip()
    {
        yield return new WaitForSeconds(3);
        tooltip_endseason.SetActive(true);
        PlayTweens.ResetAndPlay(tooltip_endseason, 0);
        // Marks the tooltip as seen after showing it, so ShowTooltipEndSeason returns false on
        // later enables.
        RankController.Instance.ShowTooltipEndSeason(true);
    }
}
