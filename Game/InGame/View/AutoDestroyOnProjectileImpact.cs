/*
 * On impact, either lets the effect fade out by stopping particle looping, hiding trails and
 * meshes and handing removal to AutoDestroyParticle, or destroys the object after timeToDestroy.
 */
using UnityEngine;

namespace InGame.View
{
	class AutoDestroyOnProjectileImpact : MonoBehaviour
	{
		public float timeToDestroy;
		public bool waitForParticles = true;

		public void OnImpact()
		{
			if (waitForParticles)
			{
				var allParticles = GetComponentsInChildren<ParticleSystem>();
				foreach (var ps in allParticles)
				{
					ps.loop = false;
					ps.Stop();
				}
				foreach (var tr in GetComponentsInChildren<TrailRenderer>())
				{
					tr.enabled = false;
				}
				foreach (var mr in GetComponentsInChildren<MeshRenderer>())
				{
					mr.enabled = false;
				}
				// The handover happens only when particle systems exist, and AddMissingComponent
				// reuses an existing AutoDestroyParticle.
				if (allParticles.Length > 0)
				{
					var autoDestroyParticle = NGUITools.AddMissingComponent<AutoDestroyParticle>(gameObject);
					autoDestroyParticle.timeToDestroy = timeToDestroy;
					autoDestroyParticle.destroyAlsoInChilds = true;
				}
			}
			else
			{
				Destroy(gameObject, timeToDestroy);
			}
		}
	}
}
