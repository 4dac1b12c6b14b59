/*
 * Fires an animator trigger once, when the remaining game time first reaches secondsToActivate,
 * checking once a second and stopping the repeating check after it fires.
 */
using UnityEngine;
using CoreGame;
using Common;

public class TriggerOnTimeChange : MonoBehaviour
{
    public Animator animator;
    public int secondsToActivate;
    public string triggerName;

    private float lastime = float.MaxValue;

    public void Start()
    {
        this.InvokeRepeating("UpdateTimeChange", 1.0f, 1.0f); // update cada 1 segundo
    }

    public void UpdateTimeChange()
    {
        if (GameManager.Instance == null)
        {
            return;
        }

        Simulation simulation = GameManager.Instance.GetSimulation();

        if (simulation == null)
        {
            return;
        }

        int currentFrame = simulation.GetFrame();
        // With MAX_GAME_DURATION_SECONDS of 180 and secondsToActivate of 30, frame 3750 gives 150
        // elapsed and 30 remaining, which fires the trigger.
        float gameTime = currentFrame * 0.04f;

        float maxGameDuration = simulation.globals.Get("MAX_GAME_DURATION_SECONDS");

        float remainingTime = maxGameDuration - gameTime;

        // lastime starts at float.MaxValue, so a first check that is already at or below the
        // threshold fires at once.
        if (lastime > secondsToActivate && secondsToActivate >= remainingTime)
        {
            animator.SetTrigger(triggerName);
            this.CancelInvoke("UpdateTimeChange");
        }

        lastime = remainingTime;
    }
}
