/*
 * Activates its GameObject when the OnMessage base triggers, optionally fading it in from alpha 0
 * to 1 over tweenDuration seconds.
 */
using UnityEngine;

public class Hud_ActivateOnMessage : OnMessage {

	public bool forceChildActivate = false;
	public bool deactivateOnStart = true;

	public bool withAlphaTween = false;
	public float tweenDuration = 0.5f;

	void Awake() {
		base.Awake();
		// Children are forced active before the object itself may be deactivated, so they show
		// once it is triggered.
		if(forceChildActivate) {
			foreach(Transform T in transform) {
				T.gameObject.SetActive(true);
			}
		}
		if(deactivateOnStart)
			gameObject.SetActive(false);
	}
	protected override void Trigger() {
		gameObject.SetActive(true);
		if(withAlphaTween) {
			UIRect rect = gameObject.GetComponent<UIPanel>();
			if(!rect) {
				rect = gameObject.GetComponent<UIWidget>();
			}
			if(rect != null) {
				rect.alpha = 0f;
			}
			TweenAlpha.Begin(gameObject, tweenDuration, 1f);
		}
	}
}
