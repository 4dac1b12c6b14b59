/*
 * Base for drawer handles. When a drag ends and the subclass reports valid references, Release
 * snaps the drawer open or closed, and its result decides whether the onOpen or onClose delegates
 * run.
 */
using System;
using UnityEngine;
using InGame.Utils;

public abstract class DrawerKnob : MonoBehaviour 
{

	public enum Direction { Horizontal, Vertical }
	public Direction direction;

	protected abstract bool Valid{ get; }

	[Range(0f, 1f)]
	public float threshold = 0.5f;

	[HideInInspector] public System.Collections.Generic.List<EventDelegate> onOpen = new System.Collections.Generic.List<EventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<EventDelegate> onClose = new System.Collections.Generic.List<EventDelegate>();

	void OnDragEnd()
	{
		if(Valid)
			EventDelegate.Execute(Release() ? onOpen : onClose);
	}

	protected abstract bool Release();
}
