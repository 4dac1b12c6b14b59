// Stand-in for UIWidgetContainer, UIButtonColor and UIButton (NGUI, Tasharen): a button holds its state and colours and calls its onClick list when clicked (an OnClick message); nothing is tweened or drawn.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	protected Color mDefaultColor;
	protected bool mInitDone = false;
	protected State mState = State.Normal;

	/// <summary>The colour of the normal state: the target widget's colour until set.</summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			if (mState == State.Normal) ApplyColor(value);
		}
	}

	public State state { get { return mState; } set { SetState(value, false); } }

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget widget = tweenTarget.GetComponent<UIWidget>();
		mDefaultColor = widget != null ? widget.color : Color.white;
	}

	protected virtual void Awake()
	{
		if (!mInitDone) OnInit();
	}

	/// <summary>Sets the state and gives the target widget that state's colour at once (no tween here).</summary>
	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		switch (state)
		{
			case State.Hover: ApplyColor(hover); break;
			case State.Pressed: ApplyColor(pressed); break;
			case State.Disabled: ApplyColor(disabledColor); break;
			default: ApplyColor(mDefaultColor); break;
		}
	}

	void ApplyColor(Color c)
	{
		if (tweenTarget == null) return;
		UIWidget widget = tweenTarget.GetComponent<UIWidget>();
		if (widget != null) widget.color = c;
	}
}

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick list is being called.</summary>
	public static UIButton current;

	public bool dragHighlight = false;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>Enabled with its collider (when it has one); setting it turns the collider and the state.</summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null)
			{
				col.enabled = value;
				SetState(value ? State.Normal : State.Disabled, false);
			}
			else enabled = value;
		}
	}

	public string normalSprite
	{
		get
		{
			UISprite sprite = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>();
			return sprite != null ? sprite.spriteName : null;
		}
		set
		{
			UISprite sprite = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>();
			if (sprite != null && mState == State.Normal) sprite.spriteName = value;
		}
	}

	/// <summary>The click: calls the onClick list, with UIButton.current set to this button.</summary>
	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
}
