/*
 * Wraps the ShowBox3D component on the same object. Show loads a box and, once it is loaded,
 * starts its rotation and tween group 1. Collect plays tween group 2 toward the altar, and isReady
 * becomes true only after the longest tween in that group. OnDisable stops both coroutines, so
 * disabling midway leaves isReady false.
 */
using System.Collections;
using UnityEngine;

public class ShopItem3D : MonoBehaviour
{
	public bool isReady
	{
		get
		{
			return ready;
		}
	
		set
		{
			ready = value;
		}
	}


	private bool ready = false;

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	public void Show(string box_name, string guaranteed_token = "")
	{
		isReady = false;

		// for correct activating/deactivating buttons
		gameObject.GetComponent<ShowBox3D>().isLoaded = false;
		StartCoroutine(gameObject.GetComponent<ShowBox3D>().Show(box_name, guaranteed_token, 75));
		StartCoroutine(BoxLoaded());
	}

	public void SetGuaranteedToken(string guaranteed_token)
	{
		if (!string.IsNullOrEmpty(guaranteed_token))
			gameObject.GetComponent<ShowBox3D>().SetGuaranteedToken(guaranteed_token);
	}

	private IEnumerator BoxLoaded()
	{
		// Polls once per frame until ShowBox3D reports the box loaded.
		while (!gameObject.GetComponent<ShowBox3D>().isLoaded)
			yield return null;
		gameObject.GetComponent<ShowBox3D>().Rotation(true);
		global::PlayTweens.ResetAndPlay(gameObject, 1);
	}

	public void Collect()
	{
		isReady = false;

		global::PlayTweens.ResetAndPlay(gameObject, 2);

		Vector3 screenPos = transform.position;
		Vector3 screenPosInUICamera = UICamera.currentCamera.WorldToScreenPoint(screenPos);
		// The target comes from the altar position minus this object's UI-camera screen position,
		// taken into local space and then back to world space through the UI camera. Only x is
		// applied to this object's tween and y to the child container's tween.
		Vector3 objPos = transform.InverseTransformPoint(GetWorldPosition.Instance.ofObject(GetWorldPosition.Objects.Altar) - screenPosInUICamera);
		Vector3 pos = UICamera.currentCamera.ScreenToWorldPoint(objPos);

		GetComponent<TweenPosition>().to.x = pos.x;
		gameObject.GetChildByName("Container box 3D").GetComponent<TweenPosition>().to.y = pos.y;
		
		// Waiting for the longest tween in group 2 means isReady flips only after every collect
		// tween has finished.
		float maxDuration = global::PlayTweens.getLongestDuration(gameObject, 2);

		StartCoroutine(SetReady(maxDuration));
    }

	private IEnumerator SetReady(float delay)
	{
		yield return new WaitForSeconds(delay);
		isReady = true;
	}
}
