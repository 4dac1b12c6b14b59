/*
 * Launches a box collectable, with the broadcast image, toward the broadcast object whenever a
 * victory-box message arrives while enabled; the collectable carries SLOT_BOXES_REFRESH as its
 * custom message.
 */
using UnityEngine;

public class CollectableVictoryBox : MonoBehaviour {
	
	public CollectableItem collectable_item;
	
	void OnEnable() {
		Messenger<string, GameObject>.AddListener (MessengerEventsEnum.CAMPAIGN_VICTORY_BOX, StartCollectable);

	}
	
	void OnDisable() {
		Messenger<string, GameObject>.RemoveListener (MessengerEventsEnum.CAMPAIGN_VICTORY_BOX, StartCollectable);	
	}
	
	void StartCollectable(string image, GameObject destine) {
		collectable_item.init(GetWorldPosition.Objects.Custom, CollectableItem.Type.Box, image, string.Empty);
		collectable_item.SetDestination(destine);
		collectable_item.SetCustomMsg(MessengerEventsEnum.SLOT_BOXES_REFRESH);
		// Activated last, after its type, destination and message are set.
		collectable_item.gameObject.SetActive (true);
	}
}
