/*
 * Shows a badge with the sum of pending friend requests and received gifts, and hides it when the
 * sum is zero. Start waits each frame until the client session connects, asks the server for the
 * gift list, then subscribes to session messages and the friends-refresh event. Request counts
 * come from FriendsManager and gift counts from server replies, and both feed one label update.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Lanes;

public class FriendsNotification : MonoBehaviour
{
	public UILabel notification_value;

	private int numRequests = 0;
	private int numReceivedGifts = 0;
	/// <summary>
	/// Set only after the connection wait, so OnDestroy unsubscribes only if Start got that far.
	/// </summary>
	private bool isInitialized = false;

	private IEnumerator Start()
	{
		while (Lanes.ClientSession.IsConnected == false)
		{
			yield return null;
		}

		isInitialized = true;
		Lanes.ClientSession.instance.Send("GiftsList");

		Lanes.ClientSession.instance.OnMessage += OnMessage;

		UpdateValue();
		Messenger.AddListener (MessengerEventsEnum.FRIENDS_REFRESH, UpdateValue);
	}

	private void OnDestroy()
	{
		if (isInitialized)
		{
			if (Lanes.ClientSession.IsConnected == true)
			{
				Lanes.ClientSession.instance.OnMessage -= OnMessage;
			}
			Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, UpdateValue);
		}
	}

	void UpdateValue()
	{
		if( FriendsManager.Instance != null && FriendsManager.Instance.FriendsLoaded==true && FriendsManager.Instance.Requests != null)
			numRequests = FriendsManager.Instance.Requests.Count;
		else
			numRequests = 0;

		UpdateLabel ();
	}

	void UpdateLabel()
	{
		// For example, 2 requests and 3 gifts show 5; a sum of 0 hides the badge.
		int num = numRequests + numReceivedGifts;
		notification_value.text = num.ToString ();
		notification_value.gameObject.SetActive (num > 0);
	}

	private void OnMessage(ServiceMessages.Message m)
	{
		if (m.Type == "GiftsReceived")
		{
			// A new-gift notice carries no count, so the list is requested again and the count
			// arrives in the answer.
			Lanes.ClientSession.instance.Send("GiftsList");
		}
		else if(m.Type == "GiftsListAnswer")
		{
			ServiceMessages.GiftReceivedList giftsList = new ServiceMessages.GiftReceivedList ();
			giftsList.ParseFromMessage (m);

			numReceivedGifts = giftsList.gifts.Count;
			UpdateLabel();
		}
		else if(m.Type == "GiftsClaimAnswer")
		{
			numReceivedGifts = 0;
			UpdateLabel();
		}
	}
}
