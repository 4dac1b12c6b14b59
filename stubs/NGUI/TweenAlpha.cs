// Stand-in for TweenAlpha (NGUI, Tasharen): tweens the alpha of the widget or panel on its object (or the first one under it); sets its end value at once.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private UIRect mRect;

	private UIRect cachedRect
	{
		get
		{
			if (mRect == null)
			{
				mRect = GetComponent<UIRect>();
				if (mRect == null) mRect = GetComponentInChildren<UIRect>();
			}
			return mRect;
		}
	}

	/// <summary>The alpha of the widget; 1 when there is none.</summary>
	public float value
	{
		get { return cachedRect != null ? cachedRect.alpha : 1f; }
		set { if (cachedRect != null) cachedRect.alpha = value; }
	}

	public override void SetStartToCurrentValue() { from = value; }

	public override void SetEndToCurrentValue() { to = value; }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	/// <summary>Fades the object's widget from its current alpha to alpha: it has that alpha after the tween's first frame, or at once when duration is 0.</summary>
	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
