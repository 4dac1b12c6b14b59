/*
 * Shows a boost indicator on PICKUP_CONTROL_ACTIVATE. When the boost's team is the player's it
 * shows the player object, sets the icon and plays tweens; otherwise it shows the enemy object. A
 * boost with positive time hides its indicator after that many seconds through a coroutine, and
 * both objects are hidden on enable.
 */
using UnityEngine;
using System.Collections;

using System.Linq;

public class Hud_BoostActive : MonoBehaviour {

	public GameObject obj;
	public GameObject objEnemy;
	public int tweenGroup = 50;
	public UISprite[] icons;
	public UILabel label;

	[Header("Play tweens")]
	public GameObject playTweensOn;

	void OnEnable() {
		Messenger<BoostData>.AddListener(MessengerEventsEnum.PICKUP_CONTROL_ACTIVATE, Setup);
		if(obj) {
			obj.SetActive(false);
		}
		if(objEnemy) {
			objEnemy.SetActive(false);
		}
	}

	void OnDisable() {
		Messenger<BoostData>.RemoveListener(MessengerEventsEnum.PICKUP_CONTROL_ACTIVATE, Setup);
	}

	void Setup(BoostData boost) {
		if(boost.team == GameManager.Instance.GetPlayerTeam()) {
			if(obj) {
				obj.SetActive(true);
			}
			SetIcon(boost.icon);
			if(playTweensOn) {
				PlayTweens.ResetAndPlay(playTweensOn, tweenGroup);
			}
			// A time of zero or less leaves the indicator showing until the next enable hides it.
			if(boost.time > 0f) {
				StartCoroutine(DeactivateAfter(boost.time, true));
			}
		}
		else{
			if(objEnemy) {
				objEnemy.SetActive(true);
			}
			if(boost.time > 0f) {
				StartCoroutine(DeactivateAfter(boost.time, false));
			}
		}
	}

	IEnumerator DeactivateAfter(float t, bool player) {
		yield return new WaitForSeconds(t);
		if(player) {
			if(obj) {
				obj.SetActive(false);
			}
			if(playTweensOn) {
				PlayTweens.ResetTweens(playTweensOn, tweenGroup);
			}
		}
		else if(objEnemy) {
			objEnemy.SetActive(false);
		}
	}

	public void SetIcon(string pickupIcon) {
		if(!string.IsNullOrEmpty(pickupIcon)) {
			// Unassigned or destroyed sprites in the array are skipped, and an empty name leaves
			// all icons unchanged.
			foreach(UISprite o in icons.Where(o=>o)) {
				o.spriteName = pickupIcon;
			}
		}
	}
}
