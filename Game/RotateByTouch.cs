/*
 * Spins the object passed to Init while the primary mouse button is dragged, and keeps it spinning
 * after release. Each rotation uses the inverse of the current rotation times a world axis as its
 * local axis, so horizontal drags turn about world up and vertical drags about world left. Nothing
 * happens until Init is called, and OnDisable clears the target, so re-enabling needs another
 * Init.
 */
using UnityEngine;

public class RotateByTouch : MonoBehaviour 
{
	private GameObject go;
	private float f_lastX;
	private float f_lastY;
	private bool rotation_x;
	private bool rotation_y;
	/// <summary>
	/// These start at 0.5 with direction 1, so a freshly initialised object idles at 0.5 degrees
	/// per frame before any drag.
	/// </summary>
	private float f_difX = 0.5f;
	private int i_directionX = 1;
	private float f_difY = 0.5f;
	private int i_directionY = 1;

	void OnDisable()
	{
		rotation_x = false;
		rotation_y = false;
		go = null;
	}

	public void Init (GameObject go, bool rotation_x = true, bool rotation_y = true) 
	{
		this.go = go;
		this.rotation_x = rotation_x;
		this.rotation_y = rotation_y;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (go) 
		{
			if (Input.GetMouseButtonDown (0)) 
			{
				f_difX = 0;
				f_difY = 0;
			} 
			else if (Input.GetMouseButton (0)) 
			{
				if (rotation_x) 
				{
					// f_lastX holds the previous axis value negated. A steady drag of 2 gives |-2
					// - 2| = 4, and since -2 < 2 the object turns -4 degrees that frame; equal
					// values turn nothing.
					f_difX = Mathf.Abs (f_lastX - Input.GetAxis ("Mouse X"));

					if (f_lastX < Input.GetAxis ("Mouse X")) 
					{
						i_directionX = -1;
						go.transform.Rotate (Quaternion.Inverse(go.transform.rotation) * Vector3.up, -f_difX);
					}
					
					if (f_lastX > Input.GetAxis ("Mouse X")) 
					{
						i_directionX = 1;
						go.transform.Rotate (Quaternion.Inverse(go.transform.rotation) * Vector3.up, f_difX);
					}
					
					f_lastX = -Input.GetAxis ("Mouse X");
				}

				if (rotation_y) 
				{
					f_difY = Mathf.Abs (f_lastY - Input.GetAxis ("Mouse Y"));
					
					if (f_lastY < Input.GetAxis ("Mouse Y")) 
					{
						i_directionY = -1;
						go.transform.Rotate (Quaternion.Inverse(go.transform.rotation) * Vector3.left, -f_difY);
					}
					
					if (f_lastY > Input.GetAxis ("Mouse Y")) 
					{
						i_directionY = 1;
						go.transform.Rotate (Quaternion.Inverse(go.transform.rotation) * Vector3.left, f_difY);
					}
					
					f_lastY = -Input.GetAxis ("Mouse Y");
				}
			}
			else 
			{
				if (rotation_x) 
				{
					// After release the speed moves toward 0.5 in steps of 0.05 per frame. From 4
					// this takes about 70 frames, after which the object keeps turning at about
					// 0.5 degrees per frame in the last drag direction.
					if (f_difX > 0.5f) {
						f_difX -= 0.05f;
					}
					
					if (f_difX < 0.5f) {
						f_difX += 0.05f;
					}
					
					go.transform.Rotate(Quaternion.Inverse(go.transform.rotation) *  Vector3.up, f_difX * i_directionX);
				}

				if (rotation_y) 
				{
					if (f_difY > 0.5f)
					{
						f_difY -= 0.05f;
					}
					
					if (f_difY < 0.5f) 
					{
						f_difY += 0.05f;
					}
					
					go.transform.Rotate (Quaternion.Inverse(go.transform.rotation) * Vector3.left, f_difY * i_directionY);
				}
			}
		}
	}
}
