/*
 * Each frame, copies the follow transform's position, not rotation.
 */
using UnityEngine;

public class Follow : MonoBehaviour {

	public Transform follow;

	public void Update ()
	{
		transform.position = follow.position;
	}

}
