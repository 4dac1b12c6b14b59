/*
 * Chooses and loads the scene that follows start-up, once the player profile is loaded, downloads
 * are done, a frame has ended and any game-services login has finished. If the stored tutorial
 * setting is on, it starts the first tutorial step not yet completed. Otherwise it resumes a
 * pending battle through Reconnect, or falls back to the static NextScene. The bool loadingLevel
 * makes sure only one of these paths starts a load. NextScene is set by other code before this
 * scene loads, and it is reset to "Main_Menu" after each use, so a requested destination is used
 * only once.
 */
using InGame.Utils;
using Lanes;
using Model;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameFlow : MonoBehaviour
{
    /// <summary>
    /// Static so the value survives scene loads. It is read and then reset by Start, so each value
    /// set here is used for one pass only.
    /// </summary>
    public static string NextScene = "Main_Menu";
    /// <summary>
    /// Static so the count persists across the reloads of the GameFlow scene below, which limits
    /// them to three while the Tutorial object is missing.
    /// </summary>
    private static int restartAttempts;

    private IEnumerator Start()
    {
        Debug.Log("[Profiling] GameFlow Start");
        // Restores normal game speed on entering this scene, whatever speed an earlier scene left
        // behind.
        Time.timeScale = 1f;

        // Polls once per frame. PlayerProfile.Instance and profile.data are read below only after
        // both flags are true.
        while (!PlayerProfile.IsLoaded || !Downloader.AllDownloaded)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        // Waits for any game-services login that is still running before a destination is picked.
        while (GameServicesManager.LoginInProgress)
        {
            yield return null;
        }

        PlayerProfile profile = PlayerProfile.Instance;

        Debug.Log("language started ->" + LocUtils.GetLanguage());

        // Set as soon as any branch starts a scene load, so later branches do not start a second
        // one.
        bool loadingLevel = false;

        // enable tutorial dinamically instead of in the editor (deactivate it to test the game normally)
        string tutorialPrefs = PlayerPrefs.GetString("tutorial", Tutorial.DefaultEnabledState);
        Debug.Log("Tutorial enabled: " + tutorialPrefs);
        // The tutorial runs only when the stored string equals bool.TrueString exactly. Any other
        // value takes the else branch, which disables the tutorial.
        if (tutorialPrefs == bool.TrueString)
        {
            if (Tutorial.Instance == null)
            {
                Debug.LogWarning("Tutorial object not found! Check if it's enabled in your scene, restart attempt: " + restartAttempts);
                // After three reloads it stops retrying. With Tutorial.Instance still null, the
                // tutorial block below is skipped and the reconnect or NextScene paths run
                // instead.
                if (restartAttempts < 3)
                {
                    restartAttempts++;
                    SceneManager.LoadScene("GameFlow");
                    // Ends this coroutine. The reloaded scene runs its own Start from the
                    // beginning.
                    yield break;
                }
            }
            if (Tutorial.Instance != null)
            {
                //start by the first battle tutorial not completed yet
                List<KeyValuePair<string, string>> tutorials = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("FirstBattle", "Battle_castles"),
                    new KeyValuePair<string, string>("AfterFirstBattle", "Main_Menu"),
                    new KeyValuePair<string, string>("SecondBattle", "Battle_castles"),
                    new KeyValuePair<string, string>("AfterSecondBattle", "Main_Menu"),
                    new KeyValuePair<string, string>("ThirdBattle", "Battle_castles"),
                    new KeyValuePair<string, string>("AfterThirdBattle", "Main_Menu"),
                    new KeyValuePair<string, string>("FourthBattle", "Battle_castles"),
                    new KeyValuePair<string, string>("CongratsEndTutorial", "Main_Menu"),
                };
                // Reloads completion state from the profile before the ordered list is scanned.
                Tutorial.Instance.RefreshFromProfile();
                Debug.Log("Searching next tutorial");
                // Order matters: the first key not completed wins. For example, if FirstBattle and
                // AfterFirstBattle are done, SecondBattle is chosen, NextGameMode becomes
                // Tutorial1 and Battle_castles loads.
                foreach (KeyValuePair<string, string> pair in tutorials)
                {
                    if (!Tutorial.Instance.IsTutorialCompleted(pair.Key))
                    {
                        TrackingClient.trackCustomEvent("tutorial_step", Tracking.Parameters(
                            "message", string.Format("Starting tutorial '{0}' in scene '{1}'", pair.Key, pair.Value),
                            "tutorial_step", "00050",
                            "tutorial_time_since_start", ((int)Time.realtimeSinceStartup).ToString()));
                        // Clears the tutorial state before the new step id is assigned.
                        Tutorial.Instance.Reset();
                        Tutorial.Instance.tutorialId = pair.Key;

                        // Only the battle steps set a game mode. The "After..." and
                        // "CongratsEndTutorial" steps leave GameManager.NextGameMode unchanged.
                        if (pair.Key == "FirstBattle")
                        {
                            GameManager.NextGameMode = Common.EGameMode.Tutorial0;
                        }
                        else if (pair.Key == "SecondBattle")
                        {
                            GameManager.NextGameMode = Common.EGameMode.Tutorial1;
                        }
                        else if (pair.Key == "ThirdBattle")
                        {
                            GameManager.NextGameMode = Common.EGameMode.Tutorial2;
                        }
                        else if (pair.Key == "FourthBattle")
                        {
                            GameManager.NextGameMode = Common.EGameMode.Tutorial3;
                        }
                        else if (pair.Key == "FifthBattle")
                        {
                            GameManager.NextGameMode = Common.EGameMode.Tutorial4;
                        }
                        GameManager.PlayAgainstBot = true;

                        // The battle config is built from the local player's profile alone and
                        // tagged with sceneId "Tutorial". An empty RoomId is set together with it.
                        ServiceMessages.BattleConfig battleConfig = BattleConfigurator.CreateConfig(new[] { profile.data }, Content.Parser);
                        battleConfig.sceneId = "Tutorial";
                        PhotonGameClient.BattleConfig = battleConfig;
                        PhotonGameClient.RoomId = string.Empty;

                        string scene = pair.Value;
                        // An empty scene name would leave loadingLevel false, so the reconnect
                        // check and the NextScene fallback below would still run.
                        if (scene != string.Empty)
                        {
                            SceneManager.LoadScene(scene);
                            NextScene = "Main_Menu";
                            loadingLevel = true;
                        }
                        Debug.Log(string.Format("Starting tutorial '{0}' in scene '{1}'", pair.Key, scene));
                        // Only one step is started per pass. If every step is complete, nothing
                        // loads here and the later branches decide.
                        break;
                    }
                }
            }
        }
        else
        {
            if (Tutorial.Instance != null)
            {
                Tutorial.Instance.enabled = false;
            }
        }

        // Resumes a battle only if nothing is loading yet, the profile records a current battle,
        // the destination is still the default "Main_Menu", and Reconnect.Pending agrees.
        if (!loadingLevel && profile.data.currentBattle != null && GameFlow.NextScene == "Main_Menu" && Reconnect.Pending(profile.data))
        {
            Reconnect.LaunchPendingBattle(profile.data);
            loadingLevel = true;
        }

        // Fallback: loads whatever NextScene holds, then resets it so the next pass defaults to
        // the main menu.
        if (!loadingLevel)
        {
            Debug.Log(string.Format("[Profiling] Loading scene '{0}'", NextScene));
            SceneManager.LoadScene(NextScene);
            NextScene = "Main_Menu";
        }
    }
}
