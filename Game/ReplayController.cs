/*
 * Replay speed controls that keep the chosen speed separate from the paused state, so resuming
 * restores the last chosen speed. OnDestroy sets the replay time scale back to 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// Class that can be added to a replay scene to provide standard replay controls functionality
public class ReplayController : MonoBehaviour
{
    bool paused = false;
    float timeScale = 1.0f;

    void OnDestroy()
    {
		ReplayGameClient.SetTimeScale(1);
	}

	public void OnPause()
    {
		ReplayGameClient.SetTimeScale(0.0f);
        paused = true;
    }

    public void OnResume()
    {
		ReplayGameClient.SetTimeScale(timeScale);
        paused = false;
    }

    public void OnTimeScaleNormal()
    {
		OnTimeScaleChange(1.0f);
    }

    public void OnTimeScaleDouble()
    {
		OnTimeScaleChange(2.0f);
    }

    public void OnTimeScaleQuadruple()
    {
		OnTimeScaleChange(4.0f);
    }

    public void OnTimeScaleHalf()
    {
		OnTimeScaleChange(0.5f);
    }

    void OnTimeScaleChange(float timeScale)
    {
        this.timeScale = timeScale;
        // While paused, a speed change is only stored. For example, picking double while paused
        // stores 2, and OnResume then applies 2.
        if (!paused)
        {
            ReplayGameClient.SetTimeScale(timeScale);
        }
    }

    public void OnExit()
    {
        SceneManager.LoadScene("GameFlow");
    }
}
