using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace InGame.Utils
{
	/// <summary>
	/// Helpers over the engine's types: vectors with one coordinate replaced, component-wise
	/// division, and paths of objects inside a hierarchy ("child/grandchild"), as skins store them.
	/// </summary>
	public static class UnityUtils
	{
		public static Vector3 WithX(this Vector3 v, float x)
		{
			return new Vector3(x, v.y, v.z);
		}

		public static Vector3 WithY(this Vector3 v, float y)
		{
			return new Vector3(v.x, y, v.z);
		}

		public static Vector3 WithZ(this Vector3 v, float z)
		{
			return new Vector3(v.x, v.y, z);
		}

		/// <summary>
		/// Component-wise a / b: (4, 6, 8) / (2, 3, 4) gives (2, 2, 2).
		/// </summary>
		public static Vector3 Divide(this Vector3 a, Vector3 b)
		{
			return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
		}

		public static T AddAndReturn<T>(this List<T> list, T item)
		{
			list.Add(item);
			return item;
		}

		/// <summary>
		/// The names from root down to target joined by '/', root's own name first only with
		/// includeRoot; null when target is not under root. Root itself gives "" (or its name).
		/// </summary>
		public static string GetRelativePath(this Transform root, Transform target, bool includeRoot)
		{
			var names = new List<string>();
			for (Transform t = target; t != null; t = t.parent) {
				if (t == root) {
					if (includeRoot)
						names.Add(root.name);
					names.Reverse();
					return string.Join("/", names.ToArray());
				}
				names.Add(t.name);
			}
			return null;
		}

		/// <summary>
		/// The path of the component's object, followed by ":" and the component's type name when
		/// includeType.
		/// </summary>
		public static string GetRelativePathToComponent(this Transform root, Component component, bool includeRoot, bool includeType)
		{
			string path = root.GetRelativePath(component.transform, includeRoot);
			if (path == null)
				return null;
			return includeType ? path + ":" + component.GetType().Name : path;
		}

		/// <summary>
		/// The object at a path made by GetRelativePath, or null.
		/// </summary>
		public static Transform GetChildFromPath(this Transform root, string path, bool includeRoot)
		{
			var names = path.Length == 0 ? new string[0] : path.Split('/');
			if (includeRoot) {
				if (names.Length == 0 || names[0] != root.name)
					return null;
				names = names.Skip(1).ToArray();
			}
			Transform t = root;
			foreach (var name in names) {
				t = t.Cast<Transform>().FirstOrDefault(child => child.name == name);
				if (t == null)
					return null;
			}
			return t;
		}

		/// <summary>
		/// The component of the given type on the object at a path made by
		/// GetRelativePathToComponent, or null.
		/// </summary>
		public static Component GetChildComponentFromPath(this Transform root, string path, Type type, bool includeRoot, bool includeType)
		{
			if (includeType) {
				int colon = path.LastIndexOf(':');
				if (colon >= 0)
					path = path.Substring(0, colon);
			}
			Transform t = root.GetChildFromPath(path, includeRoot);
			return t == null ? null : t.GetComponent(type);
		}

		/// <summary>
		/// Reads "x, y, z", with or without the parentheses Vector3.ToString writes; a coordinate that
		/// is missing or not a number keeps its value from original.
		/// </summary>
		public static Vector3 ParseVector3(this string value, Vector3 original)
		{
			var parts = value.Trim().TrimStart('(').TrimEnd(')').Split(',');
			var result = original;
			for (int i = 0; i < 3 && i < parts.Length; ++i) {
				float f;
				if (float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
					result[i] = f;
			}
			return result;
		}
	

		public static Vector2 WithX(this Vector2 v, float x)
		{
			return new Vector2(x, v.y);
		}

		public static Vector2 WithY(this Vector2 v, float y)
		{
			return new Vector2(v.x, y);
		}

		/// <summary>
		/// The direct children, in order.
		/// </summary>
		public static IEnumerable<Transform> Children(this Transform parent)
		{
			for (int i = 0; i < parent.childCount; ++i)
				yield return parent.GetChild(i);
		}

		/// <summary>
		/// Puts the object and everything under it on the layer.
		/// </summary>
		public static void SetLayerRecursively(this GameObject go, int layer)
		{
			go.layer = layer;
			foreach (Transform child in go.transform)
				child.gameObject.SetLayerRecursively(layer);
		}

		/// <summary>
		/// A new empty object of that name under parent, at the parent's origin and on its layer.
		/// </summary>
		public static GameObject CreateEmptyChild(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.layer = parent.layer;
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			return go;
		}

		/// <summary>
		/// A normally distributed value around mean with this standard deviation, from the engine's
		/// random generator (Box-Muller).
		/// </summary>
		public static float RandomNormal(float stdDev, float mean = 0f)
		{
			float u1 = 1f - UnityEngine.Random.value;
			float u2 = UnityEngine.Random.value;
			return mean + stdDev * Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Sin(2f * Mathf.PI * u2);
		}

		/// <summary>
		/// Puts a component of the same type, with the same public field values, on target and
		/// destroys the original.
		/// </summary>
		public static T MoveComponent<T>(this T component, GameObject target) where T : Component
		{
			var moved = (T)target.AddComponent(component.GetType());
			foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				field.SetValue(moved, field.GetValue(component));
			UnityEngine.Object.Destroy(component);
			return moved;
		}

		/// <summary>
		/// Component-wise product.
		/// </summary>
		public static Vector3 Multiply(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		/// <summary>
		/// Mathf.Approximately on both coordinates.
		/// </summary>
		public static bool Approximately(Vector2 a, Vector2 b)
		{
			return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y);
		}

		/// <summary>
		/// The names from the scene root down to t, joined by separator ("Root/Panel/Button"), for
		/// log messages.
		/// </summary>
		public static string GameObjectPath(Transform t, string separator = "/")
		{
			var names = new List<string>();
			for (; t != null; t = t.parent)
				names.Add(t.name);
			names.Reverse();
			return string.Join(separator, names.ToArray());
		}

		/// <summary>
		/// Component-wise product: (2, 3) times (4, 5) gives (8, 15).
		/// </summary>
		public static Vector2 Multiply(this Vector2 a, Vector2 b)
		{
			return new Vector2(a.x * b.x, a.y * b.y);
		}

		/// <summary>
		/// Component-wise square root: (4, 9, 16) gives (2, 3, 4).
		/// </summary>
		public static Vector3 Sqrt(this Vector3 v)
		{
			return new Vector3(Mathf.Sqrt(v.x), Mathf.Sqrt(v.y), Mathf.Sqrt(v.z));
		}

		/// <summary>
		/// Adds to destination a component of the original's type with the same values in the fields
		/// the engine saves (public ones and [SerializeField] ones), and returns it as T (null when it
		/// is not a T).
		/// </summary>
		public static T CopyComponent<T>(this Component original, GameObject destination) where T : Component
		{
			var copy = destination.AddComponent(original.GetType());
			for (var type = original.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType) {
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
						field.SetValue(copy, field.GetValue(original));
				}
			}
			return copy as T;
		}

		/// <summary>
		/// Moves an existing object under parent, reset to the parent's origin and on its layer (as
		/// NGUITools.AddChild places a new instance), and returns it. Pooled objects are handed
		/// from container to container this way.
		/// </summary>
		public static GameObject AddChild(this GameObject parent, GameObject child)
		{
			Transform t = child.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			child.layer = parent.layer;
			return child;
		}

		/// <summary>
		/// Where the view is scrolled, as UIScrollView.SetDragAmount takes it: x from the left, y from
		/// the top, 0..1 across the room the content leaves the clip region. 0 on an axis with no room.
		/// </summary>
		public static void GetDragAmount(this UIScrollView scroll, out float x, out float y)
		{
			x = 0f;
			y = 0f;
			UIPanel panel = scroll.panel;
			if (panel == null)
				return;

			Bounds b = scroll.bounds;
			Vector4 clip = panel.finalClipRegion;
			float hx = clip.z * 0.5f;
			float hy = clip.w * 0.5f;
			float left = b.min.x + hx;
			float right = b.max.x - hx;
			float bottom = b.min.y + hy;
			float top = b.max.y - hy;

			if (panel.clipping == UIDrawCall.Clipping.SoftClip) {
				left -= panel.clipSoftness.x;
				right += panel.clipSoftness.x;
				bottom -= panel.clipSoftness.y;
				top += panel.clipSoftness.y;
			}

			if (right != left)
				x = (clip.x - left) / (right - left);
			if (bottom != top)
				y = (clip.y - top) / (bottom - top);
		}

		/// <summary>
		/// UIScrollView.SetDragAmount; with spring the view glides there (SpringPanel) instead of
		/// jumping.
		/// </summary>
		public static void SetDragAmount(this UIScrollView scroll, float x, float y, bool updateScrollbars = false, bool spring = false)
		{
			if (!spring) {
				scroll.SetDragAmount(x, y, updateScrollbars);
				return;
			}

			// Finds the position the amount gives, puts the view back and springs it there.
			Transform t = scroll.transform;
			UIPanel panel = scroll.panel;
			Vector3 from = t.localPosition;
			Vector2 offset = panel != null ? panel.clipOffset : Vector2.zero;
			scroll.SetDragAmount(x, y, updateScrollbars);
			Vector3 to = t.localPosition;
			t.localPosition = from;
			if (panel != null)
				panel.clipOffset = offset;
			SpringPanel.Begin(scroll.gameObject, to, 8f);
		}

		/// <summary>
		/// The grid's children in their order under it; the inactive ones only with includeInactive
		/// (UIGrid.GetChildList leaves out what the grid hides).
		/// </summary>
		public static List<Transform> GetChildList(UIGrid grid, bool includeInactive)
		{
			return grid.transform.Children().Where(t => includeInactive || t.gameObject.activeSelf).ToList();
		}

		/// <summary>
		/// The camera that draws the layer (the first enabled one whose culling mask holds it), or
		/// null.
		/// </summary>
		public static Camera FindCameraInLayer(int layer)
		{
			int layerMask = 1 << layer;
			return Camera.allCameras.FirstOrDefault(cam => (cam.cullingMask & layerMask) != 0);
		}

		/// <summary>
		/// Waits a time of the real clock, whatever Time.timeScale is (a paused game still waits it).
		/// </summary>
		public class WaitForRealSeconds : CustomYieldInstruction
		{
			private readonly float until;

			public WaitForRealSeconds(float seconds)
			{
				until = Time.realtimeSinceStartup + seconds;
			}

			public override bool keepWaiting
			{
				get { return Time.realtimeSinceStartup < until; }
			}
		}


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
