/*
 * Watches the player invoker's health in FixedUpdate, and each drop starts a blood overlay. The
 * overlay's alpha follows curve over elapsed time, scaled by fallOffWithHealth of the missing
 * health fraction, and the overlay is hidden when delta reaches curve.length.
 */
using UnityEngine;
using Common;
using GameObject = UnityEngine.GameObject;

public class BloodInHud : MonoBehaviour
{
	float lastInvokerHealth;
	public GameObject blood;
	public AnimationCurve curve;
	float delta;
	bool doingBloodEffect;
	public AnimationCurve fallOffWithHealth = AnimationCurve.EaseInOut(0, 0, 1, 1);
	public float noRetrigger = 0.4f;
	
	
	void FixedUpdate()
	{
		var simulation = GameManager.Instance.GetSimulation();
		if (simulation == null)
		{
			return;
		}
		var invoker = GameManager.Instance.GetPlayerInvoker();
		if (invoker!=null && lastInvokerHealth != invoker.health) {
			if(lastInvokerHealth > invoker.health)
			{
				DoBloodEffect();
			}
			lastInvokerHealth = invoker.health;
			
		}

		if (doingBloodEffect)
		{
			delta += Time.deltaTime;
			
			// Example: health 25 of hp 100 gives 1 - 0.25 = 0.75, so the curve value is multiplied
			// by fallOffWithHealth(0.75).
			blood.GetComponent<UIWidget>().alpha = curve.Evaluate(delta) * fallOffWithHealth.Evaluate(1f - invoker.health / invoker.Stats.hp);
			if (delta >= curve.length) {
				blood.SetActive(false);
				doingBloodEffect = false;
			}
		}

	}
	
	void DoBloodEffect()
	{
		// A new hit within noRetrigger seconds of the running effect's start is ignored, and a
		// noRetrigger of zero or less disables the effect.
		if ((doingBloodEffect && delta < noRetrigger) || noRetrigger <= 0f) {
			return;
		}

		delta = 0;
		blood.SetActive(true);
		blood.GetComponent<UIWidget>().alpha = 0;
		doingBloodEffect = true;
	}
}
