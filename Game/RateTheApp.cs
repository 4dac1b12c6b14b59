/*
 * Shows a rate-me popup on Android and iOS after a win, once enough time has passed since the last
 * reminder. Start waits for all downloads, seeds the two PlayerPrefs keys it reads, and subscribes
 * CheckShowRating to the profile and content load events. The rate and never buttons mark rating
 * as done, which stops the popup for good. Ask-later stores the current time to restart the wait.
 */
using UnityEngine;
using System.Collections;
using System;

public class RateTheApp : MonoBehaviour
{
	public GameObject popupRateMe;
	bool isInitialized = false;

	IEnumerator Start()
	{
		while (!Downloader.AllDownloaded)
		{
			yield return null;
		}

		if (!PlayerPrefs.HasKey("rating_done"))
		{
			// rating_done stays 0 until rate or never is pressed; any value above 0 stops the
			// popup.
			PlayerPrefs.SetInt("rating_done", 0);
		}

		if (!PlayerPrefs.HasKey("last_remainder_date"))
		{
			// Seeded one RATE_THE_APP_TIME in the past so the first wait is already used up: with
			// 3600, seeding at 12:00:00 stores 11:00:00, and a check at 12:00:05 gives 3605 >
			// 3600.
			PlayerPrefs.SetString("last_remainder_date", DateTime.Now.AddSeconds(-Lanes.Content.Globals.GetInt("RATE_THE_APP_TIME")).ToString());
		}

		// isInitialized records that the listeners were added, so OnDestroy removes them only
		// then.
		if (Application.platform == RuntimePlatform.Android ||
			Application.platform == RuntimePlatform.IPhonePlayer)
		{
			isInitialized = true;
			Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, CheckShowRating);
			Messenger.AddListener(MessengerEventsEnum.CONTENT_LOADED, CheckShowRating);
		}
	}

	void OnDestroy()
	{
		if (isInitialized)
		{
			Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, CheckShowRating);
			Messenger.RemoveListener(MessengerEventsEnum.CONTENT_LOADED, CheckShowRating);
		}
	}

	void CheckShowRating()
	{
		if (Tutorial.Running)
		{
			return;
		}

		if (PlayerProfile.Instance.data == null || 
			PlayerProfile.Instance.data.pub == null)
		{
			return;
		}

		if (!Downloader.AllDownloaded)
		{
			return;
		}

		var last_wins = PlayerProfile.Instance.data.pub.last_wins;
		if (last_wins == null)
		{
			return;
		}

		int rating_done = PlayerPrefs.GetInt("rating_done");
		if(rating_done > 0)
		{
			return;
		}

		// The last entry of last_wins decides; an empty list counts as no win.
		var isWin = (last_wins.Count > 0 ? last_wins[last_wins.Count - 1] : false);
		if (popupRateMe && 
				isWin && 
				TimeExpiredFromLastRemainder() &&
				PlayerProfile.Instance.data.pub.rank <= 23)
		{
			popupRateMe.SetActive(true);
		}
	}

	bool TimeExpiredFromLastRemainder(){
		int x_time = Lanes.Content.Globals.GetInt("RATE_THE_APP_TIME");
		string last = PlayerPrefs.GetString("last_remainder_date");
		DateTime last_time = Convert.ToDateTime(last);
		// Whole seconds since the last reminder, which must strictly exceed the configured time.
		int d0 = (int)DateTime.Now.Subtract(last_time).TotalSeconds;
		if (d0 > x_time)
			return true;
		else
			return false;
	}

	public void OnButtonRatePressed(){
		Application.OpenURL("market://details?id=com.dorrinia.lanes");
		// Pressing rate also stops the popup for good, just like never.
		PlayerPrefs.SetInt("rating_done", 1);
		popupRateMe.SetActive(false);
	}

	public void OnButtonAskLaterPressed()
	{
		PlayerPrefs.SetString("last_remainder_date", DateTime.Now.ToString());
		popupRateMe.SetActive(false);
	}

	public void OnButtonNeverPressed()
	{
		PlayerPrefs.SetInt("rating_done", 1);
		popupRateMe.SetActive(false);
	}
}
