/*
 * Drifts the object in a random XY direction at a speed of magnitude plus up to magnitude_random,
 * easing from full speed to zero over duration seconds.
 */
using UnityEngine;
using static InGame.Utils.UnityUtils;

[ExecuteInEditMode]
public class RandomMove : MonoBehaviour 
{
	Vector3 vector;
	AnimationCurve curve;
	float time;

	public float duration;
	public float magnitude = 1;
	public float magnitude_random = 1;

	void Start()
	{
		curve = AnimationCurve.EaseInOut(0, 1, duration, 0);
		vector = new Vector3(Random.value - 0.5f, Random.value - 0.5f).normalized;
		vector *= magnitude + Random.value * magnitude_random;
	}

	void Update()
	{
		time += RealTime.deltaTime;
		transform.position += vector * curve.Evaluate(time) * RealTime.deltaTime;
	}
}
