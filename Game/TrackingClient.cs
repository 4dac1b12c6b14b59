/*
 * A single persistent Unity component collects game analytics and passes them to a Tracking
 * object. When the player profile exists, InitTracking waits for content and the profile, builds
 * Tracking from global flags in timed stages, and then calls TrackStartSession. TrackStartSession
 * waits for friends data once the tutorial battles are done, looks up the country over HTTP, and
 * sends the start-session events. Until that point, the static track* calls hold their events in
 * two static queues, which the session coroutine flushes afterward. Most helpers read the live
 * profile and content to build one dictionary for the custom event and a second one passed as
 * unity_parameters.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Lanes;
using Model;
using ServiceMessages;
using System.Linq;
using Token = ServiceMessages.Token;

public class TrackingClient : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. The static entry points dereference it, so calling them before any
    /// instance has woken throws a NullReferenceException.
    /// </summary>
    public static TrackingClient instance = null;

    /// <summary>
    /// Stays null until InitTracking creates it. OnApplicationPause and FriendsRefresh do nothing
    /// while it is null.
    /// </summary>
    private static Tracking Tracking;

    /// <summary>
    /// Set by trackTimedCustomEventImpl and cleared by OnMsgServerTime. The coroutine polls it once
    /// per frame.
    /// </summary>
    private bool waitingForServerTime = false;

    /// <summary>
    /// Holds the time parsed from the most recent QuestsNow reply. buildParams receives it.
    /// </summary>
    private DateTime serverTime;

    /// <summary>
    /// Read once at session start. When it is true, a "nyicris" flag is added and the property is
    /// reset to false.
    /// </summary>
    public bool battleInterrupted { get;set; }

    /// <summary>
    /// Country code from the last lookup, or "A1" when that lookup failed. AddCommonParameters adds
    /// it as userCountry.
    /// </summary>
    private static string UserCountry = null;

    /// <summary>
    /// Keeps InitTracking to a single start, even though ProfileLoaded runs from Start and again on
    /// every PROFILE_LOADED message.
    /// </summary>
    private bool isInitialized = false;

    /// <summary>
    /// Counts each Unity error or exception by its stack trace, cut to at most 512 characters.
    /// </summary>
    private Dictionary<string, int> errorsCount = new Dictionary<string, int>();

    public static string Platform { get; private set; }

    /// <summary>
    /// Goes up by one each time TrackStartSession launches the session coroutine.
    /// </summary>
    public int SessionCount {get; private set; }

    /// <summary>
    /// Stays true while a start-session request waits for friends to load, so that FriendsRefresh
    /// knows to retry it.
    /// </summary>
    private bool trackingStartSession = false;

    /// <summary>
    /// Only the first session of the process reports the push-notification launch type. Later
    /// sessions report "default".
    /// </summary>
    private bool firstStartSession = true;

    /// <summary>
    /// A custom event held until tracking starts. It keeps both the main and the unity parameter
    /// dictionaries.
    /// </summary>
    public class TrackingEvent
    {
        public string type;
        public Dictionary<string, string> parameters;
        public Dictionary<string, string> unity_parameters;
    }

    /// <summary>
    /// A named event held until tracking starts. includeCommon defers adding the common profile
    /// fields until the event is flushed.
    /// </summary>
    public class PendingEvent
    {
        public string name;
        public Dictionary<string, object> parameters;
        public bool includeCommon;
    }

    /// <summary>
    /// These are static lists, filled by trackCustomEvent and trackEvent before tracking starts and
    /// emptied by TrackStartSessionCoroutine.
    /// </summary>
    private static List<TrackingEvent> eventsQueue = new List<TrackingEvent>();
    private static List<PendingEvent> pendingEvents = new List<PendingEvent>();

    /// <summary>
    /// Becomes true inside the session coroutine, just before the session events go out. From then
    /// on, events are sent directly instead of being queued.
    /// </summary>
    private bool isTrackingStarted = false;

    /// <summary>
    /// Snapshot of the profile data taken in InitTracking. AddCommonParameters falls back to it
    /// when the live data is null.
    /// </summary>
    private PlayerProfileData profile;

    /// <summary>
    /// Keeps the first instance and destroys any later duplicate. The instance that survives
    /// persists across scene loads, hooks the Unity log and records the platform name.
    /// </summary>
    private void Awake()
    {
        if(instance != null)
        {
            // A duplicate destroys its whole GameObject and skips the rest of Awake, so it never
            // subscribes to logs or messages.
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            SessionCount = 0;

            // From here on, every Unity log message passes through handleUnityLog.
            Application.logMessageReceived += handleUnityLog;

            if(Application.platform == RuntimePlatform.Android)
            {
                Platform = "android";
            }
            else if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Platform = "ios";
            }
            else
            {
                Platform = "other";
            }
        }
    }

    /// <summary>
    /// Checks the profile at once, in case it finished loading before these listeners were added,
    /// and then subscribes for later loads.
    /// </summary>
    private void Start()
    {
        ProfileLoaded();
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, FriendsRefresh);
        Messenger<string>.AddListener(MessengerEventsEnum.TUTORIAL_COMPLETED, TutorialCompleted);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);        
        Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, FriendsRefresh);    
        Messenger<string>.RemoveListener(MessengerEventsEnum.TUTORIAL_COMPLETED, TutorialCompleted);
    }

    /// <summary>
    /// On resume, reports a load event if Tracking already exists. The pause branch does nothing.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if(!pause)
        {
            //start session
            if(Tracking != null)
            {
                Tracking.trackLoadEvent();
            }
        }
        else
        {
            //pause session
            
        }
    }

    /// <summary>
    /// Starts initialization only once the profile data is non-null. The flag is set right after
    /// StartCoroutine, so repeated PROFILE_LOADED messages never start a second InitTracking.
    /// </summary>
    private void ProfileLoaded()
    {
        if (!isInitialized && PlayerProfile.Instance.data != null)
        {
            StartCoroutine(InitTracking());
            isInitialized = true;
        }
    }

    /// <summary>
    /// Only Error and Exception entries are counted. When Globals is loaded and
    /// OMNIATA_TRACK_ERRORS is 0 or less, the entry is ignored. When Globals is null, the entry is
    /// counted.
    /// </summary>
    private void handleUnityLog(string logString, string stackTrace, LogType type)
    {
        if(type == LogType.Exception || type == LogType.Error)
        {
            if (Lanes.Content.Globals != null)
            {
                if (Lanes.Content.Globals.GetInt("OMNIATA_TRACK_ERRORS") <= 0)
                    return;
            }

            // For example, a 2,000-character trace is keyed by its first 512 characters, so all
            // traces sharing that prefix share one counter.
            string stackTraceToLog = stackTrace.Length <= 512 ? stackTrace : stackTrace.Substring(0, 512);

            if (!errorsCount.ContainsKey(stackTraceToLog))
                errorsCount.Add(stackTraceToLog, 0);
          
            errorsCount[stackTraceToLog]++;
        }
    }

    /// <summary>
    /// Joins every entry into one "key: value" line per pair and posts them as a single "body" form
    /// field. The coroutine ends once the request completes.
    /// </summary>
    private IEnumerator SendToOurServer(Dictionary<string, string> dic)
    {
        WWWForm form = new WWWForm ();
        string body = string.Empty;
    
        foreach (KeyValuePair<string, string> kv in dic)
        {
            body = body + kv.Key + ": " + kv.Value + "\n";
        }
    
        form.AddField ("body", body);

        WWW www = new WWW ("http://errors.example:81/error", form);
        
        yield return www;
    }

    /// <summary>
    /// Retries a start-session that TrackStartSession deferred while friends were still loading.
    /// </summary>
    private void FriendsRefresh()
    {
        if(Tracking != null && trackingStartSession)
        {
            TrackStartSession();
        }
    }

    /// <summary>
    /// Among the tutorial ids, only "CongratsEndTutorial" is reported.
    /// </summary>
    void TutorialCompleted(string tutorialId)
    {
        if (tutorialId == "CongratsEndTutorial")
        {
            Tracking.trackTutorialComplete(tutorialId);
        }
    }

    /// <summary>
    /// Waits frame by frame for the content download and the profile, because the enable flags come
    /// from Globals and the player id comes from the profile. It then runs Initialize,
    /// InitializeLoad and InitializeAlias half a second apart before starting the session.
    /// </summary>
    private IEnumerator InitTracking()
    {
        while(!Lanes.Content.Downloaded)
        {
            yield return null;
        }

        while(!PlayerProfile.IsLoaded)
        {
            yield return null;
        }
        profile = PlayerProfile.Instance.data;

        Debug.Log("TrackingClient.ProfileLoaded : initializing...");
        Tracking = new Tracking();
        // Each flag is on only when its global equals exactly 1. Any other value, such as 0 or 2,
        // turns it off.
        Tracking.OmniataEnabled = (Lanes.Content.Parser.Globals.GetInt("OMNIATA_ENABLED") == 1);
        Tracking.AppsFlyerEnabled = (Lanes.Content.Parser.Globals.GetInt("APPSFLYER_ENABLED") == 1);
        Tracking.DeltaDNAEnabled = (Lanes.Content.Parser.Globals.GetInt("DELTADNA_ENABLED") == 1);
        Tracking.Initialize(PlayerProfile.Instance.data.pub.id);
        
        yield return new WaitForSeconds(0.5f);
        Tracking.InitializeLoad();
        
        yield return new WaitForSeconds(0.5f);
        Tracking.InitializeAlias();

        TrackStartSession();
    }

    /// <summary>
    /// Returns true when Tutorial.Instance tests false, or when the "ThirdBattle" tutorial is
    /// completed.
    /// </summary>
    private bool FinishedTutorialBattles()
    {
        return !Tutorial.Instance || Tutorial.Instance.IsTutorialCompleted("ThirdBattle");
    }

    /// <summary>
    /// During the tutorial battles, friends are not waited for. After them, the session starts only
    /// once FriendsManager reports friends loaded. Otherwise trackingStartSession stays true, and
    /// the next FRIENDS_REFRESH calls this method again.
    /// </summary>
    public void TrackStartSession()
    {
        trackingStartSession = true;
        bool friendsLoaded;
        if (FinishedTutorialBattles() == false)
        {
            friendsLoaded = true;
        }
        else
        {
            friendsLoaded = FriendsManager.Instance != null && FriendsManager.Instance.FriendsLoaded;
        }
       
        if(friendsLoaded)
        {
            trackingStartSession = false;
            StartCoroutine(TrackStartSessionCoroutine());
            // SessionCount counts launched coroutines, not sessions whose events were actually
            // sent.
            ++SessionCount;
        }
    }

    /// <summary>
    /// Looks up the country, builds three session payloads from the profile snapshot and sends
    /// them. It then flushes both queues.
    /// </summary>
    private IEnumerator TrackStartSessionCoroutine()
    {
        // "A1" is kept when the request fails or the JSON has no country.code entry.
        string country_code = "A1";

            WWW www = new WWW ("http://geoip.nekudo.com/api");
            
            yield return www;
            
            if (string.IsNullOrEmpty (www.error))
            {
                Dictionary<string, object> dict = Lanes.MiniJSON.Json.Deserialize (www.text) as Dictionary<string, object>;
                
                if (dict != null && dict.ContainsKey ("country"))
                {
                    Dictionary<string, object> country = dict ["country"] as Dictionary<string, object>;
                    
                    if (country != null && country.ContainsKey ("code"))
                    {
                        country_code = country["code"].ToString();
                    }
                }
            }
            
            UserCountry = country_code;

        if(profile == null)
        {
            // Without a profile snapshot, isTrackingStarted stays false, so later events keep
            // going to the queues.
            yield break;
        }

        int level = Model.Profile.GetLevel(profile, Lanes.Content.Parser);

        int friendsCount = 0;
        if (FriendsManager.Instance != null && FriendsManager.Instance.FriendsLoaded)
        {
            friendsCount = FriendsManager.Instance.Friends.Count;
        }

        // For example, the first session might report the launch type from the push client, while
        // every later session in the same process reports "default".
        string notificationType = PushNotificationClient.Instance != null && firstStartSession ? PushNotificationClient.Instance.LaunchType : "default";
        bool notificationActive = PushNotificationClient.Instance != null && PushNotificationClient.Instance.HasDeviceToken;
        firstStartSession = false;

        // Set before the sends below, so the trackEvent call further down goes straight to
        // Tracking and gets the common parameters.
        isTrackingStarted = true;
        
        // Arguments alternate between key and value. Boolean fields are written as "True" or
        // "False", and last_spent_date is "never" for players who have not purchased.
        Dictionary<string, string> parameters = Tracking.Parameters("om_platform", Platform, "country_code", country_code,
                                                                    "user_level", level.ToString(),
                                                                    "friends_count", friendsCount.ToString(),
                                                                    "current_rank", profile.pub.rank.ToString(),
                                                                    "elo", profile.pub.elo.ToString(),
                                                                    "session_number", profile.numSessions.ToString(),
                                                                    "characters_unlocked", Enumerable.Count(profile.units, o => o.level > 0).ToString(),
                                                                    "is_spender", profile.has_purchased == false ? bool.FalseString : bool.TrueString,
                                                                    "last_spent_date", profile.has_purchased == false ? "never" : profile.last_purchase.ToString(),
                                                                    "currency_gems", profile.gems.ToString(),
                                                                    "currency_tokens", Enumerable.Sum(profile.tokens, o => o.quantity).ToString(),
                                                                    "currency_materials", Enumerable.Sum(profile.materials, o => o.quantity).ToString(),
                                                                    "currency_clancoins", Enumerable.Sum(profile.clanCoins, o => o.value).ToString(),
                                                                    "unlock_preset", profile.unlock_preset.ToString(),
                                                                    "notification_type", notificationType,
                                                                    "notification_active", notificationActive == false ? bool.FalseString : bool.TrueString);


        // The interruption flag is consumed here, so it is reported by one session only.
        if(battleInterrupted)
        {
            battleInterrupted = false;
            parameters.Add("nyicris", bool.TrueString);
        }

        // clan_id is present only for players in a clan. The startSession event below sends an
        // empty clanID instead.
        if (profile.pub.clan != null)
            parameters.Add("clan_id", profile.pub.clan.id);
        
        // This copy leaves out friends_count, currency_clancoins, the notification fields, clan_id
        // and nyicris.
        Dictionary<string, string> unity_parameters = Tracking.Parameters("om_platform", Platform, "country_code", country_code,
                                                                          "user_level", level.ToString(),
                                                                          "current_rank", profile.pub.rank.ToString(),
                                                                          "elo", profile.pub.elo.ToString(),
                                                                          "session_number", profile.numSessions.ToString(),
                                                                          "characters_unlocked", Enumerable.Count(profile.units, o => o.level > 0).ToString(),
                                                                          "is_spender", profile.has_purchased == false ? bool.FalseString : bool.TrueString,
                                                                          "last_spent_date", profile.has_purchased == false ? "never" : profile.last_purchase.ToString(),
                                                                          "currency_gems", profile.gems.ToString(),
                                                                          "currency_tokens", Enumerable.Sum(profile.tokens, o => o.quantity).ToString(),
                                                                          "currency_materials", Enumerable.Sum(profile.materials, o => o.quantity).ToString(),
                                                                          "unlock_preset", profile.unlock_preset.ToString());

        Tracking.trackCustomEvent("start_session", parameters, unity_parameters);
        Tracking.trackStartSession();

        // For non-spenders, lastSpentDate is DateTime.MinValue rather than the "never" string used
        // above.
        trackEvent("startSession", Tracking.Params("currentRank", profile.pub.rank,
                                                    "lastSpentDate", profile.has_purchased == false ? DateTime.MinValue : profile.last_purchase,
                                                    "currencyGems", profile.gems,
                                                    "currencyTokens", Enumerable.Sum(profile.tokens, o => o.quantity),
                                                    "currencyMaterials", Enumerable.Sum(profile.materials, o => o.quantity),
                                                    "currencyCoinEpic", Enumerable.Sum(profile.clanCoins, o => o.value),
                                                    "clanID", profile.pub.clan == null ? string.Empty : profile.pub.clan.id,
                                                    "notificationType", notificationType,
                                                    "notificationActive", notificationActive,
                                                    "friendsCount", friendsCount,
                                                    "unlockPreset", profile.unlock_preset), true);


        // The shared list is copied and cleared before the loop, because the loop yields. Since
        // isTrackingStarted is already true, calls made during the loop send directly instead of
        // adding here. Queued events go out one per second, so three events take about three
        // seconds.
        if(eventsQueue.Count > 0)
        {            
            List<TrackingEvent> eventsQueueCopy = new List<TrackingEvent>(eventsQueue);
            eventsQueue.Clear();

            foreach(TrackingEvent ev in eventsQueueCopy)
            {
                yield return new WaitForSeconds(1.0f);
                Tracking.trackCustomEvent(ev.type, ev.parameters, ev.unity_parameters);
            }
        }

        if(pendingEvents.Count > 0)
        {
            List<PendingEvent> pendingEventsCopy = new List<PendingEvent>(pendingEvents);
            pendingEvents.Clear();

            foreach(PendingEvent ev in pendingEventsCopy)
            {
                // Common parameters are added at flush time, so they reflect the profile at
                // session start rather than when the event was queued.
                if(ev.includeCommon)
                    AddCommonParameters(ev.parameters);

                Tracking.trackEvent(ev.name, ev.parameters);
            }
        }
    }

    // ===============
    // CUSTOM EVENTS
    // ===============

    static public void trackCustomEvent(string eventType, Dictionary<string, string> parameters, Dictionary<string, string> unity_parameters = null)
    {
        // Before tracking starts, the caller's dictionaries are queued by reference. Any later
        // change the caller makes to them appears in the sent event.
        if(instance.isTrackingStarted)
        {
            Tracking.trackCustomEvent(eventType, parameters, unity_parameters);
        }
        else
        {
            eventsQueue.Add(new TrackingEvent() { type = eventType, parameters = parameters, unity_parameters = unity_parameters});
        }
    }

    static public void trackCustomEvent(string eventType, string key, string value)
    {
        // Before tracking starts, the pair is wrapped in a one-entry dictionary and queued through
        // the other overload, with no unity_parameters.
        if (instance.isTrackingStarted)
        {
            Tracking.trackCustomEvent(eventType, key, value);
        }
        else
        {
            trackCustomEvent(eventType, Tracking.Parameters(key, value));
        }
    }

    static public void trackRevenueEvent(double total, string currency_code, Dictionary<string, string> parameters = null)
    {
        // Revenue events are not queued. Before tracking starts, they are dropped.
        if (instance.isTrackingStarted)
        {
            Tracking.trackRevenueEvent(total, currency_code, parameters);
        }
    }

    static public void trackClick(string actionId, string currentScreen)
    {                
        // user_level is an empty string while the profile is not loaded.
        Dictionary<string, string> parameters = Tracking.Parameters("action_id", actionId,
                                                                    "current_screen", currentScreen,
                                                                    "user_level", PlayerProfile.IsLoaded == false ? string.Empty : Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString()); 

        Dictionary<string, string> unity_parameters = Tracking.Parameters("action_id", actionId,
                                                                          "current_screen", currentScreen,
                                                                          "user_level", PlayerProfile.IsLoaded == false ? string.Empty : Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString());
        
        trackCustomEvent("click_on", parameters, unity_parameters);
    }

    // ========
    // EVENTS
    // ========

    static public void trackEvent(string eventName, Dictionary<string, object> parameters, bool includeCommon = true)
    {
        // Common fields are added to the caller's own dictionary. If the caller already used a
        // common key such as "elo", Dictionary.Add throws an ArgumentException.
        if(instance.isTrackingStarted)
        {
            if(includeCommon)
                AddCommonParameters(parameters);

            Tracking.trackEvent(eventName, parameters);
        }
        else
        {
            pendingEvents.Add(new PendingEvent() { name = eventName, parameters = parameters, includeCommon = includeCommon});
        }
    }

    static private void AddCommonParameters(Dictionary<string, object> parameters)
    {
        // Returns early only when the live profile is not loaded and no snapshot exists either. In
        // that case the event goes out without common fields.
        if(!PlayerProfile.IsLoaded && instance.profile == null)
        {
            Debug.LogWarning("TrackingClient.AddCommonParameters : profile not loaded! profile=" + instance.profile);
            return;
        }

        // Live profile data is preferred. The snapshot from InitTracking is used only when the
        // live data is null.
        PlayerProfileData profile = PlayerProfile.Instance.data == null ? instance.profile : PlayerProfile.Instance.data;

        int level = Model.Profile.GetLevel(profile, Lanes.Content.Parser);

        parameters.Add("isSpender", profile.has_purchased);
        parameters.Add("userLevel", level);
        parameters.Add("userCountry", UserCountry);
        parameters.Add("heroCounter", Enumerable.Count(profile.units, o => o.level > 0));
        parameters.Add("sessionCounter", profile.numSessions);
        parameters.Add("battleCounter", profile.numBattles);
        parameters.Add("boxesCounter", profile.gacha_unlocker_throws);
        parameters.Add("elo", profile.pub.elo);
    }

    /// <summary>
    /// click_count counts clicks within one tutorial step. sessions_click is only ever incremented
    /// in this code.
    /// </summary>
    static private int click_count = 0, sessions_click=0;
    static private int tutorial_step = 0;

    /// <summary>
    /// Resets the count when the tutorial step changes. For example, two clicks on step 4 return 1
    /// and 2, and the first click on step 5 returns 1. Without a Tutorial instance it returns 0 and
    /// leaves the counters untouched.
    /// </summary>
    static private int TutorialClickCount()
    {
        if (Tutorial.Instance == null)
            return 0;

        if (tutorial_step != Tutorial.Instance.stepId)
            click_count = 0;
        tutorial_step = Tutorial.Instance.stepId;

        return ++click_count;
    }

    /// <summary>
    /// Both dictionaries hold identical values. step is "0" when there is no Tutorial instance.
    /// </summary>
    static public void trackUIClick(string widget, float x, float y)
    {
        string clickCount = TutorialClickCount().ToString();
        string sessionClicks = (++sessions_click).ToString();

        Dictionary<string, string> parameters = Tracking.Parameters("action_id", "click",
                                                                    "x_coord", x.ToString(),
                                                                    "y_coord", y.ToString(),
                                                                    "step", Tutorial.Instance != null ? Tutorial.Instance.stepId.ToString() : "0",
                                                                    "widget", widget,
                                                                    "click_count", clickCount,
                                                                    "session_clicks", sessionClicks);
        
        Dictionary<string, string> unity_parameters = Tracking.Parameters("action_id", "click",
                                                                          "x_coord", x.ToString(),
                                                                          "y_coord", y.ToString(),
                                                                          "step", Tutorial.Instance != null ? Tutorial.Instance.stepId.ToString() : "0",
                                                                          "widget", widget,
                                                                          "click_count", clickCount,
                                                                          "session_clicks", sessionClicks);

        trackCustomEvent("ui_tracking", parameters, unity_parameters);
    }

    // ===========
    // ECONOMICS
    // ===========

    static public void trackTransaction(string title, string name, string type, DeltaDNA.Product received, DeltaDNA.Product spent,
                                        Dictionary<string, object> extraParams = null)
    {       
        // The transaction object is built even before tracking starts, but it is only used once
        // tracking has started.
        DeltaDNA.Transaction transactionData = new DeltaDNA.Transaction(name, type, received, spent);

        if(instance.isTrackingStarted)
        {
            // For example, title "Shop" and name "Pack" give "Shop - Pack".
            transactionData.AddParam("transactionTitle", title + " - " + name);
            
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // Common fields go in first and extras after, so an extra key that repeats a common
            // key such as "elo" makes Add throw.
            AddCommonParameters(parameters);
            
            if(extraParams != null)
            {
                foreach (KeyValuePair<string, object> kv in extraParams)
                {
                    parameters.Add(kv.Key, kv.Value);
                }
            }

            Tracking.trackTransaction(transactionData, parameters);
        }
    }

    // ==============
    // GET CURRENCY
    // ==============

    static public void trackGetCurrency(string currencyId, int amount, string target, string subTarget = "")
    {
        // Reads the live profile without a null check, so PlayerProfile.Instance.data must already
        // be loaded.
        Dictionary<string, string> parameters = new Dictionary<string, string>() {
                        {"target_id", target}, {"target_sub_id", subTarget}, {"user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString()},
                        {"currency_id", currencyId}, {"currency_count", amount.ToString()}, {"is_spender", PlayerProfile.Instance.data.has_purchased == false ? bool.FalseString : bool.TrueString}
        };

        Dictionary<string, string> unity_parameters = new Dictionary<string, string>() {
                        {"target_id", target}, {"target_sub_id", subTarget}, {"user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString()},
                        {"currency_id", currencyId}, {"currency_count", amount.ToString()}, {"is_spender", PlayerProfile.Instance.data.has_purchased == false ? bool.FalseString : bool.TrueString}
        };

        trackCustomEvent("get_currency", parameters, unity_parameters);
    }

    /// <summary>
    /// Maps the access level to a lowercase name. An enum value outside the three cases leaves
    /// clan_type empty. actionID itself becomes the custom event type, and a clanAction event is
    /// also sent.
    /// </summary>
    static public void trackClans(string actionID, string clanID, Model.Clans.Access clanType, int current_members, int maxCapacity, string clan_role = "")
    {
        string type = string.Empty;
        
        switch (clanType)
        {
            case Model.Clans.Access.PUBLIC:
                type = "public";
                break;
            
            case Model.Clans.Access.PRIVATE:
                type = "private";
                break;
            
            case Model.Clans.Access.HIDDEN:
                type = "hidden";
                break;
        }
        
        Dictionary<string, string> parameters = new Dictionary<string, string>()
        {
            {"clan_id", clanID}, {"clan_type", type}, {"current_members", current_members.ToString()}, {"max_capacity", maxCapacity.ToString()}, {"clan_role", clan_role}
        };

        Dictionary<string, string> unity_parameters = new Dictionary<string, string>()
        {
            {"clan_id", clanID}, {"clan_type", type}, {"current_members", current_members.ToString()}, {"max_capacity", maxCapacity.ToString()}, {"clan_role", clan_role}
        };

        trackCustomEvent(actionID, parameters, unity_parameters);

        trackEvent("clanAction", Tracking.Params("actionID", actionID, "clanID", clanID, "currentMembers", current_members, "maxCapacity", maxCapacity, "clanRole", clan_role), true);
    }

    static public void trackTournament(string actionID, int timeInLobby = 0,
                                                int energyLeft = 0, int usersInLobby = 0,
                                                int tournamentRank = 0)
    {
        // Sent only as a named tournamentAction event, which carries the common profile fields.
        trackEvent("tournamentAction", Tracking.Params("actionID", actionID, "timeInLobby", timeInLobby, "energyLeft", energyLeft, "usersInLobby", usersInLobby), true);
    }

    static public void trackSocial(string networkID, string actionID)
    {
        // Sent only as a named socialShare event, which carries the common profile fields.
        trackEvent("socialShare", Tracking.Params("networkID", networkID, "actionID", actionID), true);
    }

    // ==============
    // SPEND CURRENCY
    // ==============

    static public void trackSpendCurrency(string currencyId, int cost, string category, string target, string subTarget = "")
    {
        // currency_balance is the balance when this runs, as found by FindBalance.
        Dictionary<string, string> parameters = new Dictionary<string, string>() {
                        {"currency_id", currencyId}, {"category_id", category}, {"target_id", target}, {"target_sub_id", subTarget},
                        {"quantity_spent", cost.ToString()}, {"user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString()},
                        {"is_spender", PlayerProfile.Instance.data.has_purchased == false ? bool.FalseString : bool.TrueString},
                        {"currency_balance", FindBalance(currencyId).ToString()}
        };

        Dictionary<string, string> unity_parameters = new Dictionary<string, string>() {
                        {"currency_id", currencyId}, {"category_id", category}, {"target_id", target}, {"target_sub_id", subTarget},
                        {"quantity_spent", cost.ToString()}, {"user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString()},
                        {"is_spender", PlayerProfile.Instance.data.has_purchased == false ? bool.FalseString : bool.TrueString},
                        {"currency_balance", FindBalance(currencyId).ToString()}
        };

        trackCustomEvent("spend_currency", parameters, unity_parameters);
    }

    /// <summary>
    /// "gems" returns the gem count. "token_X" returns the quantity of the token whose id is X. Any
    /// other id, including material ids and unknown tokens, returns 0. For example, "token_gold"
    /// drops its six-character prefix to look up "gold".
    /// </summary>
    static private int FindBalance(string currencyId)
    {
        if(currencyId == "gems")
        {
            return PlayerProfile.Instance.data.gems;
        }
        else if(currencyId.StartsWith("token_"))
        {
            string name = currencyId.Substring("token_".Length);
            Token found = PlayerProfile.Instance.data.tokens.Where(t => t.id == name).FirstOrDefault();
            if(found != null)
            {
                return found.quantity;
            }
        }

        return 0;        
    }

    /// <summary>
    /// time_given is the remaining time truncated to whole seconds, so 90.7 seconds becomes "90".
    /// </summary>
    static public void trackSkipTimer(TimeSpan timeLeft, string category, string target, int cost)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>() {
                        {"user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString()},
                        {"category_id", category}, {"time_given", ((int)timeLeft.TotalSeconds).ToString()},
                        {"quantity_spent", cost.ToString()}, {"target_id", target}
        };
      
        Dictionary<string, string> unity_parameters = new Dictionary<string, string>() {
                        {"user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString()},
                        {"category_id", category}, {"time_given", ((int)timeLeft.TotalSeconds).ToString()},
                        {"quantity_spent", cost.ToString()}, {"target_id", target}
        };

        trackCustomEvent("skip_timer", parameters, unity_parameters);
    }

    /// <summary>
    /// Sends one get_currency event per reward kind, skipping zero quantities, and ignores a null
    /// bundle. Token ids get a "token_" prefix, while materials and clan coins use their own id or
    /// type. Gachas are grouped by type and counted, so three gachas of type "a" report an amount
    /// of 3.
    /// </summary>
    static public void trackReward(Bundle reward, string targetId, string subTargetId)
    {
        if(reward != null)
        {
            foreach(Token token in reward.tokens.Where(token => token.quantity > 0))
            {
                trackGetCurrency("token_" + token.id, token.quantity, targetId, subTargetId);
            }

            foreach(ServiceMessages.Material material in reward.materials.Where(material => material.quantity > 0))
            {
                trackGetCurrency(material.id, material.quantity, targetId, subTargetId);
            }

            foreach(var item in reward.gachas.GroupBy(gacha => gacha.type))
            {
                trackGetCurrency(item.Key, item.Count(), targetId, subTargetId);
            }

            foreach(ClanCoins coin in reward.clanCoins.Where(coin => coin.value > 0))
            {
                trackGetCurrency(coin.type, coin.value, targetId, subTargetId);
            }

            if(reward.xp > 0)
            {
                trackGetCurrency("xp", reward.xp, targetId, subTargetId);
            }

            if(reward.gems > 0)
            {
                trackGetCurrency("gems", reward.gems, targetId, subTargetId);
            }
        }
    }

    /// <summary>
    /// Sends only the main dictionary, with no unity_parameters. character_type comes from the
    /// UnitsData entry for unitId.
    /// </summary>
    static public void trackUnlockUnit(string unitId, string category)
    {
        Dictionary<string, string> parameters = Tracking.Parameters("user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString(),
                                                                    "category_id", category,
                                                                    "character_id", unitId,
                                                                    "character_type", Lanes.Content.UnitsData[unitId].category.ToString(),
                                                                    "is_spender", PlayerProfile.Instance.data.has_purchased == false ? bool.FalseString : bool.TrueString,
                                                                    "characters_unlocked", PlayerProfile.Instance.data.units.Where(o => o.level > 0).Count().ToString());

        trackCustomEvent("unlock_character", parameters);
    }

    /// <summary>
    /// Works like trackReward but only for tokens, materials and gems. Entries with a quantity of
    /// zero or less are skipped, as is a null bundle.
    /// </summary>
    static public void trackCost(Bundle cost, string category, string target_id, string target_subid)
    {
        if(cost == null)
            return;

        foreach(Token token in cost.tokens)
        {
            if(token.quantity > 0)
            {
                trackSpendCurrency("token_" + token.id, token.quantity, category, target_id, target_subid);
            }
        }

        foreach(ServiceMessages.Material material in cost.materials)
        {
            if(material.quantity > 0)
            {
                trackSpendCurrency(material.id, material.quantity, category, target_id, target_subid);
            }
        }

        if(cost.gems > 0)
        {
            trackSpendCurrency("gems", cost.gems, category, target_id, target_subid);
        }
    }

    /// <summary>
    /// The character id and type come from CurrentHero, not from a parameter.
    /// </summary>
    static public void trackLevelUp(int level, string level_up_id)
    {
        Dictionary<string, string> parameters = Tracking.Parameters("user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString(),
                                                                    "character_id", CurrentHero.id,
                                                                    "character_type", Lanes.Content.UnitsData[CurrentHero.id].category.ToString(),
                                                                    "character_level", level.ToString(),
                                                                    "level_up_id", level_up_id);

        Dictionary<string, string> unity_parameters = Tracking.Parameters("user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString(),
                                                                         "character_id", CurrentHero.id,
                                                                         "character_type", Lanes.Content.UnitsData[CurrentHero.id].category.ToString(),
                                                                         "character_level", level.ToString(),
                                                                         "level_up_id", level_up_id);

        trackCustomEvent("character_level_up", parameters, unity_parameters);

        trackEvent("heroUpgrade", Tracking.Params("characterID", CurrentHero.id, "upgradeType", level_up_id, "newLevel", level), true);
    }

    static public void trackArenaUnlocked(string arena_id)
    {
        trackCustomEvent("unlock_arena", Tracking.Parameters("arena_id", arena_id));
    }

    /// <summary>
    /// Here characters_unlocked counts every entry in units, whereas the session event counts only
    /// units with a level above 0. FriendsManager.Instance is dereferenced directly, so it must
    /// exist.
    /// </summary>
    static public void trackPlayerLevelUpXP(Bundle bundle)
    {
        PlayerProfileData profile = PlayerProfile.Instance.data;

        Dictionary<string, string> parameters = new Dictionary<string, string>() {
                        {"user_level", Model.Profile.GetLevel(profile, Lanes.Content.Parser).ToString()}, {"friends_count", FriendsManager.Instance.Friends.Count.ToString()},
                        {"elo", profile.pub.elo.ToString()}, {"characters_unlocked", profile.units.Count.ToString()}, {"is_spender", profile.has_purchased == false ? bool.FalseString : bool.TrueString},
                        {"last_spent_date", profile.has_purchased == false ? "never" : profile.last_purchase.ToString()}
        };

        // Adds the current inventory to the custom event only, not to the levelUp event below.
        instance.AddInventoryItems(parameters);

        trackCustomEvent("player_level_up", parameters);

        // timeSinceLastLevel is always sent as 0. levelUpName is the current level as text.
        trackEvent("levelUp", Tracking.Params("reward", Tracking.RewardFromBundle("player_level_up", bundle),
                                                                        "currencyGems", profile.gems,
                                                                        "currencyTokens", Enumerable.Sum(profile.tokens, o => o.quantity),
                                                                        "currencyMaterials", Enumerable.Sum(profile.materials, o => o.quantity),
                                                                        "currencyCoinEpic", Enumerable.Sum(profile.clanCoins, o => o.value),
                                                                        "timeSinceLastLevel", 0,
                                                                        "friendsCount", FriendsManager.Instance.Friends.Count,
                                                                        "levelUpName", Model.Profile.GetLevel(profile, Lanes.Content.Parser).ToString()), true);
    }

    static public void trackError(string type, string code, string details, string stackTrace = "")
    {
    }

    /// <summary>
    /// Adds each positive token under "token_" plus its id, each positive material under its own
    /// id, and gems when above 0. A material id that matches a key already present makes Add throw.
    /// </summary>
    private void AddInventoryItems(Dictionary<string, string> parameters)
    {
        PlayerProfileData profile = PlayerProfile.Instance.data;

        foreach(Token token in profile.tokens)
        {
            if(token.quantity > 0)
            {
                parameters.Add("token_" + token.id, token.quantity.ToString());
            }
        }

        foreach(ServiceMessages.Material material in profile.materials)
        {
            if(material.quantity > 0)
            {
                parameters.Add(material.id, material.quantity.ToString());
            }
        }

        if(profile.gems > 0)
        {
            parameters.Add("gems", profile.gems.ToString());
        }
    }

	/// <summary>
	/// Runs on the singleton instance, so buildParams receives the server time once the reply
	/// arrives.
	/// </summary>
	public static void trackTimedCustomEvent(string eventType, Func<DateTime, Dictionary<string, string>> buildParams)
	{
		instance.StartCoroutine (instance.trackTimedCustomEventImpl (eventType, buildParams));
	}

	/// <summary>
	/// Subscribes before sending so the reply cannot be missed, then polls once per frame. The
	/// event goes straight to Tracking, bypassing the queues, so Tracking must already exist.
	/// </summary>
	IEnumerator trackTimedCustomEventImpl(string eventType, Func<DateTime, Dictionary<string, string>> buildParams)
	{
		ClientSession.instance.OnMessage += OnMsgServerTime;
		
		ClientSession.instance.Send("QuestsNow");
		
		waitingForServerTime = true;
		while (waitingForServerTime) {
			yield return null;
		}

		Dictionary<string, string> parameters = buildParams(serverTime);

		Tracking.trackCustomEvent(eventType, parameters);
	}
	
	/// <summary>
	/// Ignores every message type other than QuestsNow. The first QuestsNow reply sets the time
	/// from its first string, unsubscribes the handler and releases the waiting coroutine.
	/// </summary>
	public void OnMsgServerTime(ServiceMessages.Message m)
	{
		if (m.Type == "QuestsNow")
		{
			serverTime = Common.StringDate.DateTime(m.GetString(0));
			
			ClientSession.instance.OnMessage -= OnMsgServerTime;
			
			waitingForServerTime = false;
		}
	}
}
