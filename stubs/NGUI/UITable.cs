// Stand-in for UITable (NGUI, Tasharen): Reposition orders the children (by name, position or a custom comparison when sorting asks, else sibling order; inactive ones skipped with hideInactive) and places them in columns, each cell as large as its widget plus padding.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public delegate void OnReposition();

	public enum Direction
	{
		Down,
		Up,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public bool keepWithinPanel = false;
	public Vector2 padding = Vector2.zero;
	public OnReposition onReposition;
	public Comparison<Transform> onCustomSort;

	protected bool mReposition = false;

	/// <summary>Asks for a Reposition on the next Update.</summary>
	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

	/// <summary>The children in layout order.</summary>
	public List<Transform> GetChildList()
	{
		List<Transform> list = UIGrid.Children(transform, hideInactive);

		if (sorting != Sorting.None)
		{
			if (sorting == Sorting.Alphabetic) UIGrid.SortStable(list, UIGrid.SortByName);
			else if (sorting == Sorting.Horizontal) UIGrid.SortStable(list, UIGrid.SortHorizontal);
			else if (sorting == Sorting.Vertical) UIGrid.SortStable(list, UIGrid.SortVertical);
			else if (onCustomSort != null) UIGrid.SortStable(list, onCustomSort);
			else Sort(list);
		}
		return list;
	}

	/// <summary>Sorting.Custom without onCustomSort: a subclass may order the list here.</summary>
	protected virtual void Sort(List<Transform> list) { }

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void LateUpdate()
	{
		if (mReposition) Reposition();
		enabled = false;
	}

	public virtual void Reposition()
	{
		mReposition = false;
		RepositionVariableSize(GetChildList());
		if (onReposition != null) onReposition();
	}

	/// <summary>Each column as wide as its widest widget and each row as tall as its tallest, plus padding on both sides.</summary>
	protected void RepositionVariableSize(List<Transform> children)
	{
		int cols = columns > 0 ? columns : Math.Max(children.Count, 1);
		int rows = (children.Count + cols - 1) / cols;
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[Math.Max(rows, 1)];

		for (int i = 0; i < children.Count; ++i)
		{
			Vector2 size = SizeOf(children[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], size.y);
		}

		for (int i = 0; i < children.Count; ++i)
		{
			int col = i % cols;
			int row = i / cols;
			float x = padding.x;
			for (int c = 0; c < col; ++c) x += colWidth[c] + padding.x * 2f;
			float y = padding.y;
			for (int r = 0; r < row; ++r) y += rowHeight[r] + padding.y * 2f;

			Transform t = children[i];
			Vector3 pos = t.localPosition;
			pos.x = x;
			pos.y = direction == Direction.Down ? -y : y;
			t.localPosition = pos;
		}
	}

	static Vector2 SizeOf(Transform t)
	{
		UIWidget w = t.GetComponent<UIWidget>();
		return w != null ? new Vector2(w.width, w.height) : Vector2.zero;
	}
}
