/*
 * Starts fights from the client. Launch, LaunchAgainstBot and LaunchOnRoom each subscribe a
 * handler to ClientSession.OnMessage and send "ProfileFlush". Each handler unsubscribes when the
 * "ProfileFlush" reply arrives and then goes on. Launch either fights a bot or starts a
 * MatchMakingClient search that Update polls, while PresentBot offers or starts a bot fight after
 * the rank's timeout. Every path ends in LaunchFight, which hands the room, team and battle config
 * to PhotonGameClient and loads a flow scene.
 */
using UnityEngine;
using System.Collections;
using Common;
using Lanes;
using ServiceMessages;
using InGame.Utils;
using System;
using System.Collections.Generic;
using GameObject = UnityEngine.GameObject;
using UnityEngine.SceneManagement;

public class FightLauncher : MonoBehaviour
{
    /// <summary>
    /// Set while a matchmaking search runs and cleared on close or cancel. Update does nothing
    /// while it is null, and Cancel and PlayWithBot expect it to be set.
    /// </summary>
    private MatchMakingClient matchMakingClient;
    public GameObject buttonsContainer;
    public GameObject errorContainer;

    class RoomConfig
    {
        public string roomId;
        public string teamId;
        public BattleConfig battleConfig;

        public bool againstBot;
    }

    /// <summary>
    /// Static so that LaunchOnRoom, OnMsgPlayOnRoom and the battleConfig property can share it.
    /// Only LaunchOnRoom assigns it, so battleConfig stays null until that has been called.
    /// </summary>
    private static RoomConfig roomConfig;

    void Awake()
    {
        errorContainer.SetActive(false);
        buttonsContainer.SetActive(false);
    }

    // Launchs a quick match in a random room
    public void Launch()
    {
        errorContainer.SetActive(false);
        buttonsContainer.SetActive(false);
        PlayTweens.ResetTweens(buttonsContainer, (int)PlayTweenJob.AppearNoPlayersFound);
        
        // The handler is attached before sending so the reply is caught. It removes itself when
        // the reply arrives, so each launch acts on one response.
        ClientSession.instance.OnMessage += OnMsgConnectToMatchMaking;
        ClientSession.instance.Send("ProfileFlush");
    }

    public static void LaunchAgainstBot()
    {
        ClientSession.instance.OnMessage += OnMsgPlayAgainstBot;
        ClientSession.instance.Send("ProfileFlush");
    }

    public static BattleConfig battleConfig
    {
        get { return roomConfig == null ? null : roomConfig.battleConfig; }
    }

