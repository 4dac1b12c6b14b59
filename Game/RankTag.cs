/*
 * Tag that animates a rank change. Awake hides all three effects. Initialize writes the previous
 * and next rank into the labels and shows only the same-rank or previous-rank label. One of
 * Upgrade, Downgrade or Stay is then called to reveal the outcome.
 */
using UnityEngine;

public class RankTag : MonoBehaviour
{
    public UILabel prevRankLabel;
    public UILabel sameRankLabel;
    public UILabel nextRankLabel;
    public Transform badgeFlightHook;

    public GameObject fxRankUp;
    public GameObject fxRankDown;
    public GameObject fxStay;

    public UIPlayTween playTweensOnRankUp;
    public UIPlayTween playTweensOnRankDown;

    void Awake()
    {
        if(fxRankUp)
        {
            fxRankUp.SetActive(false);
        }
        if(fxRankDown)
        {
            fxRankDown.SetActive(false);
        }
        if(fxStay)
        {
            fxStay.SetActive(false);
        }
    }


    internal void Initialize(int prevRank, int nextRank)
    {
        sameRankLabel.text = prevRank.ToString();
        prevRankLabel.text = prevRank.ToString();
        nextRankLabel.text = nextRank.ToString();
        // For example, prev 5 and next 4 show prevRankLabel and hide sameRankLabel, while equal
        // ranks do the reverse.
        sameRankLabel.gameObject.SetActive(prevRank == nextRank);
        prevRankLabel.gameObject.SetActive(prevRank != nextRank);
        nextRankLabel.gameObject.SetActive (false);
    }

    internal void Upgrade()
    {
        nextRankLabel.gameObject.SetActive(true);
        if(fxRankUp)
        {
            fxRankUp.SetActive(true);
        }
        if(playTweensOnRankUp)
        {
            playTweensOnRankUp.Play(true);
        }
    }

    internal void Downgrade()
    {
        nextRankLabel.gameObject.SetActive(true);
        if(fxRankDown)
        {
            fxRankDown.SetActive(true);
        }
        if(playTweensOnRankDown)
        {
            playTweensOnRankDown.Play(true);
        }

    }

    /// <summary>
    /// Stay leaves nextRankLabel hidden, since sameRankLabel already shows the unchanged rank.
    /// </summary>
    internal void Stay()
    {
        if(fxStay)
        {
            fxStay.SetActive(true);
        }
    }

    

}
