/*
 * Runs a two-step advisor tutorial on the leaderboard the first time a profile opens it, and shows
 * a banner for players whose rank is above 0. Each step shows an advisor pose and a text, holds
 * clicks and the advisor's play tween off for two seconds, then waits until OnClickAdvisor clears
 * waitForClick.
 */
using UnityEngine;
using System.Collections;
using InGame.Utils;
using System;

public class RankingEliteTutorial : MonoBehaviour
{
    public GameObject prefab_advisor;
    public GameObject advisor;
    public GameObject advisor_hello;
    public GameObject advisor_talk;
    public GameObject advisor_celebrate;
    public UIPlayTween advisor_playtween;
    public UILabel advisor_label;
    public TypewriterEffect write_effect;
    public UILabel label_non_elite;

    private bool waitForClick;

    private void Awake()
    {
        advisor.SetActive(false);
        SetLabelNonElite();
    }

    private void SetLabelNonElite()
    {
        if (PlayerProfile.Instance.data.pub.rank > 0)
        {
            label_non_elite.transform.parent.gameObject.SetActive(true);
            label_non_elite.text = LocUtils.Localize("TID_TUTO_LEADERBOARD_BANNER");
        }
        else
            label_non_elite.transform.parent.gameObject.SetActive(false);
    }

    private IEnumerator Start()
    {
        if (!PlayerProfile.Instance.data.completed_tutorials.Contains("LeaderBoardTutorial"))
        {
            // The tutorial is recorded and saved before it plays, so leaving partway through does
            // not replay it.
            PlayerProfile.Instance.data.completed_tutorials.Add("LeaderBoardTutorial");
            PlayerProfile.Instance.Save();

            yield return new WaitForSeconds(0.5f);

            ChangeAdvisor(advisor_hello);

            advisor_label.text = LocUtils.Localize("TID_TUTO_LEADERBOARD_1");
            // The play tween is off during the pause and is turned back on when the advisor
            // becomes clickable.
            advisor_playtween.enabled = false;
            yield return new WaitForSeconds(2);
            advisor_playtween.enabled = true;

            UIEventListener.Get(advisor).onClick += OnClickAdvisor;
            waitForClick = true;
            while (waitForClick)
            {
                yield return null;
            }

            ChangeAdvisor(advisor_talk);

            advisor_label.text = LocUtils.Localize("TID_TUTO_LEADERBOARD_2");
            write_effect.ResetToBeginning();
            advisor_playtween.enabled = false;

            // The handler is removed during the second pause, so a click there cannot skip the
            // second message.
            UIEventListener.Get(advisor).onClick -= OnClickAdvisor;

            yield return new WaitForSeconds(2);
            UIEventListener.Get(advisor).onClick += OnClickAdvisor;
            advisor_playtween.enabled = true;

            waitForClick = true;
            while (waitForClick)
            {
                yield return null;
            }

            ChangeAdvisor(null);
        }
    }

    private void OnClickAdvisor(GameObject sender)
    {
        waitForClick = false;
    }

    private void ChangeAdvisor(GameObject target)
    {
        // Passing null hides the whole advisor; otherwise only the target pose stays active among
        // the three poses.
        if (target != null)
        {
            advisor_hello.SetActive(false);
            advisor_talk.SetActive(false);
            advisor_celebrate.SetActive(false);
            target.SetActive(true);
            advisor.SetActive(true);
        }
        else
            advisor.SetActive(false);
    }
}
