/*
 * Downloads a tab-separated feed table once per app run and turns each row into a NewFeed whose
 * text and image suit the current language. It then answers which feeds the player should see.
 * Start waits for the session, the profile and the content, then launches a country lookup and the
 * table download side by side. SocialWall, WhatIsNew and AnyNews all filter by the server-time
 * window and by IsTarget's audience rules, which read the profile and the country field.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Lanes;
using Lanes.MiniJSON;
using Common;
using System.Text;

/// <summary>
/// One parsed feed row: start_date and end_date bound when it is shown, and the four lists plus
/// payers limit who sees it.
/// </summary>
public class NewFeed
{
    public string id;
    public string icon;
    public string title;
    public string body;
    public string image_url;
    public string link;
    public string link_alt;
    public int order;
    public int type;
    public DateTime start_date;
    public DateTime end_date;
    public List<string> ranks;
    public List<string> uids;
    public List<string> clan_id;
    public List<string> countries;
    public string payers;
}

public class FeedsDownloader : MonoBehaviour 
{
    /// <summary>
    /// These values are used directly as list indexes into each row, so member order must match the
    /// table's column order exactly, starting with id at 0.
    /// </summary>
    enum Feeds
    {
        id = 0, // First should always start at 0
        icon,
        order, 
        type,
        start_date,
        end_date,
        uid,
        clan_id,
        payers,
        rank,
        countries,
        image_url_en,
        image_url_es,
        image_url_pt,
        image_url_fr,
        image_url_ru,
        image_url_it,
        image_url_de,
        title_en,
        body_en,
        title_es,
        body_es,
        title_pt,
        body_pt,
        title_fr,
        body_fr,
        title_ru,
        body_ru,
        title_it,
        body_it,
        title_de,
        body_de,
        link,
        link_alt
    }

    /// <summary>
    /// Set only after every row has parsed; other code polls it before reading feeds.
    /// </summary>
    public bool feedsDownloaded;
    public Dictionary<string, NewFeed> feeds = new Dictionary<string, NewFeed>();
    string filename = "content_v2.txt";
    /// <summary>
    /// A lowercase country code matched against each feed's countries list; it starts as the
    /// profile flag and may be replaced by the location lookup.
    /// </summary>
    string country;

    public static FeedsDownloader Instance { get; private set; }
    /// <summary>
    /// Keeps the first instance across scene loads and destroys later copies, so only one
    /// downloader runs.
    /// </summary>
    void Awake ()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    IEnumerator Start () 
    {
        while (!ClientSession.IsConnected || PlayerProfile.Instance == null || PlayerProfile.Instance.data == null || !Content.Downloaded)
            yield return null;

        country = PlayerProfile.Instance.data.pub.flag.ToLower();
        // The lookup is not awaited, so any filtering done before it finishes uses the profile
        // flag.
        StartCoroutine(GetCodeByLocation());

        if (!feedsDownloaded)
        {
            string url = Content.Globals.GetString("SOCIAL_WALL_CONTENT", "https://s3-us-west-2.amazonaws.com/dorrinia.lanes.socialwall/");
            StartCoroutine(this.LoadContent(url + this.filename));
        }
        
    }

    IEnumerator LoadContent(string url)
    {
        WWW www = new WWW(url);
        yield return www;     
        // On a download error nothing is parsed and feedsDownloaded stays false.
        if (string.IsNullOrEmpty(www.error))
        {
            string content = www.text;
            ParseDict(TSV.Parse(content));
        }
    }

    /// <summary>
    /// Each parser in the array runs in its own try block, so an exception is logged with the
    /// parser's method name instead of leaving the coroutine; the array holds only ParseFeeds.
    /// </summary>
    void ParseDict(Dictionary<string, object> dict)
    {
        Action<Dictionary<string, object>>[] actions = { ParseFeeds };
        foreach (Action<Dictionary<string, object>> action in actions)
        {
            try
            {
                action.Invoke(dict);
            }
            catch (Exception e)
            {
                Common.Logger.LogError("Error parsing content " + action.Method.Name + "\n" + e.Message);
            }
        }
    }

    /// <summary>
    /// Reads the Feeds sheet one row at a time. A duplicate id makes Add throw, and so does a bad
    /// date. ParseDict catches the exception: rows before it stay in feeds, later rows are skipped,
    /// and feedsDownloaded is not set.
    /// </summary>
    void ParseFeeds(Dictionary<string, object> dict)
    {
        string lang = InGame.Utils.LocUtils.GetLanguage();

        List<object> table = (List<object>)dict["Feeds"];
        foreach (List<object> row in table)
        {
            NewFeed feed = new NewFeed();
            
            feed.id = row[(int)Feeds.id].ToString();
            feed.icon = row[(int)Feeds.icon].ToString();
            feed.title = GetTitle(lang, row);
            feed.body = GetBody(lang, row);
            // ParseInt turns empty or non-numeric cells into 0.
            feed.order = ParseInt(row[(int)Feeds.order]);
            feed.type = ParseInt(row[(int)Feeds.type]);
            feed.image_url = GetImageUrl(lang, row);
            feed.link = row[(int)Feeds.link].ToString();
            feed.link_alt = row[(int)Feeds.link_alt].ToString();
            feed.start_date = DateTime.Parse(row[(int)Feeds.start_date].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            feed.end_date = DateTime.Parse(row[(int)Feeds.end_date].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            feed.ranks = Common.Parameter.Split(row[(int)Feeds.rank].ToString());
            feed.uids = Common.Parameter.Split(row[(int)Feeds.uid].ToString());
            feed.clan_id = Common.Parameter.Split(row[(int)Feeds.clan_id].ToString());
            feed.countries = Common.Parameter.Split(row[(int)Feeds.countries].ToString());
            feed.payers = row[(int)Feeds.payers].ToString();

            feeds.Add(feed.id, feed);
        }

        feedsDownloaded = true;
    }

    /// <summary>
    /// Takes the column for one of six listed language codes and falls back to the English column
    /// when the code is not listed or that cell is empty; for example, lang fr with an empty
    /// image_url_fr returns image_url_en. GetTitle and GetBody use the same rule.
    /// </summary>
    string GetImageUrl(string lang, List<object> row)
        {
            string defaultVal = row[(int)Feeds.image_url_en].ToString();
            switch (lang)
            {
                case "es": defaultVal = row[(int)Feeds.image_url_es].ToString(); break;
                case "pt": defaultVal = row[(int)Feeds.image_url_pt].ToString(); break;
                case "fr": defaultVal = row[(int)Feeds.image_url_fr].ToString(); break;
                case "ru": defaultVal = row[(int)Feeds.image_url_ru].ToString(); break;
                case "it": defaultVal = row[(int)Feeds.image_url_it].ToString(); break;
                case "de": defaultVal = row[(int)Feeds.image_url_de].ToString(); break;
            }
            return string.IsNullOrEmpty(defaultVal) ? row[(int)Feeds.image_url_en].ToString() : defaultVal;
        }

    string GetTitle(string lang, List<object> row)
    {
        string defaultVal = row[(int)Feeds.title_en].ToString();
        switch (lang)
        {
            case "es": defaultVal = row[(int)Feeds.title_es].ToString(); break;
            case "pt": defaultVal = row[(int)Feeds.title_pt].ToString(); break;
            case "fr": defaultVal = row[(int)Feeds.title_fr].ToString(); break;
            case "ru": defaultVal = row[(int)Feeds.title_ru].ToString(); break;
            case "it": defaultVal = row[(int)Feeds.title_it].ToString(); break;
            case "de": defaultVal = row[(int)Feeds.title_de].ToString(); break;
        }
        return string.IsNullOrEmpty(defaultVal) ? row[(int)Feeds.title_en].ToString() : defaultVal;
    }

    string GetBody(string lang, List<object> row)
    {
        string defaultVal = row[(int)Feeds.body_en].ToString();
        switch (lang)
        {
            case "es": defaultVal = row[(int)Feeds.body_es].ToString(); break;
            case "pt": defaultVal = row[(int)Feeds.body_pt].ToString(); break;
            case "fr": defaultVal = row[(int)Feeds.body_fr].ToString(); break;
            case "ru": defaultVal = row[(int)Feeds.body_ru].ToString(); break;
            case "it": defaultVal = row[(int)Feeds.body_it].ToString(); break;
            case "de": defaultVal = row[(int)Feeds.body_de].ToString(); break;
        }
        return string.IsNullOrEmpty(defaultVal) ? row[(int)Feeds.body_en].ToString() : defaultVal;
    }

    /// <summary>
    /// obj must not be null, because ToString is called on it; empty text or a failed parse returns
    /// defaultValue.
    /// </summary>
    int ParseInt(object obj, int defaultValue = 0)
    {
        string text = obj.ToString();
        if (string.IsNullOrEmpty(text)) return defaultValue;

        int result = 0;
        if (Int32.TryParse(text, out result))
            return result;
        else
            return defaultValue;
    }

    #region Social Wall from Content
    public List<NewFeed> SocialWall()
    {
        return Filter(feeds);
    }

    /// <summary>
    /// Returns the in-window feeds aimed at this player, highest order first.
    /// </summary>
    List<NewFeed> Filter(Dictionary<string, NewFeed> feeds)
    {
        var filteredFeeds = from f in feeds.Values
                 where (IsInTime(f)) && (IsTarget(f))
                 orderby f.order descending
                 select f;

        return filteredFeeds.ToList();
    }
    #endregion
    
    #region Content News Feeds
    public NewFeed WhatIsNew()
    {
        return FilterNew(feeds);
    }

    /// <summary>
    /// Returns the lowest-order type 0 feed that is in its window, aimed at this player and started
    /// after last_feed, or null; unread feeds with orders 2 and 5 give the order 2 one.
    /// </summary>
    NewFeed FilterNew(Dictionary<string, NewFeed> feeds)
    {
        var filteredFeed = (from f in feeds.Values
                 where (IsInTime(f)) && (PlayerProfile.Instance.data.last_feed < f.start_date) && f.type == 0 && (IsTarget(f))
                 orderby f.order
                 select f).FirstOrDefault();

        return filteredFeed;
    }

    /// <summary>
    /// Both ends are inclusive, so server time equal to start_date or end_date still counts as in
    /// time.
    /// </summary>
    bool IsInTime(NewFeed feed)
    {
        if (CurrentServerTime.Instance.now() < feed.start_date) { return false; }
        if (CurrentServerTime.Instance.now() > feed.end_date) { return false; }
        return true;
    }

    /// <summary>
    /// Counts unread, in-window, targeted feeds of any type, while WhatIsNew takes type 0 only, so
    /// this can be true while WhatIsNew returns null.
    /// </summary>
    public bool AnyNews()
    {
        if (feeds == null || !feedsDownloaded) return false;

        int count = (from f in feeds.Values
                     where (IsInTime(f)) && (PlayerProfile.Instance.data.last_feed < f.start_date) && (IsTarget(f))
                     select f).Count();

        return count >= 1;
    }

    /// <summary>
    /// Every non-empty restriction must match: the uid list must hold the user code; a clan list
    /// needs the player to have a clan and its id listed; payers text starting with yes or no
    /// requires or excludes a purchase; countries and ranks must hold the country field and the
    /// rank as text. hasClan is checked before the clan id is read.
    /// </summary>
    bool IsTarget(NewFeed feed)
    {
        if (feed.uids.Count != 0 && !feed.uids.Contains(PlayerProfile.Instance.data.pub.usercode)) return false;
        if (feed.clan_id.Count != 0 && !Model.Clans.hasClan(PlayerProfile.Instance.data.pub)) return false;
        if (feed.clan_id.Count != 0 && !feed.clan_id.Contains(PlayerProfile.Instance.data.pub.clan.id)) return false;
        if (!string.IsNullOrEmpty(feed.payers))
        {
            if (feed.payers.StartsWith("yes") && !PlayerProfile.Instance.data.has_purchased) return false;
            if (feed.payers.StartsWith("no") && PlayerProfile.Instance.data.has_purchased) return false;
        }
        if (feed.countries.Count != 0 && !feed.countries.Contains(country)) return false;
        if (feed.ranks.Count != 0 && !feed.ranks.Contains(PlayerProfile.Instance.data.pub.rank.ToString())) return false;
        return true;
    }
    #endregion

    #region Get country code by location
    /// <summary>
    /// Queries an IP geolocation service and, on success, replaces country with its code in
    /// lowercase; a request error or an unexpected JSON shape leaves the profile flag in place.
    /// </summary>
    IEnumerator GetCodeByLocation()
    {
        WWW www = new WWW("http://geoip.nekudo.com/api");
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            try
            {
                Dictionary<string, object> dict = Json.Deserialize(www.text) as Dictionary<string, object>;
                Dictionary<string, object> country = dict["country"] as Dictionary<string, object>;
                this.country = country["code"].ToString().ToLower();

            }
            catch (Exception)
            {
            }
        }
    }
    #endregion
}
