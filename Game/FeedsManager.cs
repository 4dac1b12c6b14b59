/*
 * Rebuilds the news-feed list each time the panel is enabled, with one prefab row per entry of the
 * downloader's social wall. It then reports the feed as read for today's server date and stores
 * that date in the profile. A close broadcast, listened to only while enabled, deactivates the
 * panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using Lanes;

public class FeedsManager : MonoBehaviour 
{
	public UIGrid grid;
	public GameObject feedPrefab;

	public FeedsManager()
	{

	}

	void OnEnable()
	{
		Messenger.AddListener (MessengerEventsEnum.CLOSE_NEWS_FEEDS_PANEL, closeThis);
		Show ();
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener (MessengerEventsEnum.CLOSE_NEWS_FEEDS_PANEL, closeThis);
	}

	private void Show()
	{
		// Old rows are destroyed first, so enabling the panel again does not stack duplicate rows.
		NGUITools.DestroyChildren(grid.transform);

		List<NewFeed> wall = FeedsDownloader.Instance.SocialWall ();

		foreach (NewFeed feed in wall) 
		{
			GameObject go = NGUITools.AddChild(grid.gameObject, feedPrefab);
			PopulateFeed pop = go.GetComponent<PopulateFeed>();
			pop.Setup(feed);
		}

		grid.repositionNow = true;

		MarkAsRead ();
	}
	
	private void MarkAsRead() 
	{
		// Cutting server time to a yyyy-MM-dd string and parsing it back stores midnight of that
		// day, not the exact time.
		string today = CurrentServerTime.Instance.now().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		ClientSession.instance.Send("MarkAsRead", new object[] {today});
		PlayerProfile.Instance.data.last_feed = DateTime.Parse (today, CultureInfo.InvariantCulture);
		Messenger.Broadcast(MessengerEventsEnum.FEEDS_NOTIFICATION);
	}

	private void closeThis()
	{
		gameObject.SetActive( false );
	}
}
