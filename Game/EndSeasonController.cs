/*
 * Shows the end-of-season panel once per new season. On enable every popup is hidden, and a
 * coroutine waits for the content download and the player profile. The panel opens two seconds
 * later only if the profile is flagged new_season, is migrated and has more than three battles.
 * Opening plays tween group 25, clears the flag locally and tells the server to clear it, so later
 * enables skip the panel.
 */
using UnityEngine;
using Lanes;
using Model;
using System.Collections;
using ServiceMessages;
using InGame.Utils;

public class EndSeasonController : MonoBehaviour {
    public GameObject panel_end_season;
    public GameObject popup_end_season;
    public GameObject popup_end_season_reward;
    public GameObject popup_avatar_border;
    public GameObject popup_new_season;
    public GameObject container_title;

    void OnEnable()
    {
        panel_end_season.SetActive(false);
        popup_end_season.SetActive(false);
        popup_end_season_reward.SetActive(false);
        popup_avatar_border.SetActive(false);
        popup_new_season.SetActive(false);
        StartCoroutine(CheckNewSeason());
    }

    IEnumerator CheckNewSeason()
    {
        while (!Content.Downloaded || (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null))
            yield return null;
        
        if (PlayerProfile.Instance.data.new_season && PlayerProfile.Instance.data.migrated_v2_0 && PlayerProfile.Instance.data.numBattles > 3)
        {
            StartCoroutine(ShowPanel());
        }
    }

    IEnumerator ShowPanel()
    {
        yield return new WaitForSeconds(2);
        panel_end_season.SetActive(true);
        popup_end_season.SetActive(true);
		container_title.SetActive(true);
        PlayTweens.Play(panel_end_season, 25);
        PlayerProfile.Instance.data.new_season = false;
        ClientSession.instance.Send("SeasonResetNewSeasonFlag");
    }
}
