/*
 * Moves this object from where from stood at Start to the current position of to, eased over
 * duration seconds of RealTime. It then calls callback, notifies any ParticleReceiver on the
 * target, and destroys itself three seconds later.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class MoveFromTo : MonoBehaviour 
{
	public GameObject from;
	public GameObject to;
	public float duration;

	AnimationCurve curve;
	float time;
	Vector3 fromCopy;

	public Action callback;

	// Use this for initialization
	void Start () 
	{
		fromCopy = from.transform.position;
		curve = AnimationCurve.EaseInOut(0, 0f, duration, 1f);
	}
	
	// Update is called once per frame
	void Update () 
	{
		time += RealTime.deltaTime;
		transform.position = Vector3.Lerp( fromCopy, to.transform.position, curve.Evaluate(time) );

		if(time > duration){
			if(callback != null)
				callback();

			ParticleReceiver pr = to.GetComponent<ParticleReceiver>();
			if(pr != null)
				pr.OnParticleReceived();

			enabled = false;
			Destroy(gameObject, 3);
		}
	}
}
