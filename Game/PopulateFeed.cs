/*
 * Fills one news-feed row with its texts, date, a downloaded image and one of two buttons. A link
 * starting with shop, clan or clan_shop opens that in-game section and closes the feed panel. Any
 * other link opens externally, and link_alt is tried if the app was not left within a second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopulateFeed : MonoBehaviour 
{
	public UITexture image;
	public UILabel icon;
	public UILabel title;
	public UILabel body;
	public UILabel date;
	public GameObject buttonOpenURL;
	public GameObject buttonOpenSection;
	[Header("Only for Feed_big")]
	public UIButtonActivate darkBG;

	enum Section 
	{
		Shop,
		Clan,
		ClanShop,
	}
	/// <summary>
	/// Kept in the same order as the Section enum, which indexes into this list.
	/// </summary>
	List<string> sections = new List<string> {"shop", "clan", "clan_shop"};
	private NewFeed feed;
	private bool leftApp;
	private bool continueSequence;
	
	void OnDisable()
	{
		if (continueSequence)
			Messenger<int>.Broadcast(MessengerEventsEnum.END_FEATURE_SEQUENCE, (int)FeatureSequence.Feature.NEWS_FEEDS);
	}

	public void Setup(NewFeed feed)
	{
		this.feed = feed;
		// A coroutine cannot start on an inactive object, so the image loads only when the row is
		// active.
		if (isActiveAndEnabled)
			StartCoroutine( LoadTextureFromURL(image, feed.image_url) );
		title.text = feed.title;
		body.text = feed.body;
		icon.text = feed.icon;
		date.text = feed.start_date.ToString("dd-MM-yyyy");

		// With any link, exactly one button shows: section when a link starts with a section name,
		// URL otherwise. With no link, neither shows.
		buttonOpenURL.SetActive (hasURL() && !openSection() );
		buttonOpenSection.SetActive (hasURL() && openSection() );
		continueSequence = false;
	}

	bool hasURL()
	{
		return !string.IsNullOrEmpty(feed.link) || !string.IsNullOrEmpty(feed.link_alt);
	}

	bool openSection()
	{
		bool result = false;
		foreach(string section in sections)
		{
			if (isThisSection(section))
			{
				result = true;
				break;
			}
		}

		return result;
	}

	bool isThisSection(string section)
	{
		return (!string.IsNullOrEmpty(feed.link) && feed.link.StartsWith (section))
			|| (!string.IsNullOrEmpty(feed.link_alt) && feed.link_alt.StartsWith (section));
	}

	IEnumerator LoadTextureFromURL (UITexture image, string url)
	{
		WWW www = new WWW (url);
        
		yield return www;
        
		image.mainTexture = www.texture;
	}

	public void OpenURL()
	{
		StartCoroutine ( OpenURLRoutine() );
	}

	public void OpenSection()
	{
		// ClanShop is tested before Clan because clan_shop also starts with clan; in the other
		// order a clan shop link would open the clan panel.
		if (isThisSection(sections[(int)Section.Shop]))
			PanelHeaderManager.instance.openShopGems ();
		else if (isThisSection(sections[(int)Section.ClanShop]))
			PanelHeaderManager.instance.openClanShop();
		else if (isThisSection(sections[(int)Section.Clan]))
			PanelHeaderManager.instance.openClanPanel ();

		Messenger.Broadcast (MessengerEventsEnum.CLOSE_NEWS_FEEDS_PANEL);
	}

	private IEnumerator OpenURLRoutine()
	{
		Application.OpenURL (feed.link);

		//It's necessary to wait for a while until the sytem tells us that we left the app
		yield return new WaitForSeconds(1.0f);

		if (leftApp)
		{
			leftApp = false;
		}
		else
		{
			//Open the alternative URL when even there is no FB or Browser
			if (!string.IsNullOrEmpty(feed.link_alt))
			{
				Application.OpenURL (feed.link_alt);
			}
		}
	}

	//Will be invoked when leaves the game
	void OnApplicationPause (bool pause) 
	{
		leftApp = true;
	}

	public void CloseThis(GameObject go)
	{
		if (darkBG)
			darkBG.target = go;

		// Flags the row so that disabling it broadcasts the end of the news-feed feature sequence.
		continueSequence = true;
	}
}
