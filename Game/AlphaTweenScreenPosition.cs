/*
 * Fades a widget by its horizontal screen position: each LateUpdate feeds the object's viewport x
 * (0 at the left edge, 1 at the right) through curve, so at mid-screen alpha is curve(0.5).
 */
using UnityEngine;

public class AlphaTweenScreenPosition : MonoBehaviour {

	public UIWidget widget;
	public AnimationCurve curve;
	
	private Camera menuCamera;

	void OnEnable ()
	{
		menuCamera = NGUITools.FindCameraForLayer (LayerMask.NameToLayer ("Ui menus"));
		LateUpdate ();
	}

	void LateUpdate () 
	{
		Vector3 pos = menuCamera.WorldToViewportPoint (transform.position);
		widget.alpha = curve.Evaluate (pos.x);
	}
}