    /// <summary>
    /// True in ClanBoss mode, or when spectating a battle whose scene is in the "Boss" group. The
    /// spectator check needs a battleConfig from LaunchOnRoom.
    /// </summary>
    public static bool IsClanBossBattle
    {
        get
        {
            if (GameManager.NextGameMode == Common.EGameMode.ClanBoss)
                return true;
            if (GameManager.NextGameMode == Common.EGameMode.Spectator && battleConfig != null)
            {
                var level = Lanes.Content.Parser.scenes[battleConfig.sceneId];
                if (level.group == "Boss")
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Same test as IsClanBossBattle, for Tournament mode and the "Tournament" scene group.
    /// </summary>
    public static bool IsTournament
    {
        get
        {
            if (GameManager.NextGameMode == Common.EGameMode.Tournament)
                return true;
            if (GameManager.NextGameMode == Common.EGameMode.Spectator && battleConfig != null)
            {
                var level = Lanes.Content.Parser.scenes[battleConfig.sceneId];
                if (level.group == "Tournament")
                    return true;
            }
            return false;
        }
    }

    // Joins a specific room
    public static void LaunchOnRoom(string roomId, string teamId, BattleConfig battleConfig, bool againstBot = false)
    {
        roomConfig = new RoomConfig() { roomId = roomId, teamId = teamId, battleConfig = battleConfig, againstBot = againstBot };

        ClientSession.instance.OnMessage += OnMsgPlayOnRoom;
        ClientSession.instance.Send("ProfileFlush");
    }

    public static MetaContentParser.LevelData GetRoomConfigScene()
    {
        return null;
    }

    public void OnButtonCloseError()
    {
        errorContainer.SetActive(false);
        buttonsContainer.SetActive(false);
        this.gameObject.SetActive(false);
        matchMakingClient = null;
    }
    void OnMsgConnectToMatchMaking(Message m)
    {
        if (m.Type == "ProfileFlush")
        {
            PlayerProfile i = PlayerProfile.Instance;

            ClientSession.instance.OnMessage -= OnMsgConnectToMatchMaking;

            // The bot path fights at once during the tutorial and otherwise waits a random 1.5 to
            // 3 seconds first. No matchmaking client is created here, so Update stays idle.
            if (Bot.ShouldFightAgainstVictimBot(i.data, Content.Parser))
            {
                if (Tutorial.Running)
                    PlayAgainstBot();
                else
                    StartCoroutine(FakeMatchMakingTime()); 
            }
            else
            {
                // PresentBot runs alongside the search and acts after the rank's matchmaking
                // timeout, unless this object is deactivated first, which stops its coroutines.
                StartCoroutine( PresentBot() );

                // AddMissingComponent reuses a MatchMakingClient that is already on this object
                // instead of adding another.
                matchMakingClient = NGUITools.AddMissingComponent<MatchMakingClient>(this.gameObject);
                matchMakingClient.Connect(OnTrackResult);

                TrackingClient.trackCustomEvent("search_opponent", Tracking.Parameters(
                   "mode_id", GameManager.NextGameMode.ToString(),
                   "user_level", Model.Profile.GetLevel(i.data, Content.Parser).ToString(),
                   "elo", i.data.pub.elo.ToString(),
                   "current_rank", i.data.pub.rank.ToString()));

                TrackingClient.trackEvent("searchOpponent", Tracking.Params(
                    "modeID", GameManager.NextGameMode.ToString()
                ));
            }
            
        }
    }

    IEnumerator FakeMatchMakingTime()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3.0f));
        PlayAgainstBot(); 
    }

    static void OnMsgPlayAgainstBot(Message m)
    {
        if (m.Type == "ProfileFlush")
        {
            ClientSession.instance.OnMessage -= OnMsgPlayAgainstBot;
            PlayAgainstBot();
        }

    }

    static void OnMsgPlayOnRoom(Message m)
    {
        if (m.Type == "ProfileFlush")
        {
            ClientSession.instance.OnMessage -= OnMsgPlayOnRoom;
            LaunchFight(roomConfig.roomId, roomConfig.teamId, roomConfig.battleConfig, roomConfig.againstBot);
        }

    }

    static void PlayAgainstBot()
    {
        BattleConfig config = BattleConfigurator.CreateConfig(PlayerProfile.Instance.data.AsSingleElement(), Lanes.Content.Parser);
        
        // Bot fights use a private room name and no team id.
        LaunchFight(PrivateRoomName(), string.Empty, config, true);
    }

    public static string PrivateRoomName()
    {
        // The player id joined with the current time in binary form, so the name changes from
        // launch to launch as the clock moves.
        return PlayerProfile.Instance.data.pub.id + "@" + DateTime.Now.ToBinary();
    }

    public void Update()
    {
        if (matchMakingClient == null)
            return;

        // On error the client is disconnected, the error panel is shown and this object is
        // deactivated, which also stops a pending PresentBot.
        if (matchMakingClient.IsError)
        {
            matchMakingClient.Disconnect();
            errorContainer.SetActive(true);
            buttonsContainer.SetActive(false);			
			this.gameObject.SetActive(false);
            return;
        }
        // The no-players buttons are visible only while the client is connected.
        if (matchMakingClient != null)
            buttonsContainer.SetActive(matchMakingClient.IsConnected);
    }

