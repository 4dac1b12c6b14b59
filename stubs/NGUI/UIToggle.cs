// Stand-in for UIToggle (NGUI, Tasharen): a checkbox/radio button holding its value; turning one of a group on turns the others of the group off, and a change calls onChange. A click (OnClick) toggles it.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	/// <summary>The enabled toggles.</summary>
	public static BetterList<UIToggle> list = new BetterList<UIToggle>();

	/// <summary>The toggle whose onChange list is being called.</summary>
	public static UIToggle current;

	public int group = 0;
	public UIWidget activeSprite;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone || !mIsActive) Set(value);
		}
	}

	public bool isColliderEnabled
	{
		get
		{
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
	}

	/// <summary>The group's toggle that is on, or null.</summary>
	public static UIToggle GetActiveToggle(int group)
	{
		for (int i = 0; i < list.size; ++i)
		{
			UIToggle toggle = list[i];
			if (toggle != null && toggle.group == group && toggle.mIsActive) return toggle;
		}
		return null;
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void Start()
	{
		if (!mStarted)
		{
			mIsActive = !startsActive;
			mStarted = true;
			Set(startsActive, false);
		}
	}

	void OnClick()
	{
		if (enabled && isColliderEnabled && UICamera.currentTouchID != -2) value = !value;
	}

	public void Set(bool state) { Set(state, true); }

	/// <summary>Sets the state; turning on switches the rest of the group off. onChange is called when the state changes and notify is set.</summary>
	public void Set(bool state, bool notify)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mIsActive == state) return;

		if (group != 0 && state)
		{
			for (int i = 0, imax = list.size; i < imax; )
			{
				UIToggle cb = list[i];
				if (cb != this && cb.group == group) cb.Set(false);
				if (list.size != imax)
				{
					imax = list.size;
					i = 0;
				}
				else ++i;
			}
		}

		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;

		if (notify && current == null)
		{
			UIToggle tog = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = tog;
		}
	}
}
