// Stand-in for UIDragDropItem, UIDragDropRoot and UIDragObject (NGUI, Tasharen): a drag-and-drop item follows the UI events sent to it (OnPress, OnDragStart, OnDrag, OnDragEnd): it lifts itself to the drag root, moves by the drag deltas and is dropped on the hovered object, back under its parent.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction
	{
		None,
		Horizontal,
		Vertical,
		PressAndHold,
	}

	/// <summary>The items being dragged.</summary>
	public static List<UIDragDropItem> draggedItems = new List<UIDragDropItem>();

	public Restriction restriction = Restriction.None;
	public bool cloneOnClick = false;
	public float pressAndHoldDelay = 1f;
	public bool interactable = true;

	protected Transform mTrans;
	protected Transform mParent;
	protected Collider mCollider;
	protected Collider2D mCollider2D;
	protected UIButton mButton;
	protected UIRoot mRoot;
	protected UIGrid mGrid;
	protected UITable mTable;
	protected float mDragStartTime = 0f;
	protected UIDragScrollView mDragScrollView = null;
	protected bool mPressed = false;
	protected bool mDragging = false;
	protected UICamera.MouseOrTouch mTouch;

	protected virtual void Awake()
	{
		mTrans = transform;
		mCollider = GetComponent<Collider>();
		mCollider2D = GetComponent<Collider2D>();
	}

	protected virtual void OnEnable() { }

	protected virtual void OnDisable()
	{
		if (mDragging) StopDragging(UICamera.hoveredObject);
	}

	protected virtual void Start()
	{
		mButton = GetComponent<UIButton>();
		mDragScrollView = GetComponent<UIDragScrollView>();
	}

	/// <summary>A touch went down or up on the item; the touch is kept to follow its drag.</summary>
	protected virtual void OnPress(bool isPressed)
	{
		if (!interactable) return;
		if (isPressed)
		{
			mTouch = UICamera.currentTouch;
			mDragStartTime = RealTime.time + pressAndHoldDelay;
			mPressed = true;
		}
		else
		{
			mPressed = false;
			mTouch = null;
		}
	}

	/// <summary>Starts the drag once a press-and-hold restriction has waited its delay.</summary>
	public virtual void Update()
	{
		if (restriction == Restriction.PressAndHold && mPressed && !mDragging && mDragStartTime < RealTime.time)
			StartDragging();
	}

	protected virtual void OnDragStart()
	{
		if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;

		if (restriction != Restriction.None && mTouch != null)
		{
			if (restriction == Restriction.Horizontal)
			{
				Vector2 delta = mTouch.totalDelta;
				if (Mathf.Abs(delta.x) < Mathf.Abs(delta.y)) return;
			}
			else if (restriction == Restriction.Vertical)
			{
				Vector2 delta = mTouch.totalDelta;
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) return;
			}
			else if (restriction == Restriction.PressAndHold)
			{
				return;
			}
		}
		StartDragging();
	}

	/// <summary>Lifts the item into the drag (a copy of it, with cloneOnClick).</summary>
	public virtual void StartDragging()
	{
		if (!interactable || mDragging) return;

		if (cloneOnClick)
		{
			mPressed = false;
			GameObject clone = Object.Instantiate(gameObject);
			clone.transform.SetParent(transform.parent, false);
			clone.transform.localPosition = transform.localPosition;
			clone.transform.localRotation = transform.localRotation;
			clone.transform.localScale = transform.localScale;

			UIButtonColor bc = clone.GetComponent<UIButtonColor>();
			if (bc != null) bc.defaultColor = GetComponent<UIButtonColor>().defaultColor;

			UIDragDropItem item = clone.GetComponent<UIDragDropItem>();
			item.mTouch = mTouch;
			item.mPressed = true;
			item.mDragging = true;
			item.Start();
			item.OnDragDropStart();
		}
		else
		{
			mDragging = true;
			OnDragDropStart();
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (!interactable || !mDragging || !enabled || mTouch != UICamera.currentTouch) return;
		OnDragDropMove(delta);
	}

	protected virtual void OnDragEnd()
	{
		if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
		StopDragging(UICamera.hoveredObject);
	}

	public void StopDragging(GameObject go)
	{
		if (mDragging)
		{
			mDragging = false;
			OnDragDropRelease(go);
		}
	}

	/// <summary>The drag begins: the item stops taking clicks and moves under the drag root, out of its grid or table.</summary>
	protected virtual void OnDragDropStart()
	{
		if (!draggedItems.Contains(this)) draggedItems.Add(this);

		if (mDragScrollView != null) mDragScrollView.enabled = false;

		if (mButton != null) mButton.isEnabled = false;
		else if (mCollider != null) mCollider.enabled = false;
		else if (mCollider2D != null) mCollider2D.enabled = false;

		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);

		if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;

		Vector3 pos = mTrans.localPosition;
		pos.z = 0f;
		mTrans.localPosition = pos;

		UITweener tp = GetComponent("TweenPosition") as UITweener;
		if (tp != null) tp.enabled = false;

		SpringPosition sp = GetComponent<SpringPosition>();
		if (sp != null) sp.enabled = false;

		NGUITools.MarkParentAsChanged(gameObject);

		if (mTable != null) mTable.repositionNow = true;
		if (mGrid != null) mGrid.repositionNow = true;
	}

	/// <summary>The item follows the drag.</summary>
	protected virtual void OnDragDropMove(Vector2 delta)
	{
		mTrans.localPosition += (Vector3)delta;
	}

	/// <summary>The drop: the item takes clicks again and goes back under its parent, whose grid or table lays it out again.</summary>
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		if (mButton != null) mButton.isEnabled = true;
		else if (mCollider != null) mCollider.enabled = true;
		else if (mCollider2D != null) mCollider2D.enabled = true;

		mTrans.parent = mParent;
		NGUITools.MarkParentAsChanged(gameObject);

		if (mTable != null) mTable.repositionNow = true;
		if (mGrid != null) mGrid.repositionNow = true;

		if (mDragScrollView != null) StartCoroutine(EnableDragScrollView());

		OnDragDropEnd();
	}

	protected virtual void OnDragDropEnd()
	{
		draggedItems.Remove(this);
	}

	/// <summary>Turns the drag-scroll view back on at the end of the frame, so the drop does not scroll.</summary>
	protected IEnumerator EnableDragScrollView()
	{
		yield return new WaitForEndOfFrame();
		if (mDragScrollView != null) mDragScrollView.enabled = true;
	}

	/// <summary>Whether the object is being dragged.</summary>
	public static bool IsDragged(GameObject go)
	{
		foreach (UIDragDropItem drag in draggedItems)
			if (drag.gameObject == go) return true;
		return false;
	}
}

/// <summary>Stand-in for UIDragDropRoot (NGUI): the object dragged items move under while dragged.</summary>
public class UIDragDropRoot : MonoBehaviour
{
	public static Transform root;

	void OnEnable() { root = transform; }

	void OnDisable()
	{
		if (root == transform) root = null;
	}
}

/// <summary>Stand-in for UIDragObject (NGUI): names the dragged target, the content rectangle and the panel region it is kept in; it moves nothing here.</summary>
public class UIDragObject : MonoBehaviour
{
	public Transform target;
	public UIPanel panelRegion;
	public UIRect contentRect = null;
	public Vector3 scrollMomentum = Vector3.zero;
	public bool restrictWithinPanel = false;
	public Vector3 dragMovement = Vector3.one;
}
