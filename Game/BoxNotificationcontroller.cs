/*
 * Shows the profile's gacha box count, read on enable; each OnTweensFinished adds one locally,
 * without rereading the profile, and broadcasts a counter update.
 */
using UnityEngine;
using Lanes;

public class BoxNotificationcontroller : MonoBehaviour
{
	public UILabel notification;

	private int gachasinbox;

	void OnEnable()
	{
		gachasinbox = PlayerProfile.Instance.data.gachas.Count;
		notification.text = gachasinbox.ToString();
	}

	public void OnTweensFinished()
	{
		gachasinbox++;
        notification.text = gachasinbox.ToString();

        Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER);
	}
}
