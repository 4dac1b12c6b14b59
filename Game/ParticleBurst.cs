/*
 * Emits prefab particles at a fixed rate for duration seconds; each drifts randomly, pauses, then
 * flies to target while fading out. Each arrival invokes callback, and callbackEnd fires once
 * arrivals catch up with the planned emission count. The counters reset whenever the component is
 * enabled.
 */
using UnityEngine;
using System.Collections;
using static InGame.Utils.UnityUtils;
using System;

public class ParticleBurst : MonoBehaviour 
{
	[Tooltip("Prefab that will be instantiated")]
	public GameObject prefab;
	[Tooltip("Emission per second")]
	public float emission;
	[Tooltip("Duration of the burst")]
	public float duration;
	[Tooltip("The object where the prefab must go")]
	public GameObject target;

	public bool destroyOnFinished = false;

	float time = 0;
	int emitted = 0;

	public Action callback;
	public Action callbackEnd;
	int calledBack = 0;

	public float moveDuration = 1;
	public float moveMagnitude = 1;
	public float moveMagRandom = 1;
	public float movePause = 1;
	public float fromToDuration = 1;
	public float alphaFadeoutTime = 0.25f;

	void CallBack()
	{
		calledBack++;
		// Fires only once the planned count has been emitted and every particle emitted so far has
		// arrived. For example, emission 4 and duration 1 need 4 emissions and 4 arrivals.
		if(emitted >= (int)(emission * duration) && calledBack >= emitted)
		{
			if(callbackEnd != null)
				callbackEnd();

			// If at the end of the process, we need to destroy this gameobject, then delay it 
			// with the delay equal to the delay on splatter alpha fadeouttime 
			// to allow splatter del to animate (so particle disappears in splatter)
			if(destroyOnFinished)
				Destroy(gameObject, alphaFadeoutTime);
		}
	}

	void Update () 
	{
		time += RealTime.deltaTime;

		if(time > duration)
			this.enabled = false;

		// Emits enough to catch up with elapsed time, so a long frame can emit several at once; at
		// 4 per second, a time of 0.8 means 3 emitted.
		int shouldEmit = (int)(emission * time);
		while(shouldEmit > emitted)
		{
			EmitParticle();
			emitted++;
		}
	}

	void EmitParticle()
	{
		GameObject part = NGUITools.AddChild(gameObject, prefab);

		RandomMove rm = part.AddComponent<RandomMove>();
		rm.duration = moveDuration;
		rm.magnitude = moveMagnitude;
		rm.magnitude_random = moveMagRandom;

		StartCoroutine(AddMoveTo(part));
	}

	IEnumerator AddMoveTo(GameObject particle)
	{
		yield return new WaitForRealSeconds(moveDuration + movePause);

		MoveFromTo f = particle.AddComponent<MoveFromTo>();

		f.from = particle;
		f.to = target;
		f.duration = fromToDuration;

		f.callback = ()=>{
			if(callback != null)
				callback();
			CallBack();
		};

		var alpha = particle.AddComponent<TweenAlpha>();
		alpha.from = 1;
		alpha.to = 0;
		// The fade starts 0.25 s before the move to the target ends.
		alpha.delay = fromToDuration - 0.25f;
		alpha.duration = alphaFadeoutTime;
	}

	void OnEnable()
	{
		Reset();
	}

	void Reset()
	{
		time = 0;
		emitted = 0;
		calledBack = 0;
	}
}
