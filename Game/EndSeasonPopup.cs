/*
 * Each time it is enabled, shows last season's rank as a sprite plus a Roman numeral, left blank
 * for rank 0. It activates the reward popup seven seconds later, or whenever OnAnimFinished is
 * called.
 */
using UnityEngine;
using System.Collections;
using ServiceMessages;
using Model;

public class EndSeasonPopup : MonoBehaviour {
    public UISprite rank_avatar;
    public UILabel rank_value;
    public GameObject popupEndSeasonReward;

    void OnEnable()
    {
        initialize();
    }

    void initialize()
    {
        int rank = PlayerProfile.Instance.data.last_season_rank;
        rank_value.text = (rank == 0) ? string.Empty : Rank.ConvertRankToRomanNumbers(rank);
        rank_avatar.spriteName = Rank.GetSprite(rank);
        rank_avatar.gameObject.SetActive(true);
        StartCoroutine(closePopup());
    }

    IEnumerator closePopup()
    {
        yield return new WaitForSeconds(7);
        OnAnimFinished();
    }

    public void OnAnimFinished()
    {
        popupEndSeasonReward.SetActive(true);
    }
}
