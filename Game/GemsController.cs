/*
 * Each time the shop object is enabled, waits for IAP initialisation and then rebuilds the item
 * grid. The grid is built from the SKUs that GemsSubscribe returns for the player's profile and
 * the current server time. Gems SKUs get a button set up with their id, and subscription SKUs get
 * a subscription box. After the grid is laid out, a shop entry is reported.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lanes;
using InGame.Utils;
using Model;

public class GemsController : MonoBehaviour {

	public GameObject gem_button_prefab;
	public GameObject gems_subscription_prefab;
	public UIGrid grid_items;


	void OnEnable () {
		StartCoroutine(Init());
	}

	void OnDisable () {
		StopCoroutine(Init());
	}

	IEnumerator Init () {
		while ( !IAPManager.instance.IsInitialized ) {
			yield return null;
		}

		// Removes the buttons from the previous enable so the items are not duplicated.
		NGUITools.DestroyChildren(grid_items.transform);

		Dictionary<string, SKU> skus = GemsSubscribe.AddGemsSubscription (
			                               PlayerProfile.Instance.data,
			                               Content.Parser,
			                               Content.SKUs,
			                               CurrentServerTime.Instance.now());

		foreach(KeyValuePair<string, SKU> entry in skus){
			if(entry.Value.sku_type == SKU.Type.gems){
				GameObject child = NGUITools.AddChild(grid_items.gameObject,gem_button_prefab);
				child.GetComponent<ShopGemsButton>().Initialize(entry.Value.id);
			}
			
			if(entry.Value.sku_type == SKU.Type.subscription){
				GameObject child3 = NGUITools.AddChild(grid_items.gameObject,gems_subscription_prefab);
				child3.GetComponent<GemsSubscriptionBox>().Init();
			}
		}
		
		grid_items.repositionNow = true;

		StartCoroutine(SendTrackEvent());
	}

	IEnumerator SendTrackEvent () {
		// Waits until the end of the frame and tracks only if the object is still active, so a
		// shop that closes in the same frame is not reported.
		yield return new WaitForEndOfFrame();
		if(this.gameObject.activeSelf) {
			IAPManager.instance.trackShopEnter(string.Empty);
		}
	}
}
