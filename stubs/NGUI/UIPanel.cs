// Stand-in for UIPanel (NGUI, Tasharen): a panel holds its alpha, depth and clipping values; it draws nothing. Its corners and visibility come from the clip region.
using UnityEngine;

public class UIPanel : UIRect
{
	public enum RenderQueue
	{
		Automatic,
		StartAt,
		Explicit,
	}

	float mAlpha = 1f;
	int mDepth = 0;

	public RenderQueue renderQueue = RenderQueue.Automatic;
	public int startingRenderQueue = 3000;
	public int sortingOrder = 0;
	public bool widgetsAreStatic = false;

	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	public Texture2D clipTexture;
	/// <summary>The clip rectangle: x, y its centre, z, w its width and height.</summary>
	public Vector4 baseClipRegion = Vector4.zero;
	public Vector2 clipSoftness = new Vector2(4f, 4f);
	public Vector2 clipOffset = Vector2.zero;
	/// <summary>Whether constraining keeps content out of the soft clip border.</summary>
	public bool softBorderPadding = true;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public bool hasClipping { get { return clipping == UIDrawCall.Clipping.SoftClip || clipping == UIDrawCall.Clipping.TextureMask; } }

	/// <summary>The clip region moved by the clip offset; without clipping, the screen.</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (clipping == UIDrawCall.Clipping.None) return new Vector4(0f, 0f, Screen.width, Screen.height);
			return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w);
		}
	}

	/// <summary>The four corners of the final clip region in the panel's space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - cr.z * 0.5f;
			float y0 = cr.y - cr.w * 0.5f;
			float x1 = x0 + cr.z;
			float y1 = y0 + cr.w;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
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

	/// <summary>The offset that brings the rectangle (in the panel's space) inside the clip region; content larger than the region is aligned to its nearer side.</summary>
	public virtual Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		float offsetX = cr.z * 0.5f;
		float offsetY = cr.w * 0.5f;
		Vector2 minArea = new Vector2(cr.x - offsetX, cr.y - offsetY);
		Vector2 maxArea = new Vector2(cr.x + offsetX, cr.y + offsetY);
		return NGUIMath.ConstrainRect(min, max, minArea, maxArea);
	}

	/// <summary>
	/// Moves the target (at once, or by a SpringPosition) so that its widgets' bounds lie inside the clip
	/// region, widened by minOffset at its lower-left and maxOffset at its upper-right; true when it had to move.
	/// </summary>
	public bool ConstrainTargetToBounds(Transform target, bool immediate, Vector3 minOffset, Vector3 maxOffset)
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, target);
		Vector4 cr = finalClipRegion;
		Vector2 minArea = new Vector2(cr.x - cr.z * 0.5f + minOffset.x, cr.y - cr.w * 0.5f + minOffset.y);
		Vector2 maxArea = new Vector2(cr.x + cr.z * 0.5f + maxOffset.x, cr.y + cr.w * 0.5f + maxOffset.y);
		Vector3 offset = NGUIMath.ConstrainRect(b.min, b.max, minArea, maxArea);
		if (offset.sqrMagnitude > 0f)
		{
			if (immediate)
			{
				target.localPosition += offset;
				SpringPosition sp = target.GetComponent<SpringPosition>();
				if (sp != null) sp.enabled = false;
			}
			else
			{
				SpringPosition sp = SpringPosition.Begin(target.gameObject, target.localPosition + offset, 13f);
				sp.ignoreTimeScale = true;
				sp.worldSpace = false;
			}
			return true;
		}
		return false;
	}

	public bool ConstrainTargetToBounds(Transform target, bool immediate) { return ConstrainTargetToBounds(target, immediate, Vector3.zero, Vector3.zero); }

	/// <summary>Whether the world-space rectangle spanned by the points overlaps the clip region (always, without clipping).</summary>
	public bool IsVisible(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
	{
		if (!hasClipping) return true;
		Vector3[] pts = { transform.InverseTransformPoint(a), transform.InverseTransformPoint(b), transform.InverseTransformPoint(c), transform.InverseTransformPoint(d) };
		float minX = Mathf.Min(Mathf.Min(pts[0].x, pts[1].x), Mathf.Min(pts[2].x, pts[3].x));
		float maxX = Mathf.Max(Mathf.Max(pts[0].x, pts[1].x), Mathf.Max(pts[2].x, pts[3].x));
		float minY = Mathf.Min(Mathf.Min(pts[0].y, pts[1].y), Mathf.Min(pts[2].y, pts[3].y));
		float maxY = Mathf.Max(Mathf.Max(pts[0].y, pts[1].y), Mathf.Max(pts[2].y, pts[3].y));
		Vector3[] clip = localCorners;
		return maxX >= clip[0].x && minX <= clip[2].x && maxY >= clip[0].y && minY <= clip[2].y;
	}

	public bool IsVisible(Vector3 worldPos) { return IsVisible(worldPos, worldPos, worldPos, worldPos); }

	/// <summary>Whether the widget (centred on its transform) is inside the clip region of this panel.</summary>
	public bool IsVisible(UIWidget w)
	{
		if (w == null || !w.enabled || !w.gameObject.activeInHierarchy) return false;
		if (!hasClipping) return true;
		Transform t = w.transform;
		float hx = w.width * 0.5f;
		float hy = w.height * 0.5f;
		return IsVisible(t.TransformPoint(-hx, -hy, 0f), t.TransformPoint(-hx, hy, 0f), t.TransformPoint(hx, hy, 0f), t.TransformPoint(hx, -hy, 0f));
	}
}
