// Stand-in for UIScrollView and UIDragScrollView (NGUI, Tasharen): a scroll view moves its transform and its panel's clip offset together over the bounds of its child widgets; there is no input, so Press/Drag/OnPan move it when called, and onStoppedMoving is raised once a drag and its spring are over.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public bool disableDragIfFits = false;
	public float scrollWheelFactor = 0.25f;
	public float momentumAmount = 35f;
	public Vector2 customMovement = new Vector2(1f, 0f);

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onMomentumMove;
	public OnDragNotification onStoppedMoving;

	/// <summary>Set by the UICenterOnChild under this view.</summary>
	[HideInInspector]
	public UICenterOnChild centerOnChild = null;

	protected UIPanel mPanel;
	protected bool mPressed = false;
	protected bool mShouldMove = false;
	protected bool mDragStarted = false;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool isDragging { get { return mPressed && mDragStarted; } }

	/// <summary>The bounds of the child widgets in this view's space.</summary>
	public virtual Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
	}

	void Awake()
	{
		mPanel = GetComponent<UIPanel>();
	}

	/// <summary>Moves the view by the offset: the transform by it, the clip offset against it.</summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel != null)
		{
			Vector2 co = mPanel.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			mPanel.clipOffset = co;
		}
	}

	/// <summary>Moves the view by a world-space offset.</summary>
	public void MoveAbsolute(Vector3 absolute)
	{
		Vector3 a = transform.InverseTransformPoint(absolute);
		Vector3 b = transform.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	/// <summary>
	/// Scrolls so that the clip region sits at the fraction (x from the left, y from the top) of the
	/// room the content leaves it. The transform moves with the clip offset, so the content stays put on screen.
	/// </summary>
	public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (panel == null) return;
		DisableSpring();

		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;

		Vector4 clip = mPanel.finalClipRegion;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float left = b.min.x + hx;
		float right = b.max.x - hx;
		float bottom = b.min.y + hy;
		float top = b.max.y - hy;

		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= mPanel.clipSoftness.x;
			right += mPanel.clipSoftness.x;
			bottom -= mPanel.clipSoftness.y;
			top += mPanel.clipSoftness.y;
		}

		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);

		Vector3 pos = transform.localPosition;
		if (canMoveHorizontally) pos.x += clip.x - ox;
		if (canMoveVertically) pos.y += clip.y - oy;
		transform.localPosition = pos;

		if (canMoveHorizontally) clip.x = ox;
		if (canMoveVertically) clip.y = oy;

		Vector4 cr = mPanel.baseClipRegion;
		mPanel.clipOffset = new Vector2(clip.x - cr.x, clip.y - cr.y);
	}

	/// <summary>Back to the top-left of the content.</summary>
	public void ResetPosition()
	{
		if (NGUITools.GetActive(this)) SetDragAmount(0f, 0f, false);
	}

	public void ResetPosition(bool updateScrollbars)
	{
		if (NGUITools.GetActive(this)) SetDragAmount(0f, 0f, updateScrollbars);
	}

	public bool RestrictWithinBounds(bool instant) { return RestrictWithinBounds(instant, true, true); }

	/// <summary>Brings the content back inside the clip region: at once, or by a SpringPanel when the drag effect springs.</summary>
	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
	{
		if (panel == null) return false;
		Bounds b = bounds;
		Vector3 constraint = mPanel.CalculateConstrainOffset(b.min, b.max);

		if (!horizontal) constraint.x = 0f;
		if (!vertical) constraint.y = 0f;
		if (!canMoveHorizontally) constraint.x = 0f;
		if (!canMoveVertically) constraint.y = 0f;

		if (constraint.sqrMagnitude > 0.1f)
		{
			if (!instant && dragEffect == DragEffect.MomentumAndSpring)
			{
				Vector3 pos = transform.localPosition + constraint;
				pos.x = Mathf.Round(pos.x);
				pos.y = Mathf.Round(pos.y);
				SpringPanel.Begin(gameObject, pos, 8f);
			}
			else
			{
				MoveRelative(constraint);
			}
			return true;
		}
		return false;
	}

	/// <summary>A touch went down (true) or up (false) on the view.</summary>
	public void Press(bool pressed)
	{
		if (!enabled || !NGUITools.GetActive(gameObject)) return;
		if (pressed)
		{
			mPressed = true;
			mDragStarted = false;
			mShouldMove = true;
			DisableSpring();
		}
		else if (mPressed)
		{
			mPressed = false;
			if (restrictWithinPanel && mPanel != null && mPanel.clipping != UIDrawCall.Clipping.None)
				RestrictWithinBounds(dragEffect == DragEffect.None, canMoveHorizontally, canMoveVertically);
			if (mDragStarted && onDragFinished != null) onDragFinished();
			mDragStarted = false;
		}
	}

	/// <summary>The pressed touch moved: the view follows the current touch's delta on its axes.</summary>
	public void Drag()
	{
		if (!enabled || !mPressed || !NGUITools.GetActive(gameObject)) return;
		Vector2 delta = UICamera.currentTouch != null ? UICamera.currentTouch.delta : Vector2.zero;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null) onDragStarted();
		}
		Move(delta);
	}

	/// <summary>A pan (gamepad or touchpad): the view moves by the delta on its axes.</summary>
	public void OnPan(Vector2 delta)
	{
		if (!enabled || !NGUITools.GetActive(gameObject)) return;
		mShouldMove = true;
		Move(delta);
	}

	public void Scroll(float delta)
	{
		if (!enabled || !NGUITools.GetActive(gameObject) || delta == 0f) return;
		mShouldMove = true;
		Move(canMoveHorizontally && !canMoveVertically ? new Vector2(delta, 0f) : new Vector2(0f, delta));
	}

	void Move(Vector2 delta)
	{
		Vector3 offset = Vector3.zero;
		if (canMoveHorizontally) offset.x = movement == Movement.Custom ? delta.x * customMovement.x : delta.x;
		if (canMoveVertically) offset.y = movement == Movement.Custom ? delta.y * customMovement.y : delta.y;
		if (offset != Vector3.zero) MoveRelative(offset);
	}

	void LateUpdate()
	{
		if (!mShouldMove || mPressed) return;
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null && sp.enabled) return;
		mShouldMove = false;
		if (onStoppedMoving != null) onStoppedMoving();
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void Start()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	void OnPress(bool pressed)
	{
		if (scrollView != null && enabled && NGUITools.GetActive(gameObject)) scrollView.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (scrollView != null && NGUITools.GetActive(this)) scrollView.Drag();
	}

	void OnScroll(float delta)
	{
		if (scrollView != null && NGUITools.GetActive(this)) scrollView.Scroll(delta);
	}

	public void OnPan(Vector2 delta)
	{
		if (scrollView != null && NGUITools.GetActive(this)) scrollView.OnPan(delta);
	}
}
