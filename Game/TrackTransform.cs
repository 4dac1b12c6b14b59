/*
 * Each frame copies chosen parts of a tracked transform onto this object: position and scale per
 * axis through the Coord bit masks, and rotation whole. Setting Tracked cancels any timeout
 * started by ClearTrackedAfter; writing the public tracked field does not.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Lanes;
using InGame.Utils;

public class TrackTransform : MonoBehaviour
{
	[Flags]
	public enum Coord
	{
		X = 1 << 0,
		Y = 1 << 1,
		Z = 1 << 2
	}
	public Transform tracked;
	public bool position = true;
	[BitMask]
	public Coord posFilter = Coord.X | Coord.Y | Coord.Z;
	public bool rotation = false;
	public bool scale = false;
	[BitMask]
	public Coord scaFilter = Coord.X | Coord.Y | Coord.Z;
	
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
			// Otherwise a pending timeout would clear the newly assigned target later.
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
			if(position)
			{
				// Masking keeps only the three axis bits, so the cases cover every non-empty
				// combination; with no bits set nothing matches and position is left alone. For
				// example, X | Z copies x and z and keeps this object's own y.
				switch(posFilter & (Coord.X | Coord.Y | Coord.Z))
				{
				case Coord.X | Coord.Y | Coord.Z:
					transform.position = tracked.position;
					break;
				case Coord.X:
					transform.position = transform.position.WithX(tracked.position.x);
					break;
				case Coord.Y:
					transform.position = transform.position.WithY(tracked.position.y);
					break;
				case Coord.Z:
					transform.position = transform.position.WithZ(tracked.position.z);
					break;
				case Coord.X | Coord.Z:
					transform.position = new Vector3(tracked.position.x, transform.position.y, tracked.position.z);
					break;
				case Coord.X | Coord.Y:
					transform.position = new Vector3(tracked.position.x, tracked.position.y, transform.position.z);
					break;
				case Coord.Y | Coord.Z:
					transform.position = new Vector3(transform.position.x, tracked.position.y, tracked.position.z);
					break;
				}
			}

			if(rotation)
			{
				transform.rotation = tracked.rotation;
			}

			if(scale)
			{
				// Dividing the tracked world scale by the parent's world scale gives the local
				// scale that reproduces it. For example, tracked (2, 4, 1) under a parent of (2,
				// 2, 1) gives (1, 2, 1). Without a parent the world scale is used as is.
				Vector3 sc = UnityUtils.Divide(tracked.lossyScale, transform.parent == null ? Vector3.one : (transform.parent.lossyScale));

				switch(scaFilter & (Coord.X | Coord.Y | Coord.Z))
				{
				case Coord.X | Coord.Y | Coord.Z:
					transform.localScale = sc;
					break;
				case Coord.X:
					transform.localScale = transform.localScale.WithX(sc.x);
					break;
				case Coord.Y:
					transform.localScale = transform.localScale.WithY(sc.y);
					break;
				case Coord.Z:
					transform.localScale = transform.localScale.WithZ(sc.z);
					break;
				case Coord.X | Coord.Z:
					transform.localScale = new Vector3(sc.x, transform.localScale.y, sc.z);
					break;
				case Coord.X | Coord.Y:
					transform.localScale = new Vector3(sc.x, sc.y, transform.localScale.z);
					break;
				case Coord.Y | Coord.Z:
					transform.localScale = new Vector3(transform.localScale.x, sc.y, sc.z);
					break;
				}
			}
		}
	}

	Coroutine clearTrackedAfterCO;

	IEnumerator ClearTrackedAfterImpl(float t)
	{
		yield return new WaitForSeconds(t);
		clearTrackedAfterCO = null;
		tracked = null;
	}

	/// <summary>
	/// Stops tracking target after a number of seconds
	/// </summary>
	/// <param name="t">The timeout, in seconds</param>
	public void ClearTrackedAfter(float t)
	{
		// Coroutines cannot start on an inactive object, so that case, like a zero or negative
		// timeout, clears the target at once; going through Tracked also stops any earlier pending
		// timeout.
		if(t > 0 && gameObject.activeInHierarchy)
		{
			if(clearTrackedAfterCO != null)
			{
				// A new call restarts the countdown instead of running two timeouts.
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
