using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LookAtTransform : MonoBehaviour
{
	public Transform tracked;

	/// <summary>
	/// Gets or sets the transform we are supposed to be looking at. Setting the transform stops the timeout (<see cref="ClearTrackedAfter"/>)
	/// </summary>
	/// <value>The tracked.</value>
	public Transform Tracked
	{
		get {
			return tracked;
		}
		set {
			// Cancels a pending timed clear so an older timer can't drop the newly assigned
			// target.
			if(clearTrackedAfterCO != null)
			{
				StopCoroutine(clearTrackedAfterCO);
				clearTrackedAfterCO = null;
			}
			tracked = value;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// when we change the target of the projectile...
		if(tracked)
		{
			//... self orient towards the new target
			transform.LookAt(tracked);
		}
	}

	Coroutine clearTrackedAfterCO;

	IEnumerator ClearTrackedAfterImpl(float t)
	{
		yield return new WaitForSeconds(t);
		// Writes the field rather than Tracked, because the setter would try to stop this
		// coroutine while it finishes.
		clearTrackedAfterCO = null;
		tracked = null;
	}

	/// <summary>
	/// Stops tracking target after a number of seconds
	/// </summary>
	/// <param name="t">The timeout, in seconds</param>
	public void ClearTrackedAfter(float t)
	{
		// Inactive objects can't start coroutines, so that case and a non-positive timeout clear
		// at once.
		if(t > 0 && gameObject.activeInHierarchy)
		{
			if(clearTrackedAfterCO != null)
			{
				StopCoroutine(clearTrackedAfterCO);
			}
			clearTrackedAfterCO = StartCoroutine(ClearTrackedAfterImpl(t));
		}
		else
		{
			Tracked = null;
		}
	}
}
