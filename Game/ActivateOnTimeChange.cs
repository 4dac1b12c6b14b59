/*
 * Hides the target object at start, then on each physics step turns the simulation's frame count
 * into a countdown clock (the configured maximum game duration minus 0.04 seconds per frame). It
 * shows the object once that clock crosses the chosen moment, then disables itself so it fires
 * only once.
 */
using UnityEngine;

using Common;
using GameObject = UnityEngine.GameObject;

public class ActivateOnTimeChange : MonoBehaviour {

    public GameObject activate;
    public float secondsToActivate = 0;

    private Common.Simulation simulation;
    private float? maxDuration = null;

    public bool remaining = true;

    private float lastime = float.MaxValue;
	
	public void Start () {

        if (activate)
            activate.SetActive(false);
    }

    public void FixedUpdate()
    {
        if (GameManager.Instance == null)
            return;

        if (simulation == null)
            simulation = GameManager.Instance.GetSimulation();

        if (simulation == null)
            return;

        if (simulation.Finished())
            if (!remaining || secondsToActivate != 0)
                return;

        if (maxDuration == null)
            maxDuration = simulation.globals.Get("MAX_GAME_DURATION_SECONDS");

        var currtime = maxDuration.Value - simulation.GetFrame() * 0.04f;
        // If remaining is false, secondsToActivate counts as elapsed time instead. For example,
        // with a maximum of 90 and secondsToActivate of 30, delta is 60, so the object appears
        // once 30 seconds have passed.
        var delta = remaining ? secondsToActivate : maxDuration.Value - secondsToActivate;

        // The object activates on the step where the previous clock value was above delta and the
        // current one is at or below it. Because lastime starts at float.MaxValue, it also fires
        // on the first step if the clock is already past delta.
        if (activate && lastime > delta && delta >= currtime)
        {
            activate.SetActive(true);
            enabled = false;
        }

        lastime = currtime;
    }

}
