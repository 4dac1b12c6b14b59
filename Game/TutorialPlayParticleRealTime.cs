/*
 * Keeps a particle system moving while tutorial time is paused by simulating it with unscaled real
 * time. The pause event enables the Update loop and the resume event disables it, and Start
 * disables it when time is already running.
 */
using UnityEngine;

public class TutorialPlayParticleRealTime : MonoBehaviour
{
    ParticleSystem ps = null;
    bool awoken;

    void Start()
    {
        if (Time.timeScale > 0f)
        {
            enabled = false;
        }
    }

    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        Messenger.AddListener(MessengerEventsEnum.TUTORIAL_TIME_PAUSED, OnTimeStop);
        Messenger.AddListener(MessengerEventsEnum.TUTORIAL_TIME_RESUMED, OnTimeResume);
        awoken = true;
    }

    void OnDestroy()
    {
        // Listeners are removed only if Awake registered them.
        if (awoken)
        {
            Messenger.RemoveListener(MessengerEventsEnum.TUTORIAL_TIME_PAUSED, OnTimeStop);
            Messenger.RemoveListener(MessengerEventsEnum.TUTORIAL_TIME_RESUMED, OnTimeResume);
        }
    }

    void OnTimeResume()
    {
        enabled = false;
    }

    void OnTimeStop()
    {
        enabled = true;
    }

    void Update()
    {
        if (ps)
        {
            ps.Simulate(RealTime.deltaTime, true, false);
        }
    }

}
