/*
 * Once the simulation reports it has finished, LateUpdate calls Stop every frame. Stop turns off
 * looping on every particle system here and in children (Union removes duplicates) and may raise
 * the playback speed so the remaining lifetime ends within stopTime.
 */
using UnityEngine;
using Common;
using System;
using System.Linq;

namespace InGame.View
{
    public class AutoStopOnGameFinished : MonoBehaviour
    {
        public float stopTime = 0.5f;
        public bool acceleratedStop = true;

        public void Stop()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true).Union(GetComponents<ParticleSystem>()))
            {
                if (ps != null)
                {
                    ps.loop = false;
                    ps.Stop();
                    if (stopTime > 0 && acceleratedStop)
                    {
                        // Example: startLifetime 3, time 1 and stopTime 0.5 give (3 - 1) / 0.5 =
                        // 4; Math.Max keeps any speed that is already faster.
                        ps.playbackSpeed = Math.Max(ps.playbackSpeed, (ps.startLifetime - ps.time) / stopTime);
                    }
                }
            }
        }

        void LateUpdate()
        {
            if (GameManager.Instance)
            {
                Simulation simulation = GameManager.Instance.GetSimulation();
                if (simulation != null && simulation.Finished())
                {
                    Stop();
                }
            }
        }
    }
}
