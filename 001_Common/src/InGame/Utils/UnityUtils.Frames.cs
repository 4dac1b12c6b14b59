using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

namespace InGame.Utils
{
	public static partial class UnityUtils
	{
		/// <summary>
		/// Runs loopContent over the items of enumerator, spread over frames: after onStart, the items
		/// go one by one until a frame has spent elapsedThreshold, then breakContext gets the count
		/// done so far and the rest waits for the next frame. onFinish gets the count at the end.
		/// </summary>
		public static IEnumerator CreateOverManyFrames<T>(Action onStart, Func<IEnumerable<T>> enumerator, Action<T> loopContent,
			Action<int> breakContext, Action<int> onFinish, TimeSpan elapsedThreshold)
		{
			if (onStart != null) onStart();

			int n = 0;
			Stopwatch frame = Stopwatch.StartNew();
			// The items are taken at once, so what loopContent changes does not change the walk.
			foreach (T item in enumerator().ToList())
			{
				loopContent(item);
				n++;
				if (frame.Elapsed > elapsedThreshold)
				{
					if (breakContext != null) breakContext(n);
					yield return null;
					frame = Stopwatch.StartNew();
				}
			}

			if (onFinish != null) onFinish(n);
		}

		/// <summary>
		/// The components whose object is active in the scene.
		/// </summary>
		public static IEnumerable<T> WhereActive<T>(this IEnumerable<T> components) where T : Component
		{
			return components.Where(c => c != null && c.gameObject.activeInHierarchy);
		}

		/// <summary>
		/// True when the rectangle of the four corners inner (bottom-left, top-left, top-right,
		/// bottom-right, as NGUI gives them) lies within the one of outer, in x and y.
		/// </summary>
		public static bool CornersContained(this Vector3[] outer, Vector3[] inner)
		{
			float minX = Mathf.Min(outer[0].x, outer[2].x), maxX = Mathf.Max(outer[0].x, outer[2].x);
			float minY = Mathf.Min(outer[0].y, outer[2].y), maxY = Mathf.Max(outer[0].y, outer[2].y);
			return inner.All(c => c.x >= minX && c.x <= maxX && c.y >= minY && c.y <= maxY);
		}
	}
}
