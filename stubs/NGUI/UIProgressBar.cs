// Stand-in for UIProgressBar and UISlider (NGUI, Tasharen): a bar holding its value (0..1, in steps when numberOfSteps > 1); a change calls onChange and sets a filled foreground sprite's fillAmount.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	/// <summary>The bar whose onChange list is being called.</summary>
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public Transform thumb;
	public FillDirection fillDirection = FillDirection.LeftToRight;
	public int numberOfSteps = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	protected float mValue = 1f;

	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float before = this.value;
			mValue = Mathf.Clamp01(value);
			float after = this.value;
			if (before == after) return;
			ForceUpdate();
			if (current == null)
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}

	public float alpha
	{
		get
		{
			if (foregroundWidget != null) return foregroundWidget.alpha;
			if (backgroundWidget != null) return backgroundWidget.alpha;
			return 1f;
		}
		set
		{
			if (foregroundWidget != null) foregroundWidget.alpha = value;
			if (backgroundWidget != null) backgroundWidget.alpha = value;
		}
	}

	public virtual void ForceUpdate()
	{
		UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
		if (sprite != null && sprite.type == UIBasicSprite.Type.Filled) sprite.fillAmount = value;
	}
}

public class UISlider : UIProgressBar
{
}
