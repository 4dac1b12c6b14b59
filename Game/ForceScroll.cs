/*
 * Sets a scroll view's drag amount to a fixed edge, corner or centre, or back to the amount it had
 * in Awake. The when mask picks which of Awake, OnEnable and Start trigger a scroll, and Scroll
 * can also be called directly.
 */
using UnityEngine;
using System;
using InGame.Utils;
using Lanes;

public class ForceScroll : MonoBehaviour
{
	[Flags]
	public enum Position
	{
		Center = 0,
		Left = 1 << 0, Right = 1 << 1,
		Top = 1 << 2, Bottom = 1 << 3,
		TopLeft = Top | Left,
		TopRight = Top | Right,
		BottomLeft = Bottom | Left,
		BottomRight = Bottom | Right,
		InitPosition = 1 << 4
	}

	public UIScrollView scroll;
	[BitMask]
	public UnityEnableEvent when = UnityEnableEvent.Awake | UnityEnableEvent.OnEnable;
	public Position position = Position.Bottom;
	public bool spring = true;
	public bool noSpringOnAwake = true;
	
	[ReadOnly]
	Vector2 initDragAmount = Vector2.zero;
	public Vector2 InitDragAmount { get { return initDragAmount; } set { initDragAmount = value; } }

	void Reset()
	{
		if(!scroll)
		{
			scroll = GetComponent<UIScrollView>() ?? GetComponentInChildren<UIScrollView>();
		}
	}

	void OnEnable() 
	{
		if((when & UnityEnableEvent.OnEnable) != 0) Scroll();
	}
	
	void Awake()
	{
		if(scroll)
		{
			// Recorded before any scroll happens, so that InitPosition can restore it.
			scroll.GetDragAmount(out initDragAmount.x, out initDragAmount.y);
		}

		// Awake springs only if spring is on and noSpringOnAwake is off.
		if((when & UnityEnableEvent.Awake) != 0) Scroll(spring && !noSpringOnAwake);
	}
	
	void Start()
	{
		if((when & UnityEnableEvent.Start) != 0) Scroll();
	}
	
	public void Scroll(bool? spring = null, bool updateScrollBars = false)
	{
		if(scroll)
		{
			// Left wins over Right and Top wins over Bottom. The winning flag gives 0, the other
			// gives 1, and neither gives 0.5. For example, BottomRight gives (1, 1) and Top gives
			// (0.5, 0).
			scroll.SetDragAmount(position == Position.InitPosition ? initDragAmount.x : ((position & Position.Left) == 0 ? 
			                                                  ((position & Position.Right) == 0 ? 0.5f : 1f) : 0f),
			                     position == Position.InitPosition ? initDragAmount.y : ((position & Position.Top) == 0 ? 
			                                                  ((position & Position.Bottom) == 0 ? 0.5f : 1f) : 0f), updateScrollBars, !spring.HasValue ? this.spring : spring.Value);
		}
	}

	[ContextMenu("Execute")]
	public void RunScroll()
	{
		Scroll();
	}
}
