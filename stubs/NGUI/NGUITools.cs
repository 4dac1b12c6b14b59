// Stand-in for NGUITools (NGUI, Tasharen): the helper functions the game calls, over the Unity stand-in; sounds are not played.
using UnityEngine;

public static class NGUITools
{
	public static float soundVolume = 1f;

	/// <summary>The component of type T on the object, added first when missing.</summary>
	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	/// <summary>A new empty child object, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		var go = new GameObject("GameObject");
		if (parent != null)
		{
			go.transform.SetParent(parent.transform, false);
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>An instance of the prefab as a child of parent, reset to the parent's origin and on its layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>The first component of type T on the object or one of its parents.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		return trans == null ? null : FindInParents<T>(trans.gameObject);
	}

	/// <summary>The camera that draws the layer: the first enabled one whose culling mask holds it.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int layerMask = 1 << layer;
		foreach (Camera cam in Camera.allCameras)
			if ((cam.cullingMask & layerMask) != 0) return cam;
		return null;
	}

	/// <summary>No sound is played; there is no listener to give a source.</summary>
	public static AudioSource PlaySound(AudioClip clip) { return null; }
	public static AudioSource PlaySound(AudioClip clip, float volume) { return null; }
	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch) { return null; }

	/// <summary>True when the object is active in the hierarchy.</summary>
	public static bool GetActive(GameObject go)
	{
		return go && go.activeInHierarchy;
	}

	/// <summary>A box collider on the object, sized to its widget (added when missing).</summary>
	public static void AddWidgetCollider(GameObject go)
	{
		if (go == null) return;
		BoxCollider box = go.AddMissingComponent<BoxCollider>();
		UIWidget widget = go.GetComponent<UIWidget>();
		if (widget != null) box.size = new Vector3(widget.width, widget.height, 0f);
	}

	/// <summary>Whether the behaviour is enabled on an active object.</summary>
	public static bool GetActive(Behaviour mb) { return mb && mb.enabled && mb.gameObject.activeInHierarchy; }

	public static void SetActive(GameObject go, bool state) { SetActive(go, state, true); }

	public static void SetActive(GameObject go, bool state, bool compatibilityMode)
	{
		if (go) go.SetActive(state);
	}

	/// <summary>The topmost object of the hierarchy the object is in.</summary>
	public static GameObject GetRoot(GameObject go)
	{
		Transform t = go.transform;
		while (t.parent != null) t = t.parent;
		return t.gameObject;
	}

	/// <summary>Destroys the object; a game object leaves its parent at once.</summary>
	public static void Destroy(Object obj)
	{
		if (obj)
		{
			if (obj is Transform) obj = ((Transform)obj).gameObject;
			if (obj is GameObject) ((GameObject)obj).transform.parent = null;
			Object.Destroy(obj);
		}
	}

	/// <summary>Destroys every child; they leave the parent at once, so a grid no longer counts them.</summary>
	public static void DestroyChildren(this Transform t)
	{
		while (t.childCount != 0)
		{
			Transform child = t.GetChild(0);
			child.parent = null;
			Object.Destroy(child.gameObject);
		}
	}

	/// <summary>Widgets find their panel again when their parent changes: nothing is cached here.</summary>
	public static void MarkParentAsChanged(GameObject go) { }

	/// <summary>Adds to the depth of the panels under the object (1) or, without a panel on it, of its widgets (2); 0 when none.</summary>
	public static int AdjustDepth(GameObject go, int adjustment)
	{
		if (go == null) return 0;
		if (go.GetComponent<UIPanel>() != null)
		{
			foreach (UIPanel p in go.GetComponentsInChildren<UIPanel>(true)) p.depth = p.depth + adjustment;
			return 1;
		}
		if (FindInParents<UIPanel>(go) == null) return 0;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) w.depth = w.depth + adjustment;
		return 2;
	}
}
