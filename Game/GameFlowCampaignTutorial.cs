/*
 * Waits for the same readiness conditions as GameFlow, loads the campaign named by the static
 * campaign field into the CampaignTutorial component, then loads NextScene five seconds later. The
 * campaign and NextScene fields are static, so callers set them before this scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using Model;

public class GameFlowCampaignTutorial : MonoBehaviour 
{

    /// <summary>
    /// Must be assigned before Start reaches LoadCampaign, which is called on it.
    /// </summary>
    public CampaignTutorial tutorials;
    public static string NextScene = "Main_Menu";
    public static string campaign = string.Empty;

    IEnumerator Start() 
    {
        Debug.Log("Gameflow Campaign tutorial : " + campaign);
        while (!PlayerProfile.IsLoaded || !Downloader.AllDownloaded)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        while (GameServicesManager.LoginInProgress)
        {
            yield return null;
        }

        tutorials.LoadCampaign(campaign);
        StartCoroutine(LoadBattle());
    }

    IEnumerator LoadBattle()
    {
        // WaitForSeconds counts scaled game time, so the delay depends on Time.timeScale.
        yield return new WaitForSeconds(5f);
        SceneManager.LoadScene(NextScene);
        GameFlow.NextScene = "Main_Menu";
    }
}
