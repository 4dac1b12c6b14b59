/*
 * Slides a selection sprite under the clicked menu button over 0.25 s. It plays forward the scale
 * tween registered under that button's name and reverses all the others; clicks on more-options
 * buttons are ignored.
 */
using System;
using UnityEngine;

public class SelectedSpriteController : MonoBehaviour
{	
	private Vector3 targetPos;

	public Transform grid;
	public TweenScale twInventory;
	public TweenScale twGacha;
	public TweenScale twWar;

	[Serializable]
	public struct ButtonTween 
	{
		public string buttonName;
		public TweenScale tween;
	}
	public ButtonTween[] buttonTweens;

	public GameObject init_pos;

	private void Awake()
	{
	}

	public void OnButtonClicked(GameObject go)
	{
		var menuButtonController = go.GetComponent<MenuButtonController>();

		if ((menuButtonController != null && menuButtonController.bIsMoreOptions) || go.GetComponent<MoreOptionsController>() != null) return;

		// Adds the grid's x to the button's x within it: a grid at -200 and a button at 150 give
		// -50. The sprite's own y and z are kept.
		targetPos = new Vector3 (grid.localPosition.x + go.transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
		TweenPosition.Begin (gameObject, 0.25f, targetPos);

		foreach (ButtonTween b in buttonTweens) {
			if (go.name.Equals (b.buttonName)) {
				// The tween's object is activated before playing so the tween shows even if that
				// object was inactive.
				NGUITools.SetActive(b.tween.gameObject, true);
				b.tween.PlayForward();
			} else {
				b.tween.PlayReverse();
			}
		}
	}
}
