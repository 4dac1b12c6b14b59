/*
 * Restarts every assigned tween from its beginning each time a particle arrives.
 */
using UnityEngine;

public class ParticleReceiver : MonoBehaviour {

    public UITweener[] tweens;

	public void OnParticleReceived()
	{
        foreach (var t in tweens)
        {
            t.enabled = true;
            t.ResetToBeginning();
            t.PlayForward();
        }
	}

}
