/*
 * Plays the end-of-match presentation when the GAME_ON_FINISHED message arrives. It reads the
 * winner, shakes the camera, spawns a finishing effect at a leader position and, after a delay,
 * swaps the losing side's base for its crater effect. Separately, when the GAME_OVER_CINEMATIC
 * global is "1", it picks an animation trigger name from the outcome and broadcasts it to start a
 * cinematic. Later it can announce END_CINEMATIC_DONE.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

using CoreGame;

public class GameOverSequence : MonoBehaviour
{
    public GameObject InvokerFinishFX;
    public GameObject PlayerCraterFX;
    public GameObject EnemyCraterFX;
    public GameObject PlayerBase;
    public GameObject EnemyBase;
    public float ExplosionDestroyTime    = 5f;
    public float CraterDelayTime         = 0.5f;
    
    /// <summary>
    /// When true, or in clan boss mode, the shake, leader effect and crater wait until no invoker
    /// outside the winning team has health left.
    /// </summary>
    public bool showOnlyOnInvokerDeath   = false;

    public float cameraShakeIntensity    = 1f;
    public float cameraShakeTime         = 1f;

    public float cinematicDelay          = 0.0f;
    public float cinematicDoneTimeout    = 3.0f;

	// Use this for initialization
	private void Start ()
	{
        if(PlayerCraterFX)
        {
            PlayerCraterFX.SetActive(false);
        }

        if(EnemyCraterFX)
        {
            EnemyCraterFX.SetActive(false);
        }

        // Disabling stops Unity's per-frame callbacks, but the message listener and started
        // coroutines still run.
        enabled = false;

        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, Trigger);
	}

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, Trigger);
    }

    /// <summary>
    /// Only started with a real winner: a local win hides the enemy base and shows its crater, and
    /// any other winner does the same to the player's side.
    /// </summary>
    IEnumerator ShowFx(Common.PlayerTeam winner)
  	{
        yield return new WaitForSeconds(CraterDelayTime);
            
        if(winner == GameUtils.GetPlayerTeam())
        {
            if(EnemyCraterFX)
            {
                EnemyCraterFX.SetActive(true);
            }

            if(EnemyBase)
            {
                EnemyBase.SetActive(false);
            }
        }
        else
        {
            if(PlayerCraterFX)
            {
                PlayerCraterFX.SetActive(true);
            }

            if(PlayerBase)
            {
                PlayerBase.SetActive(false);
            }
        }
    }

    void Trigger()
    {
        // Stays None, read as a draw, when there is no manager or no game result yet.
        Common.PlayerTeam winner = Common.PlayerTeam.None;
        if(GameManager.Instance != null && GameManager.Instance.GameResult != null)
        {
            winner = GameManager.Instance.GameResult.winner;
        }

        Common.Simulation sim = GameManager.Instance.GetSimulation();

        if (winner != Common.PlayerTeam.None) {
            // Also check if we have any alive invokers left
            bool hasAliveInvokers = sim.GetObjects ().Where(o => o.type == Common.GameObjectType.Invoker && o.team != winner && o.health > 0).Any();

            // && binds before ||, so outside clan boss mode with showOnlyOnInvokerDeath false this
            // always passes; otherwise every losing invoker must be dead.
            if (!showOnlyOnInvokerDeath && GameManager.NextGameMode != Common.EGameMode.ClanBoss || !hasAliveInvokers) {
                // Avoid the cratering effect on boss fights
                if (GameManager.NextGameMode != Common.EGameMode.ClanBoss || winner != GameManager.Instance.GetPlayerTeam ()) {
                    CameraController camController = GetComponent<CameraController> ();
                    if (camController) {
                        camController.Shake (cameraShakeIntensity, cameraShakeTime);
                    }

                    // A local win targets redLeaderPosition and any other winner
                    // blueLeaderPosition; with no LevelData there is no leader effect or camera
                    // follow, but the crater still runs.
                    Transform leaderPos = LevelData.Instance == null ? null : 
                             winner == GameManager.Instance.GetPlayerTeam () ? LevelData.Instance.redLeaderPosition : LevelData.Instance.blueLeaderPosition;

                    if (leaderPos) {
                        SpawnInvokerEffect (leaderPos);

                        if (camController) {
                            camController.StartFollow (leaderPos.gameObject, false);
                        }
                    }
                
                    StartCoroutine (ShowFx (winner));
                }
            }
        }
        
        // Runs for draws too, since it sits outside the winner check.
        if(Lanes.Content.Globals.GetString("GAME_OVER_CINEMATIC", string.Empty) == "1")
        {
            StartCoroutine(GameOverCinematic(winner));
        }
    }

    IEnumerator GameOverCinematic(Common.PlayerTeam winner)
    {
        bool win = winner == GameManager.Instance.GetPlayerTeam();

        var isBoss = GameManager.NextGameMode == Common.EGameMode.ClanBoss;
        bool invokerDead = GameManager.Instance.GameResult.invokerDestroyed;

        // Examples: a normal win with the invoker destroyed gives GameOverWinDead, while a boss
        // fight won without the invoker destroyed falls to GameOverBossLose.
        string trigger;
        if (isBoss) {
            
            if (win && invokerDead != false) {
                trigger = "GameOverBossWin";
            }
            else {
                trigger = "GameOverBossLose";
                if(invokerDead)
                {
                    trigger += "Dead";
                }
            }
        } else {
            trigger = "GameOver";

            // Draw
            if (winner == Common.PlayerTeam.None) {
                trigger = "Draw";
            }
            else {
                trigger += win ? "Win" : "Lose";

                if(GameManager.Instance.GameResult.invokerDestroyed)
                {
                    trigger += "Dead";
                }
            }
        }

        if(cinematicDelay > 0f)
        {
            yield return new WaitForSeconds(cinematicDelay);
        }

        Messenger<string>.Broadcast(MessengerEventsEnum.CINEMATIC_SEQUENCE_START, trigger);

        if(cinematicDoneTimeout > 0f)
        {
            yield return new WaitForSeconds(cinematicDoneTimeout);
        }

        // Completion is broadcast here only when an Animator exists but is disabled; otherwise it
        // is left to outside calls of CinematicDone.
        var anim = GetComponent<Animator>();
        if (anim && !anim.enabled)
            CinematicDone ();
    }

    private void SpawnInvokerEffect(Transform parent)
    {
        if (InvokerFinishFX != null)
        {
            // Spawned unparented at the leader's position and removed after ExplosionDestroyTime
            // seconds.
            GameObject refFX = Instantiate(InvokerFinishFX, parent.position, Quaternion.identity) as GameObject;
            
            Destroy(refFX, ExplosionDestroyTime);
        }
    }

    public void CinematicDone()
    {
        Messenger.Broadcast(MessengerEventsEnum.END_CINEMATIC_DONE);
    }
}
