using System;
using UnityEngine;
using InGame.Utils;

[ExecuteInEditMode]
public class StretchBetweenTransforms : MonoBehaviour
{
	//Cable physical structure
	public GameObject cable = null;
	public Transform extremeA = null;
	public Transform extremeB = null;
	[Lanes.Comment("If non-null, place these on the extremes")]
	public Transform tipA = null;
	public Transform tipB = null;

	//Material - Optional
	[Header("MaterialSetup")]
	public MeshRenderer mesh;
	public string[] materialTexture = new []{ "_MainTex" };
	public Axis2D materialStretchAxis = Axis2D.Y;
	public Vector2 materialOriginalStretch = Vector2.one;
	public float materialStretchFactor = 1;

	//Math
	[Header("Setup")]
	public Vector3 pivot = new Vector3(0.5f, 0.5f, 0.5f);
	public Vector3 originalScale = Vector3.one;
	public float scaleFactor = 0.5f;
	public Axis3D axis = Axis3D.Y; // default to Y since that's the standard axis for cables and beams
	public UnityUpdateEvent when = UnityUpdateEvent.Update;
	[Lanes.Comment("Execute in edit mode (Needs both extremes set)")]
	public bool executeInEditMode = true;

	/// <summary>
	/// Clone the material in case we modify it
	/// </summary>
	void Awake(){
		if(mesh)
		{
			// Each instance gets its own copy, since Stretch rewrites texture scale on every call
			// and would otherwise change every user of the shared material.
			mesh.material = Instantiate(mesh.material);
		}
	}

	/// <summary>
	/// Up to improve quality, but at risk from other movements
	/// </summary>
	void Update () {

		// when is a bit mask, so combined flags stretch more than once per frame.
		if(0 != (when & UnityUpdateEvent.Update))
			Stretch();
	}

	void LateUpdate () {

		if(0 != (when & UnityUpdateEvent.LateUpdate))
			Stretch();
	}

	void FixedUpdate () {

		if(0 != (when & UnityUpdateEvent.FixedUpdate))
			Stretch();
	}

	public enum Axis3D {
		X, Y, Z
	};
	public enum Axis2D {
		X, Y
	};

	/// <summary>
	/// Stretches and orients the object between its extremes
	/// </summary>
	void Stretch()
	{
		// if we are missing a Transform, do not error out! Just stay as we are.
		if(!cable || !extremeA || !extremeB || extremeA.position == extremeB.position)
			return;

		//Vector from one end to the other
		Vector3 pa = extremeA.position;
		Vector3 pb = extremeB.position;

		// Never zero here: the early return skips coincident extremes, which LookRotation can't
		// orient.
		Vector3 dp = pb - pa;
		// With pivot 0.5 the cable sits at the midpoint: A (0,0,0) and B (4,2,0) give (2,1,0).
		float mag = dp.magnitude;

		//Position cable
		cable.transform.position = pa + Vector3.Scale(dp, pivot);

		//Scale cable and set axis
		Vector3 axisVec = Vector3.up; // this is simply the forward vector of the local axis static Vector3...
		float axisScale = 1;
		// Only the chosen axis is stretched, to distance times scaleFactor. Distance 4 with the
		// default 0.5 gives 2, and the other axes keep originalScale.
		switch(axis)
		{
		case Axis3D.X:
			axisScale = originalScale.x;
			axisVec = Vector3.right;
			cable.transform.localScale = originalScale.WithX(mag * scaleFactor);
			break;
		case Axis3D.Y:
			axisScale = originalScale.y;
			axisVec = Vector3.up;
			cable.transform.localScale = originalScale.WithY(mag * scaleFactor);
			break;
		case Axis3D.Z:
			axisScale = originalScale.z;
			axisVec = Vector3.forward;
			cable.transform.localScale = originalScale.WithZ(mag * scaleFactor);
			break;
		}

		//Orientation
		cable.transform.rotation = Quaternion.LookRotation(dp) * Quaternion.LookRotation(axisVec);

		// Tips take the cable's orientation. tipB uses negated vectors so it faces the other way
		// along the line.
		if(tipA)
		{
			tipA.position = extremeA.position;
			tipA.rotation = Quaternion.LookRotation(dp) * Quaternion.LookRotation(axisVec);
		}
		if(tipB)
		{
			tipB.position = extremeB.position;
			tipB.rotation = Quaternion.LookRotation(-dp) * Quaternion.LookRotation(-axisVec);
		}

		// stretch the material possibly in the same direction
		float stretchAmount = mag * materialStretchFactor / axisScale;
		// axisScale removes the cable's base scale. Distance 4, factor 1 and originalScale 2 on
		// the stretch axis tile the texture twice along materialStretchAxis.
		if(mesh && mesh.material)
		{
			foreach(var tx in materialTexture)
			{
				switch(materialStretchAxis)
				{
				case Axis2D.X:
					mesh.material.SetTextureScale(tx, materialOriginalStretch.WithX(stretchAmount));
					break;
				case Axis2D.Y:
					mesh.material.SetTextureScale(tx, materialOriginalStretch.WithY(stretchAmount));
					break;
				}
			}
		}
	}
}
