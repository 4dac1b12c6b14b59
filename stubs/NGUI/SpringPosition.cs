// Stand-in for SpringPosition (NGUI, Tasharen): springs its object's (local or world) position towards target each frame and calls onFinished on arrival.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public delegate void OnFinished();

	/// <summary>The spring whose onFinished is being called.</summary>
	public static SpringPosition current;

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace = false;
	public bool ignoreTimeScale = false;
	public OnFinished onFinished;

	float mThreshold = 0f;

	void Update()
	{
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		Transform t = transform;

		if (worldSpace)
		{
			if (mThreshold == 0f) mThreshold = (target - t.position).sqrMagnitude * 0.001f;
			t.position = NGUIMath.SpringLerp(t.position, target, strength, delta);
			if (mThreshold >= (target - t.position).sqrMagnitude)
			{
				t.position = target;
				NotifyListeners();
				enabled = false;
			}
		}
		else
		{
			if (mThreshold == 0f) mThreshold = (target - t.localPosition).sqrMagnitude * 0.00001f;
			t.localPosition = NGUIMath.SpringLerp(t.localPosition, target, strength, delta);
			if (mThreshold >= (target - t.localPosition).sqrMagnitude)
			{
				t.localPosition = target;
				NotifyListeners();
				enabled = false;
			}
		}
	}

	void NotifyListeners()
	{
		current = this;
		if (onFinished != null) onFinished();
		current = null;
	}

	/// <summary>Starts (or retargets) the object's spring.</summary>
	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		if (!sp.enabled)
		{
			sp.mThreshold = 0f;
			sp.enabled = true;
		}
		return sp;
	}
}
