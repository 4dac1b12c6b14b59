// Stand-in for UIRect and UIWidget (NGUI, Tasharen): a widget holds its colour, size, depth and anchor; it draws and lays out nothing.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }

	/// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
	public abstract Vector3[] worldCorners { get; }

	/// <summary>Whether any side is anchored to a target.</summary>
	public bool isAnchored
	{
		get { return leftAnchor.target || rightAnchor.target || topAnchor.target || bottomAnchor.target; }
	}

	/// <summary>Anchors the four sides to the target's sides, with the given pixel offsets.</summary>
	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.target = t; leftAnchor.relative = 0f; leftAnchor.absolute = left;
		rightAnchor.target = t; rightAnchor.relative = 1f; rightAnchor.absolute = right;
		bottomAnchor.target = t; bottomAnchor.relative = 0f; bottomAnchor.absolute = bottom;
		topAnchor.target = t; topAnchor.relative = 1f; topAnchor.absolute = top;
	}

	public void SetAnchor(Transform t) { SetAnchor(t != null ? t.gameObject : null, 0, 0, 0, 0); }

	public void SetAnchor(GameObject go) { SetAnchor(go, 0, 0, 0, 0); }
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int depth;
	public int width = 100;
	public int height = 100;

	/// <summary>Set when NGUI draws the widget: nothing is drawn here, so it stays null.</summary>
	public UIDrawCall drawCall;

	public override float alpha { get { return color.a; } set { color.a = value; } }

	public Vector2 localSize { get { return new Vector2(width, height); } }

	/// <summary>The panel the widget belongs to: the first one among its parents (itself included).</summary>
	public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

	/// <summary>The widget's rectangle (centred on its transform) in its own space.</summary>
	public Vector3[] localCorners
	{
		get
		{
			float hx = width * 0.5f;
			float hy = height * 0.5f;
			return new Vector3[] { new Vector3(-hx, -hy), new Vector3(-hx, hy), new Vector3(hx, hy), new Vector3(hx, -hy) };
		}
	}

	/// <summary>The widget's rectangle in its own space as bounds.</summary>
	public Bounds CalculateBounds()
	{
		return new Bounds(Vector3.zero, new Vector3(width, height, 0f));
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			for (int i = 0; i < 4; ++i) corners[i] = transform.TransformPoint(corners[i]);
			return corners;
		}
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	public virtual void MarkAsChanged() { }
}
