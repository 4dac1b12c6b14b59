// Stand-in for UIPlayTween (NGUI, Tasharen): plays the tweens of its tween group on the target (and its children with includeChildren), forward or back; a click plays them when its trigger is OnClick.
using System.Collections.Generic;
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}

	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>The player whose onFinished list is being called.</summary>
	public static UIPlayTween current;

	public GameObject tweenTarget;
	public int tweenGroup = 0;
	public Trigger trigger = Trigger.OnClick;
	public Direction playDirection = Direction.Forward;
	public bool resetOnPlay = false;
	public bool includeChildren = false;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick) Play(true);
	}

	int mActive = 0;

	/// <summary>Plays the group's tweens; forward when forward agrees with playDirection. onFinished is called once they all have finished.</summary>
	public void Play(bool forward)
	{
		GameObject go = tweenTarget == null ? gameObject : tweenTarget;
		if (!NGUITools.GetActive(go)) return;

		if (playDirection == Direction.Reverse) forward = !forward;
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>();
		List<UITweener> group = new List<UITweener>();
		foreach (UITweener tw in tweens)
			if (tw.tweenGroup == tweenGroup) group.Add(tw);

		mActive = group.Count;
		foreach (UITweener tw in group) EventDelegate.Add(tw.onFinished, OnFinished, true);
		foreach (UITweener tw in group)
		{
			if (resetOnPlay) tw.ResetToBeginning();
			tw.Play(forward);
		}
	}

	void OnFinished()
	{
		if (--mActive == 0 && current == null)
		{
			current = this;
			EventDelegate.Execute(onFinished);
			current = null;
		}
	}
}
