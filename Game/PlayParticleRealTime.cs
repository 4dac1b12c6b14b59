/*
 * Makes the particle system follow unscaled time by simulating, each frame, the gap between
 * RealTime.deltaTime and Time.deltaTime.
 */
using UnityEngine;

public class PlayParticleRealTime : MonoBehaviour {

    ParticleSystem ps;

    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
    }

    void Update()
    {
        if (ps)
        {
            ps.Simulate(RealTime.deltaTime - Time.deltaTime, true, false);
        }
    }
}
