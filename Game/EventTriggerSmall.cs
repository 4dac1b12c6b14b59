using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Script that does the same thing as UIEventTrigger, except allows multiple Event Listeners.
/// </summary>

public class EventTriggerSmall : MonoBehaviour
{
	/// <summary>
	/// The click currently running its handlers; null while none is running.
	/// </summary>
	static public EventTriggerSmall current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	
	public bool isColliderEnabled
	{
		get 
		{ 
			Collider c = GetComponent<Collider>();
			if (c != null) return c.enabled;
			Collider2D c2 = GetComponent<Collider2D>();
			return c2 != null && c2.enabled;
		}
	}
	
	void OnClick ()
	{
		// Ignores a click that arrives while handlers are still running, and any click while no
		// collider is enabled.
		if (current != null || !isColliderEnabled) return;
			
		current = this;
		EventDelegate.Execute(onClick);
		current = null;
	}
}
