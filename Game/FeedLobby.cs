/*
 * Shows the newest unread news feed in the lobby when the feature sequence reaches this feature,
 * then marks it as read on the server and in the local profile. StartFeature waits for the feeds
 * and the profile. ShowWhatIsNew then either ends this sequence step or builds a feed item from
 * feedPrefab, and MarkAsRead stores the feed's start date as last_feed.
 */
using System;
using System.Collections;
using UnityEngine;
using Lanes;

public class FeedLobby : MonoBehaviour 
{
    const int SOCIAL_WALL_LOBBY_FEATURE = 3;

    public GameObject feedPrefab;
    public GameObject containerFeed;
    string seenFeed;

    void OnEnable()
    {
        containerFeed.SetActive(false);
        Messenger<int>.AddListener(MessengerEventsEnum.FEATURE_SEQUENCE, StartFeature);
        Messenger.AddListener(MessengerEventsEnum.CLOSE_NEWS_FEEDS_PANEL, closeThis);
    }

    void OnDisable()
    {
        Messenger<int>.RemoveListener(MessengerEventsEnum.FEATURE_SEQUENCE, StartFeature);
        Messenger.RemoveListener(MessengerEventsEnum.CLOSE_NEWS_FEEDS_PANEL, closeThis);
    }

    void StartFeature(int feature)
    {
        // Only the number held in SOCIAL_WALL_LOBBY_FEATURE starts the wait; other sequence steps
        // are ignored.
        if (feature != SOCIAL_WALL_LOBBY_FEATURE) return;
        StartCoroutine(StartFeature());
    }

    IEnumerator StartFeature()
    {
        // Polls once per frame until FeedsDownloader has parsed its feeds and the profile data
        // exists.
        while (!FeedsDownloader.Instance.feedsDownloaded || PlayerProfile.Instance.data == null)
        {
            yield return null;
        }

        ShowWhatIsNew(FeedsDownloader.Instance.WhatIsNew());
    }

    void ShowWhatIsNew(NewFeed whatIsNew)
    {
        if (whatIsNew == null)
        {
            Messenger<int>.Broadcast(MessengerEventsEnum.END_FEATURE_SEQUENCE, SOCIAL_WALL_LOBBY_FEATURE);
            return;
        }
	
		if(!PlayerProfile.Instance.data.migrated_v2_0)
		{
            Messenger<int>.Broadcast(MessengerEventsEnum.END_FEATURE_SEQUENCE, SOCIAL_WALL_LOBBY_FEATURE);
			return;
		}

        // A player with fewer battles than the FEED_LOBBY_AFTER_BATTLES global (10 if unset) gets
        // no feed, and this path returns without broadcasting END_FEATURE_SEQUENCE.
        if (PlayerProfile.Instance.data.numBattles < Content.Globals.GetInt("FEED_LOBBY_AFTER_BATTLES", 10)) return;

        containerFeed.SetActive(true);
        GameObject feed = NGUITools.AddChild(containerFeed.gameObject, feedPrefab);
        feed.GetComponent<PopulateFeed>().Setup(whatIsNew);
        feed.GetComponent<PopulateFeed>().CloseThis(containerFeed);

        // The start date text is both sent to the server and, parsed with the invariant culture,
        // stored as last_feed, so WhatIsNew afterwards only picks feeds that start after it.
        seenFeed = whatIsNew.start_date.ToString();
        MarkAsRead();
    }

    public void MarkAsRead()
    {
        ClientSession.instance.Send("MarkAsRead", seenFeed);

        PlayerProfile.Instance.data.last_feed = DateTime.Parse(seenFeed, System.Globalization.CultureInfo.InvariantCulture);
        Messenger.Broadcast(MessengerEventsEnum.FEEDS_NOTIFICATION);
    }

    void closeThis()
    {
        this.gameObject.SetActive(false);
    }
}
