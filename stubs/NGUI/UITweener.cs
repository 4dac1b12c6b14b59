// Stand-in for UITweener (NGUI, Tasharen): the base of the tweens; nothing is animated over time: Play sets the end value at once and calls onFinished, an enabled tween (Begin, or on an instantiated prefab) does so in its first frame.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	/// <summary>Which group the tween belongs to; code plays the tweens of one group together.</summary>
	public int tweenGroup = 0;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private bool mForward = true;
	private float mFactor = 0f;

	/// <summary>Where the tween stands, 0 at `from`, 1 at `to`.</summary>
	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

	/// <summary>An enabled tween plays through in its first frame.</summary>
	void Update()
	{
		Finish();
	}

	/// <summary>Plays the tween forward (to `to`) or in reverse (back to `from`): it reaches that end at once.</summary>
	public void Play(bool forward)
	{
		mForward = forward;
		enabled = true;
		Finish();
	}

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	/// <summary>Back to where the last direction played starts: `from` after a forward play, `to` after a reverse one.</summary>
	public void ResetToBeginning()
	{
		Sample(mForward ? 0f : 1f, false);
	}

	/// <summary>Sets the value the tween has at that factor.</summary>
	public void Sample(float factor, bool isFinished)
	{
		mFactor = Mathf.Clamp01(factor);
		OnUpdate(mFactor, isFinished);
	}

	/// <summary>`from` becomes the value the target has now.</summary>
	public abstract void SetStartToCurrentValue();

	/// <summary>`to` becomes the value the target has now.</summary>
	public abstract void SetEndToCurrentValue();

	/// <summary>Applies the value of the factor to the target.</summary>
	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>Sets the end value of the direction; a tween played once then stops and calls onFinished, a looping one keeps running.</summary>
	private void Finish()
	{
		Sample(mForward ? 1f : 0f, true);
		if (style == Style.Once)
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	/// <summary>The tween of type T on the object (added when missing), enabled to play forward: it ends in its first frame, so callbacks added to onFinished now still run.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.style = Style.Once;
		comp.delay = 0f;
		comp.duration = duration;
		comp.mForward = true;
		comp.mFactor = 0f;
		comp.enabled = true;
		return comp;
	}
}
