// Stand-in for NGUIMath (NGUI, Tasharen): the math helpers the game calls, with NGUI's results.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>
	/// The fraction a spring of this strength covers in deltaTime (capped at 1 s): NGUI steps
	/// Lerp(x, 1, strength / 1000) once per millisecond, which is 1 - (1 - strength / 1000)^ms.
	/// </summary>
	public static float SpringLerp(float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float step = Mathf.Clamp01(0.001f * strength);
		return 1f - Mathf.Pow(1f - step, ms);
	}

	public static float SpringLerp(float from, float to, float strength, float deltaTime)
	{
		return Mathf.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	public static Vector2 SpringLerp(Vector2 from, Vector2 to, float strength, float deltaTime)
	{
		return Vector2.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	/// <summary>
	/// 0xRRGGBBAA to a colour, each byte over 255.
	/// </summary>
	public static Color HexToColor(uint val)
	{
		const float inv = 1f / 255f;
		return new Color(((val >> 24) & 0xFF) * inv, ((val >> 16) & 0xFF) * inv, ((val >> 8) & 0xFF) * inv, (val & 0xFF) * inv);
	}

	public static Quaternion SpringLerp(Quaternion from, Quaternion to, float strength, float deltaTime)
	{
		return Quaternion.Slerp(from, to, SpringLerp(strength, deltaTime));
	}

	/// <summary>
	/// Slows the velocity as a spring of this strength does over deltaTime (capped at 1 s), one
	/// millisecond step at a time; returns the distance covered meanwhile.
	/// </summary>
	public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		float dampeningFactor = 1f - strength * 0.001f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float totalDampening = Mathf.Pow(dampeningFactor, ms);
		Vector3 vTotal = velocity * ((totalDampening - 1f) / Mathf.Log(dampeningFactor));
		velocity = velocity * totalDampening;
		return vTotal * 0.06f;
	}

	/// <summary>The offset that moves the rectangle inside the area; a rectangle larger than the area is kept over it.</summary>
	public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;
		float contentX = maxRect.x - minRect.x;
		float contentY = maxRect.y - minRect.y;
		float areaX = maxArea.x - minArea.x;
		float areaY = maxArea.y - minArea.y;

		if (contentX > areaX)
		{
			float diff = contentX - areaX;
			minArea.x -= diff;
			maxArea.x += diff;
		}
		if (contentY > areaY)
		{
			float diff = contentY - areaY;
			minArea.y -= diff;
			maxArea.y += diff;
		}

		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}

	/// <summary>The bounds, in relativeTo's space, of the active widgets under content (its own included).</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool found = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			foreach (Vector3 corner in w.worldCorners)
			{
				Vector3 v = relativeTo.InverseTransformPoint(corner);
				if (!found)
				{
					min = max = v;
					found = true;
				}
				else
				{
					min = Vector3.Min(min, v);
					max = Vector3.Max(max, v);
				}
			}
		}
		if (!found) return new Bounds(relativeTo.InverseTransformPoint(content.position), Vector3.zero);
		Bounds b = new Bounds(min, Vector3.zero);
		b.Encapsulate(max);
		return b;
	}
	/// <summary>Damps the velocity over deltaTime and returns the distance it covers meanwhile.</summary>
	public static Vector2 SpringDampen(ref Vector2 velocity, float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		float dampeningFactor = 1f - strength * 0.001f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float totalDampening = Mathf.Pow(dampeningFactor, ms);
		Vector2 vTotal = velocity * ((totalDampening - 1f) / Mathf.Log(dampeningFactor));
		velocity = velocity * totalDampening;
		return vTotal * 0.06f;
	}

	/// <summary>Moves the rect by whole pixels, and its anchors with it.</summary>
	public static void MoveRect(UIRect rect, float x, float y)
	{
		int ix = Mathf.FloorToInt(x + 0.5f);
		int iy = Mathf.FloorToInt(y + 0.5f);
		rect.transform.localPosition += new Vector3(ix, iy);
		if (rect.leftAnchor.target) rect.leftAnchor.absolute += ix;
		if (rect.rightAnchor.target) rect.rightAnchor.absolute += ix;
		if (rect.bottomAnchor.target) rect.bottomAnchor.absolute += iy;
		if (rect.topAnchor.target) rect.topAnchor.absolute += iy;
	}
}
