/*
 * Start gathers the particle systems (optionally including children) and deactivates the object if
 * there are none. Each Update skips destroyed systems, and once none is alive it schedules
 * destruction after timeToDestroy.
 */
using UnityEngine;

namespace InGame.View
{
    class AutoDestroyParticle : MonoBehaviour
    {
        public float timeToDestroy;
        public bool destroyAlsoInChilds = true;

        private ParticleSystem[] ps;

        void Start()
        {
            ps = destroyAlsoInChilds ? GetComponentsInChildren<ParticleSystem>() : GetComponents<ParticleSystem>();
            if (ps.Length == 0)
            {
                gameObject.SetActive(false);
            }
        }

        void Update()
        {
            bool allDead = true;
            foreach (var particle in ps)
            {
                if (particle != null)
                {
                    allDead &= !particle.IsAlive();
                }
            }

            if (allDead)
            {
                Destroy(gameObject, timeToDestroy);
            }
        }

    }
}
