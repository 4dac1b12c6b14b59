// Stand-in for UICamera (NGUI, Tasharen): the UI event statics the game reads; there is no input, so a host or test sends a UI event with Notify (a click: UICamera.Notify(go, "OnClick", null)).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	/// <summary>One finger or the mouse: where it is and what it pressed.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public Camera pressedCam;
		public GameObject last;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float pressTime = 0f;
		public float clickTime = 0f;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool touchBegan = true;
		public bool pressStarted = false;
		public bool dragStarted = false;
		public int ignoreDelta = 0;
	}

	public delegate void VoidDelegate(GameObject go);

	public static Camera currentCamera = null;
	public static MouseOrTouch currentTouch = null;
	public static int currentTouchID = -100;
	public static Vector2 lastEventPosition = Vector2.zero;
	public static List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();
	public static GameObject fallThrough;
	public static GameObject genericEventHandler;
	public static VoidDelegate onClick;

	static GameObject mHover;
	static GameObject mSelected;

	/// <summary>The number of touches that are dragging.</summary>
	public static int dragCount
	{
		get
		{
			int count = 0;
			foreach (MouseOrTouch t in activeTouches)
				if (t.dragStarted && t.dragged != null) ++count;
			return count;
		}
	}

	public static GameObject hoveredObject
	{
		get { return mHover; }
		set
		{
			if (mHover == value) return;
			if (mHover != null) Notify(mHover, "OnHover", false);
			mHover = value;
			if (mHover != null) Notify(mHover, "OnHover", true);
		}
	}

	/// <summary>The selected object: the old one is sent OnSelect(false), the new one OnSelect(true).</summary>
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			if (mSelected != null) Notify(mSelected, "OnSelect", false);
			mSelected = value;
			if (mSelected != null) Notify(mSelected, "OnSelect", true);
		}
	}

	/// <summary>
	/// Sends the UI event to the object's components (and the generic handler). An "OnClick" also raises
	/// UICamera.onClick first, as a click does. With no touch in progress, one on the object stands in for it.
	/// </summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		MouseOrTouch previous = currentTouch;
		if (currentTouch == null) currentTouch = new MouseOrTouch { current = go, pressed = go, pos = lastEventPosition };
		try
		{
			if (funcName == "OnClick" && onClick != null) onClick(go);
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
			if (genericEventHandler != null && genericEventHandler != go)
				genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
		finally
		{
			currentTouch = previous;
		}
	}

	void Awake()
	{
		if (currentCamera == null) currentCamera = GetComponent<Camera>();
	}
}
