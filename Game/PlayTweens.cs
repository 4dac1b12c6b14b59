using UnityEngine;

/// <summary>
/// Plays the NGUI tweeners under an object by group: each UITweener carries a tweenGroup id, and
/// these calls reach every tweener of that group on the object and its children, inactive ones too.
/// </summary>
public static class PlayTweens
{
	/// <summary>
	/// Group ids with a name, compared with UITweener.tweenGroup.
	/// </summary>
	public static class Group
	{
		public const int GachaBoxCreate = 30;
		public const int BuyGems = 31;
	}

	/// <summary>
	/// Where ResetTweens(GameObject, Mode) puts the tweeners: Forward at the end of their play,
	/// Reverse rewound to their start.
	/// </summary>
	public enum Mode
	{
		Forward,
		Reverse,
	}

	static UITweener[] Tweeners(GameObject go)
	{
		return go.GetComponentsInChildren<UITweener>(true);
	}

	/// <summary>
	/// Puts the group's tweeners back at their start and plays them forward.
	/// </summary>
	public static void ResetAndPlay(GameObject go, int group = 0)
	{
		foreach (UITweener tween in Tweeners(go))
		{
			if (tween.tweenGroup != group)
				continue;
			tween.ResetToBeginning();
			tween.PlayForward();
		}
	}

	/// <summary>
	/// Puts the group's tweeners back at their start and stops them.
	/// </summary>
	public static void ResetTweens(GameObject go, int group = 0)
	{
		foreach (UITweener tween in Tweeners(go))
		{
			if (tween.tweenGroup != group)
				continue;
			tween.ResetToBeginning();
			tween.enabled = false;
		}
	}

	/// <summary>
	/// Stops every tweener under the object, whatever its group, at its end (Forward) or at its
	/// start (Reverse).
	/// </summary>
	public static void ResetTweens(GameObject go, Mode mode)
	{
		foreach (UITweener tween in Tweeners(go))
		{
			tween.Sample(mode == Mode.Forward ? 1f : 0f, false);
			tween.enabled = false;
		}
	}

	/// <summary>
	/// Plays the group's tweeners forward from wherever they stand, without a reset.
	/// </summary>
	public static void Play(GameObject go, int group)
	{
		foreach (UITweener tween in Tweeners(go))
		{
			if (tween.tweenGroup == group)
				tween.PlayForward();
		}
	}

	/// <summary>
	/// Plays the group's tweeners from the values their targets have now: forward, the current
	/// value becomes the start; in reverse, it becomes the end to go back from.
	/// </summary>
	public static void PlayFromCurrentPosition(GameObject go, int group, bool forward)
	{
		foreach (UITweener tween in Tweeners(go))
		{
			if (tween.tweenGroup != group)
				continue;
			if (forward)
				tween.SetStartToCurrentValue();
			else
				tween.SetEndToCurrentValue();
			tween.Play(forward);
		}
	}

	/// <summary>
	/// Seconds until the group's last tweener ends: the largest delay + duration; 0 when the group
	/// has none.
	/// </summary>
	public static float getLongestDuration(GameObject go, int group = 0)
	{
		float longest = 0f;
		foreach (UITweener tween in Tweeners(go))
		{
			if (tween.tweenGroup == group)
				longest = Mathf.Max(longest, tween.delay + tween.duration);
		}
		return longest;
	}
}