    public void Cancel()
    {
        // Cancel acts only in the connected or the disconnected state and ignores any other.
        if (!matchMakingClient.IsConnected && !matchMakingClient.IsDisconnected)
            return;

        if (matchMakingClient.IsConnected)
            matchMakingClient.Disconnect();

        PlayerProfile p = PlayerProfile.Instance;

        TrackingClient.trackCustomEvent("cancel_queue", Tracking.Parameters(
            "mode_id", GameManager.NextGameMode.ToString(),
            "time_on_queue", matchMakingClient.TimeElapsed().ToString(),
            "elo", p.data.pub.elo.ToString(),
            "current_rank", p.data.pub.rank.ToString()));

        TrackingClient.trackEvent("searchCancel", Tracking.Params(
            "modeID", GameManager.NextGameMode.ToString(),
            "mmTime", matchMakingClient.TimeElapsed()
        ));


        // Deactivating stops PresentBot, so a cancelled search does not turn into a bot fight
        // afterwards.
        this.gameObject.SetActive(false);

        matchMakingClient = null;
    }
    public void PlayWithBot()
    {
        if (!matchMakingClient.IsConnected)
            return;

        matchMakingClient.Disconnect();


        TrackingClient.trackEvent("searchFail", Tracking.Params(
            "modeID", GameManager.NextGameMode.ToString(),
            "mmTime", matchMakingClient.TimeElapsed()
        ));

        // The bot fight goes through LaunchAgainstBot, so it waits for another "ProfileFlush"
        // reply before launching.
        LaunchAgainstBot();
    }

    void OnTrackResult(string roomId)
    {
        // An empty or null room id is reported as a failed match.
        TrackingClient.trackCustomEvent("matchmaking_result", Tracking.Parameters(
                "success", !string.IsNullOrEmpty(roomId) ? bool.TrueString : bool.FalseString,
                "room_id", roomId,
                "mode_id", GameManager.NextGameMode.ToString(),
                "time_on_queue", matchMakingClient.TimeElapsed().ToString()));

        TrackingClient.trackEvent("searchSuccess", Tracking.Params(
            "battleID", roomId,
            "mmTime", matchMakingClient.TimeElapsed()
        ));
    }

    static void LaunchFight(string roomId, string teamId, BattleConfig config, bool againstBot = false)
    {
        if (FriendsManager.Instance)
        {
            FriendsManager.Instance.SetBusy();
        }

        Messenger.Broadcast(MessengerEventsEnum.LAUNCH_FIGHT);
        
        // The room, team and config are stored on PhotonGameClient before either scene is loaded.
        GameManager.PlayAgainstBot = againstBot;
        PhotonGameClient.RoomId = roomId;
        PhotonGameClient.TeamId = teamId;
        PhotonGameClient.BattleConfig = config;

        bool isCampaignTutorialActive = Content.Parser.Globals.GetInt("CAMPAIGN_MINI_TUTORIALS", 0) == 1;

        // The tutorial lookup uses config.campaignBattle as a key, so campaignPVE must hold an
        // entry for it in every fight, not only in campaign fights.
        string campaignTutorial = Content.Parser.campaignPVE[config.campaignBattle.ToString()].tutorial;

        // The tutorial flow is used only when CAMPAIGN_MINI_TUTORIALS is 1 and the entry names a
        // tutorial. A name of "none" or an empty name falls through to GameFlow.
        if (campaignTutorial != "none" && !string.IsNullOrEmpty(campaignTutorial) && isCampaignTutorialActive != false)
        {
            GameFlowCampaignTutorial.campaign = campaignTutorial;
            GameFlowCampaignTutorial.NextScene = Content.Parser.scenes[config.sceneId].scene;
            SceneManager.LoadScene("GameFlowCampaignTutorial");
        }
        else
        {
            GameFlow.NextScene = Content.Parser.scenes[config.sceneId].scene;
            
            Debug.Log(string.Format("Launching fight on level {0}({1}). RoomId={2}", config.sceneId, GameFlow.NextScene, roomId, teamId));
            SceneManager.LoadScene("GameFlow");
        }
    }
        
    IEnumerator PresentBot()
    {
        // Waits the matchmaking_timeout of the player's current rank, in seconds.
        yield return new WaitForSeconds((float)Content.Ranks[PlayerProfile.Instance.data.pub.rank.ToString()].matchmaking_timeout);
        
		var contentHasKey = Content.Parser.Globals.ContainsKey("ACTIVATE_POPUP_NOPLAYERS");
		// The prompt is shown when ACTIVATE_POPUP_NOPLAYERS is absent or equals 1. Any other
		// value, say 0, skips the prompt and goes straight to a bot fight.
		var showPopup = !contentHasKey || Content.Parser.Globals.GetInt("ACTIVATE_POPUP_NOPLAYERS") == 1;

		if(showPopup)
		{
	        PlayTweens.ResetAndPlay(buttonsContainer, (int)PlayTweenJob.AppearNoPlayersFound);
        }
        else
        {
            PlayWithBot();
        }
    }
		
}
