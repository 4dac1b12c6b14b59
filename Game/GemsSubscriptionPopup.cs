/*
 * Collect popup for a subscription delivery. Every frame it shows the time left before expiration,
 * or the expired text, and the countdown to the next delivery. Once a delivery is ready, it swaps
 * the countdown for the collect button. Collect broadcasts GEMS_SUBSCRIPTION_COLLECT and plays the
 * collect animation. After the longest tween in that animation, the popup closes itself and calls
 * the controller's GemsAdded.
 */
using UnityEngine;
using System.Collections;
using InGame.Utils;
using Model;

public class GemsSubscriptionPopup : MonoBehaviour {

	public UILabel amount;
	public UILabel countdown;
	public GameObject collectButton;
	public CollectableItem collecableItem;
	public GemsSubscriptionController controller;
	public GameObject icon;
	public UILabel expiration;
	public UILabel description;
	public GameObject vee24h;

	void OnEnable () {
		Init();
	}

	void Init () {
		icon.SetActive(true);
		amount.text = "×" + PlayerProfile.Instance.data.gems_subscription.gems.ToString();
		collectButton.SetActive(false);
		countdown.gameObject.SetActive(true);
	}

	void Update(){
		// A negative remaining time means the subscription has lapsed, so the expired text
		// replaces the countdown.
		if ( PlayerProfile.Instance.data.gems_subscription.expiration - CurrentServerTime.Instance.now() < System.TimeSpan.Zero ) {
			expiration.text = LocUtils.Localize("TID_SUBSCRIPTION_EXPIRATION_EXPIRED");
		} else {
			expiration.text = DateTimeTools.countDownDHMS(PlayerProfile.Instance.data.gems_subscription.expiration - CurrentServerTime.Instance.now() );
		}
		countdown.text = DateTimeTools.countDownDHMS(PlayerProfile.Instance.data.gems_subscription.next_delivery - CurrentServerTime.Instance.now() );

		bool deliv = GemsSubscribe.isDeliveryReady(PlayerProfile.Instance.data, CurrentServerTime.Instance.now());
		countdown.gameObject.SetActive(!deliv);
		collectButton.SetActive(deliv);
		description.text = !deliv ? LocUtils.Localize("TID_DAILY_GEMS_WAIT_DESC") : LocUtils.Localize("TID_DAILY_GEMS_CLAIM_DESC");
	}

	public void Collect () {
		Messenger.Broadcast(MessengerEventsEnum.GEMS_SUBSCRIPTION_COLLECT);
		collecableItem.init(GetWorldPosition.Objects.Gems, CollectableItem.Type.None, string.Empty, string.Empty);
		collecableItem.SetCustomMsg(MessengerEventsEnum.GEMS_SUBSCRIPTION_COLLECTED);
		collecableItem.gameObject.SetActive(true);

		float anim_time = PlayTweens.getLongestDuration(collecableItem.gameObject); //Getting the animation duration
		// Closes only after the longest tween on the collectable item has finished, so the
		// animation is not cut off.
		StartCoroutine(CloseThis(anim_time));
	}

	IEnumerator CloseThis (float delay){
		yield return new WaitForSeconds(delay);
		gameObject.SetActive(false);
		controller.GemsAdded();
	}

}
