/*
 * Runs one battle on the client. Awake picks a game client, which delivers server messages into a
 * locked queue. FixedUpdate drains that queue and then steps the Common.Simulation once per
 * physics tick, while the game is playing and not paused. Server messages create the simulation
 * (GameStartInfo, then ProcessGameStartInfo), feed it commands stamped with frames, patch or
 * rebuild its state, and end it. Player and bot actions go the other way, as PlayerCommand
 * messages sent through the same client. ConnectView gives simulation objects their views from a
 * preloaded CharacterPool, and start, end, hero and chat analytics go through TrackingClient.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using ServiceMessages;
using Messages;
using CoreGame;
using InGame.Utils;
using Lanes;
using View = InGame.View;
using UnityEngine;
using UnityEngine.Serialization;
using Component = UnityEngine.Component;
using GameObject = UnityEngine.GameObject;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;

/// <summary>
/// There is one instance per scene, exposed through Instance once Awake has run. Other code reads
/// battle state through its getters and sends input through its Deploy, Retreat, Chat and Surrender
/// methods.
/// </summary>
public class GameManager : MonoBehaviour {
    /// <summary>
    /// Selects which units the long range attack fix applies to; longRangeFixRange matters only for
    /// BelowRange.
    /// </summary>
    public enum LongRangeFixType
    {
        None,                   // Long Range Attack fix disabled
        HasProjectile,          // Units with Projectiles are affected by the fix
        BelowRange,             // Units with a range below range2 are affected
        All,                    // All units are affected
    }
    /// <summary>
    /// Selects how much of the common zone the long range attack fix treats as common zone.
    /// </summary>
    public enum LongRangeFixCommonZone
    {
        Nothing,
        All,
        AllButInvokerStrip,
    }
    /// <summary>
    /// Factor passed to PreloadFromPowerup for the units an active powerup spawns, so each of them
    /// gets twice its multiplicity in pooled copies.
    /// </summary>
    const int POOL_POWERUP_SPAWN_UNITS = 2;
    /// <summary>
    /// Extra factor for minion preloading. With a minion multiplicity of 2, the loop in PreloadUnit
    /// runs while i &lt; 3, so each pool slot gets 3 copies.
    /// </summary>
    const float POOL_MINION_FACTOR = 1.5f;

    /// <summary>
    /// Fallback prefab paths that ConnectView uses when the pool has nothing for the requested
    /// unit, tower or invoker path.
    /// </summary>
    const string DEFAULT_TOWER = "Towers/PoseidonTower";
    const string DEFAULT_UNIT = "Characters/RobVulcano";
    const string DEFAULT_INVOKER = "Characters/Poseidon";

    /// <summary>
    /// Fallback prefab names under the Bonuses folder. ConnectView picks one by the description's
    /// object type when the named bonus prefab is not in the pool.
    /// </summary>
    const string DEFAULT_PICKUP_BONUS = "Default Pickup";
    const string DEFAULT_CONTROL_BONUS = "Default Control";
    const string DEFAULT_BREAK_BONUS = "Default Break";

    /// The TicketSystem is used by the individual views to get the order of spawning
    public InGame.View.TicketSystem ticketSystem;

    /// <summary>
    /// Carries all server traffic. It is chosen once in Awake, and OnGameRoomJoined subscribes to
    /// its messages.
    /// </summary>
    GameClient gameClient;

    /// <summary>
    /// Static, so the code that launches a battle can set it before this component wakes. Awake,
    /// ProcessGameStartInfo, the command handlers and all tracking methods branch on it.
    /// </summary>
    public static Common.EGameMode NextGameMode = Common.EGameMode.Singleplayer;
    /// <summary>
    /// One-shot flag. OnGameRoomJoined copies it into isPlayingAgainstBot and resets it, so the
    /// next battle has no bot unless the flag is set again.
    /// </summary>
    public static bool PlayAgainstBot = false;

    /// <summary>
    /// Stays null until ProcessGameStartInfo runs. Some getters return defaults while it is null;
    /// others use it directly and must only be called after start.
    /// </summary>
    Simulation simulation = null;
    /// <summary>
    /// Written by AddMessage when the client raises OnMessage, and read and cleared in FixedUpdate;
    /// every access holds locker.
    /// </summary>
    List<Message> msgList = new List<Message>();
    object locker = new object();
    /// <summary>
    /// Server commands stamped with a frame the simulation has not reached yet. They wait here
    /// until ProcessServerCommands finds their frame due.
    /// </summary>
    List<PlayerCommand> serverCommands = new List<PlayerCommand>();
    public Messages.GameStartInfo gameInfo = null;
    PublicProfile playerProfile;

    /// <summary>
    /// Set from the playersConfig entry whose profile id matches playerProfile. It stays None until
    /// start info arrives.
    /// </summary>
    Common.PlayerTeam playerTeam = Common.PlayerTeam.None;

    /// <summary>
    /// OnGameStart sets it true and OnGameFinished sets it false. FixedUpdate steps the simulation
    /// only while it is true.
    /// </summary>
    bool playing = false;
    /// <summary>
    /// Changed only by DevelopmentSetTimeScale messages. A value of 0 or below stops stepping, but
    /// queued messages are still processed.
    /// </summary>
    float timeScale = 1.0f;

    /// <summary>
    /// Filled by PreloadCharacters and drawn from by ConnectView through GetResource.
    /// </summary>
    CharacterPool characterPool = new CharacterPool();

    [Lanes.Comment("What units are affected by the Long Range Attack fix?")]
    public LongRangeFixType longRangeFixType = LongRangeFixType.All;

    [Lanes.Comment("For longRangeFixType == BelowRange")]
    public float longRangeFixRange = 10;

    [Lanes.Comment("What part of the common zone is considered as such in the Long Range Attack fix?")]
    public LongRangeFixCommonZone longRangeFixCommonZone = LongRangeFixCommonZone.AllButInvokerStrip;

    internal List<HintViewer.MeshData[]> laneHintLayers = new List<HintViewer.MeshData[]>();
    internal List<HintViewer.MeshData> quadHints = new List<HintViewer.MeshData>();

    public static GameManager Instance { get; private set; }

    public bool IsFinished { get; private set; }

    public bool IsReplay { private get; set; }

    public void SetPlayerProfile(PublicProfile playerProfile) {
        this.playerProfile = playerProfile;
    }

    /// <summary>
    /// This script runs on the game client
    /// </summary>
    void Awake() {
        ///Choose the right game client
        if (gameClient == null)
            gameClient = GetComponent<LocalGameClient>();

        if (gameClient == null)
            gameClient = GetComponent<PhotonGameClient>();
        
        if (gameClient == null)
        {
            if (Common.EGameModeUtils.IsTutorial(NextGameMode) || NextGameMode == Common.EGameMode.Campaign)
                gameClient = NGUITools.AddMissingComponent<LocalGameClient>(gameObject);
            else if (NextGameMode == Common.EGameMode.Replay)
            {
                gameClient = NGUITools.AddMissingComponent<ReplayGameClient>(gameObject);
                
                // The replay HUD takes the place of the in-game HUD: it is added under the same
                // UIRoot, anchored to fill it, and the old panel is destroyed.
                GameObject gameplayHUD = GameObject.Find("panel - HUD ingame");
                UIRoot parent = NGUITools.FindInParents<UIRoot>(gameplayHUD);
                GameObject hud = NGUITools.AddChild(parent.gameObject, Resources.Load("panel - HUD Replay") as GameObject);
                hud.GetComponent<UIWidget>().SetAnchor(parent.gameObject, 0, 0, 0, 0);
                Destroy(gameplayHUD);
            }
            else if (NextGameMode == Common.EGameMode.Spectator)
            {
                gameClient = NGUITools.AddMissingComponent<SpectatorGameClient>(gameObject);
                
                GameObject gameplayHUD = GameObject.Find("panel - HUD ingame");
                UIRoot parent = NGUITools.FindInParents<UIRoot>(gameplayHUD);
                GameObject hud = NGUITools.AddChild(parent.gameObject, Resources.Load("panel - HUD Spectator") as GameObject);
                hud.GetComponent<UIWidget>().SetAnchor(parent.gameObject, 0, 0, 0, 0);
                Destroy(gameplayHUD);

                // Clan boss battles show the boss version of the top container and hide the
                // regular one; other spectated battles do the reverse.
                bool isBossFight = FightLauncher.IsClanBossBattle;
                hud.transform.Find("container -  top").gameObject.SetActive(!isBossFight);
                hud.transform.Find("container -  top - boss").gameObject.SetActive(isBossFight);
            }
            else
                gameClient = NGUITools.AddMissingComponent<PhotonGameClient>(gameObject);
        }

        Instance = this;
    }

    /// <summary>
    /// Register event listeners
    /// </summary>
    void Start() {
        // Each battle gets a new TicketSystem; OnGameStateRestore clears this one instead of
        // replacing it.
        ticketSystem = new View.TicketSystem();

        // Server messages are subscribed only after the room is joined, inside OnGameRoomJoined;
        // the other listeners take requests raised by other scene code.
        Messenger.AddListener(MessengerEventsEnum.GAME_ROOM_JOINED, OnGameRoomJoined);

        Messenger<Parameters>.AddListener(MessengerEventsEnum.DEPLOY_ENEMY_UNIT, OnDeployEnemyUnit);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.SET_MANA_RELOAD_RATE, OnSetManaReloadRate);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.SET_DPS_FACTOR, OnSetDpsFactor);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.LOCK_BOT, OnLockBot);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.DEPLOY_ENEMY_POWERUP, OnDeployEnemyPowerup);

        Messenger<Parameters>.AddListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);
    }

    void OnDestroy() {
     

        // Chat usage is reported once, when the component goes away. The boss info and cinematic
        // listeners are also removed here, since BossStart and BossStartCinematic can leave them
        // registered if the scene ends during those sequences.
        trackChatUsage();
        
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ROOM_JOINED, OnGameRoomJoined);

        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.DEPLOY_ENEMY_UNIT, OnDeployEnemyUnit);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.SET_MANA_RELOAD_RATE, OnSetManaReloadRate);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.SET_DPS_FACTOR, OnSetDpsFactor);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.LOCK_BOT, OnLockBot);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.DEPLOY_ENEMY_POWERUP, OnDeployEnemyPowerup);

        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);
        Messenger.RemoveListener( MessengerEventsEnum.SHOW_BOSS_INFO_END, BossStartCinematic );
        Messenger.RemoveListener( MessengerEventsEnum.CINEMATIC_SEQUENCE_END, CinematicSequenceEnd );
    }

    bool isPlayingAgainstBot;
    bool isPlayingAgainstVictimBot;

    /// <summary>
    /// Runs once the client has joined a room. It captures and resets the bot flag, starts queueing
    /// messages, falls back to the saved profile, asks for a bot if one is wanted, and starts a
    /// start timeout. GAME_START_TIMEOUT sets its length, 5 seconds by default, and OnGameStartInfo
    /// or OnGameStateRestore ends it.
    /// </summary>
    void OnGameRoomJoined() {
        isPlayingAgainstBot = PlayAgainstBot;
        PlayAgainstBot = false;
        gameClient.OnMessage += AddMessage;
        if (playerProfile == null)
            playerProfile = PlayerProfile.Instance.data.pub;

        if (isPlayingAgainstBot) {
            // The stored "tutorial" preference decides the bot kind: when it equals
            // bool.TrueString, AddBot asks for a dummy bot, otherwise for a development bot.
            AddBot(PlayerPrefs.GetString("tutorial", Tutorial.DefaultEnabledState) == bool.TrueString);
        }
        timeout = gameObject.AddMissingComponent<TimeOut>();
        timeout.timeoutSeconds = Content.Parser.Globals.GetInt("GAME_START_TIMEOUT", 5);
        timeout.Begin("game_start_timeout");
    }

    TimeOut timeout;

    /// <summary>
    /// Only queues the message, so every handler runs later inside FixedUpdate.
    /// </summary>
    void AddMessage(object sender, ServiceMessages.Message m) {
        lock (locker) {
            msgList.Add(m);
        }
    }

    public GameObject pickupAnticipation;


    /// <summary>
    /// Process queued messages
    /// </summary>
    void FixedUpdate() {
        
        // The lock is held for the whole drain, so a message that arrives meanwhile waits until
        // Clear has run and is not lost. Each message has its own try block: a failing handler is
        // logged and the remaining messages still run.
        lock (locker) {
            foreach (ServiceMessages.Message m in msgList) {
                try {
                    ProcessMessage(m);
                } catch ( Exception e ) {
                    Debug.LogError(e);
                }
            }
            msgList.Clear();

            // Due commands are released after this tick's messages. A ServerCreateCommand whose
            // frame has already passed runs at once in its handler and never enters the queue.
            ProcessServerCommands();
        }

		// Stepping also stops once the simulation reports Finished, even before a GameFinished
		// message arrives.
		if ((playing) && (timeScale > 0) && (simulation != null)) {
			if (!simulation.Finished()) {
				simulation.Step ();
			}
		}
    }

    /// <summary>
    /// Routes messages by their Type string. Ping is dropped silently, and any unknown type is
    /// reported through SetMessage.
    /// </summary>
    void ProcessMessage(Message m) {
        if (m.Type == "Ping")
            return;
        
        switch (m.Type) {
        case "GameStartInfo": OnGameStartInfo(m); break;
        case "GameStart": OnGameStart(); break;
            case "ServerCreateCommand": OnServerCreateCommandMessage(m); break;
            case "GameStateUpdate": OnGameStateUpdate(m); break;
            case "GameStateRestore": OnGameStateRestore(m); break;
            case "GameFinished": OnGameFinished(m); break;
            case "UserLeft": OnUserLeft(m); break;
            case "PlayerList": OnPlayerList(m); break;
            case "DevelopmentSetTimeScale": OnDevelopmentSetTimeScale(m); break;
            case "Surrender": OnSurrenderMessage(m); break;

            case "GameReconnectRoomNoLongerExists": OnReconnectRoomNoLongerExists(); break;

            default: SetMessage("Unhandled message: " + m.Type); break;
        }
    }

    void OnReconnectRoomNoLongerExists() {
        Debug.Log("Attempt to reconnect failed, room no longer exists. Cleaning up and returning to GameFlow...");

        // should clean up so we don't reconnect next time on screen load
        gameClient.Disconnect();
        // Clearing the saved currentBattle and saving the profile keeps the next load of GameFlow
        // from trying to rejoin this room.
        PlayerProfile.Instance.data.currentBattle = null;
        PlayerProfile.Instance.Save();

        UnityEngine.SceneManagement.SceneManager.LoadScene("GameFlow");
    }
    /// <summary>
    /// Rebuilds the battle from a full server snapshot. Views are hidden, the simulation is
    /// recreated from the snapshot's start info, and views missing from the snapshot are removed.
    /// The cached invokers are dropped because they belong to the old simulation, then the snapshot
    /// is applied and the game starts. restoring is true only while this runs.
    /// </summary>
    void OnGameStateRestore(Message m)
    {
        timeout.End();
        restoring = true;

        Messages.GameStateRestore gameStateRestore = new Messages.GameStateRestore();
        gameStateRestore.ParseFromMessage(m);

        ticketSystem.Clear();

        // Every ModelConnection view in the scene is deactivated before the simulation is
        // recreated from the snapshot.
        foreach (ModelConnection connection in FindObjectsOfType<ModelConnection>()) {
            connection.gameObject.SetActive( false );
        }
        
        gameInfo = gameStateRestore.startInfo;
        AssignPlayerTeamFromGameInfo();
        ProcessGameStartInfo();

        timeout.End();

        // Objects in the new simulation whose ids are not among the snapshot units are stale. For
        // example, objects 4, 7 and 9 against snapshot units 4 and 9 leave 7, and its view is
        // removed.
        var currentObjectsIds = simulation.GetObjects().Select(u => u.gameObjectId);
        var stateObjectsIds = gameStateRestore.state.units.Select(u => u.id);
        foreach (GameObject staleObject in currentObjectsIds.Except(stateObjectsIds).Select(id => CoreGame.GameUtils.FindUnityGameObject(id)))
            staleObject.GetComponent<ModelConnection>().Remove();

        cachedPlayerInvoker = null;
        cachedEnemyInvoker = null;

        simulation.ServerGameRestore(gameStateRestore);

        Hud_HeroDeploy.RestoreAll();
        restoring = false;

        Messenger.Broadcast(MessengerEventsEnum.GAME_ON_GAME_RESTORED);
        Messenger.Broadcast( MessengerEventsEnum.DATA_LOADED );

        // OnGameStart marks the game as playing again and recomputes IncreasingLanes from the
        // rebuilt simulation's globals.
        OnGameStart();
    }

    /// <summary>
    /// Broadcasts each side's usernames. GetTextTeam ends every name with a newline and the
    /// newlines are then stripped, so two names "ann" and "bo" arrive as "annbo".
    /// </summary>
    void OnPlayerList(Message m) {
        var msg = new PlayerList();
        msg.ParseFromMessage(m);

        var players = msg.players.FindAll(o => o.team == GetPlayerTeam());
        string s = GetTextTeam(players).Replace("\n", string.Empty);

        Messenger<string>.Broadcast(MessengerEventsEnum.SET_NAME_PLAYER, s);

        players = msg.players.FindAll(o => o.team == GetEnemyTeam());
        s = GetTextTeam(players).Replace("\n", string.Empty);

        Messenger<string>.Broadcast(MessengerEventsEnum.SET_NAME_ENEMY, s);
    }

    string GetTextTeam(List<PlayerConnectionData> players) {
        string result = string.Empty;

        foreach (PlayerConnectionData player in players) {
            result += player.username;
            result += "\n";
        }

        return result;
    }

    public bool IncreasingLanes { get; private set; }

    void OnGameStart () {
        // True when lane 1 lies at a larger z than lane 0 at position 0, which tells views which
        // way the lane indices run in world space.
        IncreasingLanes = CoreGame.GameUtils.GetPosition(Globals, 0, 1).z > CoreGame.GameUtils.GetPosition(Globals, 0, 0).z;
        SetMessage( "[Profiling] Game Started in team " + GetPlayerTeam ().ToString() );
        playing = true;
        Messenger.Broadcast(MessengerEventsEnum.GAME_ON_GAME_START);
    }
    
	void OnUserLeft(Message m) {
		SetMessage("Player left: " + m.GetString(0));
	}

    public PlayerTeam GetPlayerTeam () {
        return playerTeam;
    }

    public PlayerTeam GetEnemyTeam () {
        // Red maps to Blue; Blue and None both map to Red.
        return (playerTeam == PlayerTeam.Red) ? PlayerTeam.Blue : PlayerTeam.Red;
    }

    Common.GameObject cachedPlayerInvoker = null;

    public Common.GameObject GetPlayerInvoker () {
        if (simulation == null)
            return null;

        // While no invoker matches the local profile id, the lookup repeats on every call. Once
        // one is found it stays cached until OnGameStateRestore clears the cache.
        if (cachedPlayerInvoker == null) {
            cachedPlayerInvoker = simulation.GetObjectsByType(Common.GameObjectType.Invoker).FirstOrDefault(
                o => o.SummonerComponent.player_public_id == playerProfile.id);
        }

        return cachedPlayerInvoker;
    }

    public PlayerConfig GetPlayerConfig() {
        // Matches on profile id. GetEnemyConfig takes the first config with any other id, so with
        // more than two players it returns only one opponent.
        return gameInfo.playersConfig.Where(p => (p.profile.id == playerProfile.id)).FirstOrDefault();
    }

    public PlayerConfig GetEnemyConfig()
    {
        return gameInfo.playersConfig.Where(p => (p.profile.id != playerProfile.id)).FirstOrDefault();
    }

	/// <summary>
	/// Null until the simulation exists, so OnGameStart and ProcessGameStartInfo both need the
	/// simulation created first.
	/// </summary>
	public Common.Globals Globals { get { return (simulation != null) ? simulation.globals : null; } }

	Common.GameObject cachedEnemyInvoker = null;

    public Common.GameObject GetEnemyInvoker () {
		if (simulation == null)
			return null;
		if (cachedEnemyInvoker != null)
			return cachedEnemyInvoker;

		// The enemy invoker is the first invoker on any team other than the local one.
		cachedEnemyInvoker = simulation.GetObjectsByType(Common.GameObjectType.Invoker).FirstOrDefault(o => o.team != playerTeam);
		return cachedEnemyInvoker;
    }
    
    /// <summary>
    /// Returns -1 when there is no local invoker or the invoker has no TierComponent.
    /// </summary>
    public int GetPlayerTier () {
        Common.GameObject invoker = GetPlayerInvoker();
        if (invoker == null)
            return -1;
        TierComponent tierComponent = invoker.TierComponent;

        return (tierComponent == null) ? -1 : tierComponent.GetCurrentTier();
    }
    
    public float GetPlayerMana () {
        return GetMana (GetPlayerInvoker());
    }

    public float GetEnemyMana () {
        return GetMana (GetEnemyInvoker());
    }
    
    /// <summary>
    /// Shared by both mana getters; a missing invoker reads as 0 mana.
    /// </summary>
    private static float GetMana(Common.GameObject invoker) {
        return (invoker != null) ? invoker.ManaComponent.Mana : 0;
    }
    
    public float GetPlayerCooldown (Common.UnitType unitType) {
        Common.GameObject invoker = GetPlayerInvoker();
        return GetCoolDown (unitType, invoker);
    }

    public float GetEnemyCooldown (Common.UnitType unitType) {
        Common.GameObject invoker = GetEnemyInvoker();
        return GetCoolDown (unitType, invoker);
    }

    /// <summary>
    /// Static so it serves either side. A missing invoker or summoner component gives a cooldown of
    /// 0.
    /// </summary>
    public static float GetCoolDown (Common.UnitType unitType, Common.GameObject invoker) {
        if (invoker == null)
            return 0;
        SummonerComponent summonerComponent = invoker.SummonerComponent;

        return (summonerComponent != null) ? summonerComponent.GetCooldown(unitType) : 0;
    }
    
    public bool IsUnitAlive(Common.UnitType unitType) {
        Common.GameObject unit = GetPlayerUnit(unitType);
        return IsUnitAlive (unit);
    }

    /// <summary>
    /// A unit counts as alive when it exists in the simulation and has positive hit points.
    /// </summary>
    public static bool IsUnitAlive(Common.GameObject unit) {
        return (unit != null) && (unit.Stats.hp > 0);
    }

    public float GetPowerupCooldown(Common.UnitType unitType) {
        Common.GameObject unit = GetPlayerUnit(unitType);
        return GetPowerupCooldown (unit);
    }

    public static float GetPowerupCooldown(Common.GameObject unit) {
        return (unit != null) ? unit.PowerupComponent.GetCooldown() : 0;
    }

    public float GetPowerupMana(Common.UnitType unitType) {
        Common.GameObject unit = GetPlayerUnit(unitType);
        return GetPowerupCost (unit);
    }

    /// <summary>
    /// Unlike GetPowerupCooldown, this also returns 0 when the unit has no PowerupComponent.
    /// </summary>
    public static float GetPowerupCost(Common.GameObject unit) {
        return (unit != null) && (unit.PowerupComponent != null) ? unit.PowerupComponent.GetCost() : 0;
    }

    public Messages.UnitPower GetActivePowerup(Common.UnitType unitType) {
        Common.GameObject unit = GetPlayerUnit (unitType);
        return GetActivePowerup (unit);
    }

    public static Messages.UnitPower GetActivePowerup(Common.GameObject unit) {
        // A missing unit yields a new empty UnitPower, not null.
        return (unit != null) ? unit.PowerupComponent.GetActivePowerup() : new Messages.UnitPower();
    }

    /// <summary>
    /// Returns the first local unit of the given type; the simulation must already exist.
    /// </summary>
    public Common.GameObject GetPlayerUnit(Common.UnitType unitType) {
        return simulation.GetObjectsByType(Common.GameObjectType.Unit, GetPlayerTeam()).Where(o => o.unitType == unitType).FirstOrDefault();
    }

    public void OnGameResultFinished() {
        gameClient.Disconnect();
    }

    bool LocalGameclient {
        get { return (gameClient != null) && gameClient.IsLocal(); }
    }

    public Messages.GameResult GameResult {
        get { return gameResult; }
    }

    /// <summary>
    /// The local player's own surrender also arrives here; only an opponent's surrender is
    /// broadcast.
    /// </summary>
    void OnSurrenderMessage(Message m) {
        string playerId = m.GetString(0);

        bool isMine = playerId == playerProfile.id;

        if (!isMine)
            Messenger.Broadcast(MessengerEventsEnum.ENEMY_SURRENDER);
    }

    public Common.GameObject FindGameObject (Common.UnitType unitType) {
        // Compares owners with the local profile id from GetPlayerConfig, so gameInfo must be set.
        // FindEnemyGameObject takes the first unit of that type owned by anyone else.
        return (simulation != null) ? simulation.GetObjects ().Where (o => (o.unitType == unitType) && (o.type == Common.GameObjectType.Unit) && (o.owner == Instance.GetPlayerConfig ().profile.id)).FirstOrDefault () : null;
    }

    public Common.GameObject FindEnemyGameObject (Common.UnitType unitType) {
        return (simulation != null) ? simulation.GetObjects ().Where (o => (o.unitType == unitType) && (o.type == Common.GameObjectType.Unit) && (o.owner != Instance.GetPlayerConfig ().profile.id)).FirstOrDefault () : null;
    }

    Messages.GameResult gameResult;

    /// <summary>
    /// Ignored unless a game is running, so a repeated finish message is handled only once. It
    /// stores the result, sets IsFinished, stops stepping and records the end of the battle.
    /// </summary>
    void OnGameFinished(Message m) {
        if (!playing)
            return;

        Debug.Log("Game ended");

        if (Lanes.ClientSession.instance != null) {
            PlayerProfile.Instance.Refresh();
        }

        gameResult = new Messages.GameResult();
        gameResult.ParseFromMessage(m);
        
        Messenger.Broadcast(MessengerEventsEnum.GAME_ON_FINISHED);

        if (HintViewer.Current)
            HintViewer.Current.Deactivate();

        Parameters parameters = new Parameters();
        // The tutorial result is "win" only when the local team won; a draw is reported as "lose".
        parameters.Add("result", (gameResult.winner != GetPlayerTeam()) ? "lose" : "win");
        Messenger<Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_BATTLE_FINISHED, parameters);
        
        PlayerTeam winner = gameResult.winner;
        if (winner == PlayerTeam.None)
            SetMessage("Draw");

        IsFinished = true;
        playing = false;

        trackEndGame(gameResult);
    }

    void OnServerCreateCommandMessage(Message m) {
        Messages.PlayerCommand command = new Messages.PlayerCommand();
        command.ParseFromMessage(m);
        // A command whose frame the simulation has already reached runs at once; a later one waits
        // in serverCommands.
        if ( command.frame <= simulation.GetFrame() )
            ProcessCommand(command);
        else {
            Debug.Log( "Saving Command for execute in frame "+ command.frame );
            serverCommands.Add( command );
        }
    }

    void ProcessServerCommands() {
        // The due commands are collected first and removed afterwards with the same frame test. At
        // frame 10, queued commands for frames 9 and 12 leave the frame 9 command run and removed,
        // and the frame 12 command queued.
        List<PlayerCommand> executeCommands = serverCommands.FindAll( o => o.frame <= simulation.GetFrame() );
        foreach ( var command in executeCommands ) {
            ProcessCommand(command);
        }

        serverCommands.RemoveAll( o => o.frame <= simulation.GetFrame() );
    }


    void ProcessCommand(PlayerCommand serverCommand) {
        // Every command is first injected as simulation input. Spawn-type buttons also force the
        // spawn and KillUnit kills the unit, while Chat and ServerAnticipateBonus only drive view
        // effects. Other buttons get no further handling here.
        simulation.InjectInput(serverCommand);
        switch (serverCommand.buttonId) {
        case Common.GameButton.SpawnUnit:
        case Common.GameButton.SpawnUnitFromActivePowerUp:
        case Common.GameButton.SpawnUnitFromAutomaticPowerUp:
        case Common.GameButton.ServerCreateMinion:
        case Common.GameButton.ServerSpawnBonus:
            simulation.ForceSpawnUnit(serverCommand);
            break;
        case Common.GameButton.KillUnit :
            simulation.KillUnit (serverCommand);
            break;
        case Common.GameButton.Chat:
            ReceiveChat( serverCommand );
            break;
        case Common.GameButton.ServerAnticipateBonus:
            AnticipateBonus( serverCommand );
            break;
        }
    }
    
    void AnticipateBonus(PlayerCommand serverCommand ) {
        // The pickupAnticipation prefab must carry a PickupAnticipation component, which receives
        // the command and the current globals.
        GameObject g = Instantiate( pickupAnticipation );
        g.GetComponent<PickupAnticipation>().Init( serverCommand, Globals );
    }    

    /// <summary>
    /// Ends the start timeout and records the start info and team. Then either the clan boss intro
    /// or the opponent countdown follows; both build the simulation and finish by sending
    /// GameDataAck.
    /// </summary>
    void OnGameStartInfo(Message m) {
        Debug.Log("[Profiling] Game Start Info Received");
        timeout.End();
        gameInfo = new Messages.GameStartInfo();
        gameInfo.ParseFromMessage(m);
        AssignPlayerTeamFromGameInfo();
        
        Messenger.Broadcast( MessengerEventsEnum.DATA_LOADED );
        
        switch (NextGameMode) {
            case Common.EGameMode.ClanBoss: BossStart(); break;
            default:
                StartCoroutine(ShowOpponents());
                break;
        }
    }

    void BossStart () {
        // When a listener exists for the boss info screen, the cinematic waits for
        // SHOW_BOSS_INFO_END; otherwise it starts at once. In both cases the simulation is built
        // straight away.
        bool anyListener = MessengerInternal.AnyListener( MessengerEventsEnum.SHOW_BOSS_INFO_BEGIN );
        
        if ( anyListener ) {
            Messenger.Broadcast(MessengerEventsEnum.SHOW_BOSS_INFO_BEGIN);
            Messenger.AddListener( MessengerEventsEnum.SHOW_BOSS_INFO_END, BossStartCinematic );
        } else {
            BossStartCinematic();
        }
        
        ProcessGameStartInfo();
    }

    void BossStartCinematic () {
        // Removing its own listener first makes the handler run once per intro. If nothing listens
        // for the cinematic, the ack goes out at once; otherwise it waits for
        // CINEMATIC_SEQUENCE_END. The cinematic gets "<boss>" followed by the boss id, or an empty
        // string when there is no boss setup.
        Messenger.RemoveListener( MessengerEventsEnum.SHOW_BOSS_INFO_END, BossStartCinematic );

        bool anyListener = MessengerInternal.AnyListener(MessengerEventsEnum.CINEMATIC_SEQUENCE_START);

        if ( anyListener ) {
            Messenger.AddListener( MessengerEventsEnum.CINEMATIC_SEQUENCE_END, CinematicSequenceEnd );
            Messenger<string>.Broadcast(MessengerEventsEnum.CINEMATIC_SEQUENCE_START, gameInfo.clanBossSetup != null ? "<boss>" + gameInfo.clanBossSetup.bossId : string.Empty);
        } else {
            SendDataACK();
        }
    }
    
    void CinematicSequenceEnd () {
        Messenger.RemoveListener( MessengerEventsEnum.CINEMATIC_SEQUENCE_END, CinematicSequenceEnd );
        
        SendDataACK();
    }
    
    void SendDataACK () {
        // Sent once this client's start sequence has finished, as the last step of both
        // ShowOpponents and the boss path.
        gameClient.Send("GameDataAck");
        Debug.Log("[Profiling] Game Data Ack sent");
    }

    /// <summary>
    /// Broadcasts the countdown, then waits for the end of the frame and half a second before
    /// building the simulation. If less than 3 real seconds have passed since the countdown began,
    /// it waits another 0.1 seconds; it then acks at the end of the next frame.
    /// </summary>
    IEnumerator ShowOpponents() {
        float time = Time.realtimeSinceStartup;

        Messenger.Broadcast(MessengerEventsEnum.GAME_START_COUNTDOWN);
        
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.5f);
        
        ProcessGameStartInfo();

        float t = Time.realtimeSinceStartup - time;
        if (t < 3)
            yield return new WaitForSeconds(0.1f);
        
        yield return new WaitForEndOfFrame();
        
        SendDataACK();
    }

    void AssignPlayerTeamFromGameInfo() {
        playerTeam = Common.PlayerTeam.None;
        // First() requires the local profile id to be present in playersConfig.
        playerTeam = gameInfo.playersConfig.Where(p => (p.profile.id == playerProfile.id)).First().connection.team;
    }

    /// <summary>
    /// Called on a fresh start and on a restore. It creates and starts a simulation for
    /// NextGameMode; preloading is guarded by the preloaded flag, so a restore does not fill the
    /// pool again.
    /// </summary>
    void ProcessGameStartInfo() {

        if (playerProfile == null)
            playerProfile = PlayerProfile.Instance.data.pub;

        AssignPlayerTeamFromGameInfo();

        // The static team in GameUtils is set before the new simulation is created.
        CoreGame.GameUtils.SetPlayerTeam(playerTeam);
        CoreGame.GameUtils.OnStartGame();
        
        PreloadCharacters(gameInfo.playersConfig);
        
        simulation = new Common.Simulation(gameInfo, Common.GameModeFactory.Create(NextGameMode));
        simulation.Start();

        // Copies layout values from the new simulation's globals into LevelData for the scene.
        LevelData.Instance.invokerOffset = Globals.invokerOffset;
        LevelData.Instance.commonZone = Globals.commonZone;
        LevelData.Instance.laneLength =  Globals.laneLength;
        
        // Picks one of 12 avatars from the hash of the second player config's username, which
        // gives an index from 0 to 11; index 7 formats as "Avatars/07".
        int index = Math.Abs(gameInfo.playersConfig[1].profile.username.GetHashCode()) % 12;
        string avatarPath = string.Format("Avatars/{0:D2}", index);
        Messenger<string>.Broadcast(MessengerEventsEnum.SET_ENEMY_AVATAR, avatarPath);

        // A failure in start tracking is logged and does not stop the battle from starting.
        try {
            trackStartGame ();
        } catch ( System.Exception e ) {
            Debug.LogError( "trackStartGame went wrong: " + e );
        }
    }

    void PreloadCharacters(List<Messages.PlayerConfig> playersConfig) {
        // Runs once per component. It pools every player's units, leader, towers and minions, then
        // the bonus prefabs named by the start info's spawn bonus tasks.
        if (preloaded)
            return;
        preloaded = true;

        foreach (var player in playersConfig) {
            PreloadPlayerInfo(player);
        }

        if ( gameInfo != null )
            foreach ( var asset in gameInfo.spawnBonusTasks.Select(bonus => UnitPrefab( bonus.description.name ))) {
                characterPool.Add( "Bonuses/"+ asset );
            }
    }

    private void PreloadPlayerInfo(PlayerConfig player) {
        player.units.ForEach(u => PreloadUnit(u));

        PreloadUnit(player.leader);

        // Preloads one tower when there is no gameInfo, otherwise one for each level tower on this
        // player's team.
        int towersCount = 1;
        if (gameInfo != null)
            towersCount = (gameInfo.levelData.towers.Where(tower => tower.team == (int)player.connection.team).Count());
        
        for (int i = 0; i < towersCount; i++)
            PreloadUnit(player.tower, folder: "Towers");

        // Minions are preloaded for the largest spawn pool size among the player's tiers, and each
        // slot is scaled by POOL_MINION_FACTOR.
        int maxPoolSize = player.tiers.Max(t => t.spawnMinionPoolSize);

        for (int i = 0; i < maxPoolSize; i++) {
            PreloadUnit(player.minion, POOL_MINION_FACTOR);
        }
    }

    /// <summary>
    /// Makes the smallest whole number of pooled copies at or above multiplicity × factor, and
    /// skins each one. Multiplicity 3 with factor 1.5 runs i from 0 to 4, giving 5 copies. Units
    /// from the active powerup then use factor 2 and units from the automatic powerup factor 1,
    /// whatever factor was passed in.
    /// </summary>
    void PreloadUnit(Messages.UnitDescription unit, float factor = 1, string folder = "Characters") {
        if (unit == null)
            return;
        for (int i = 0; i < (unit.stats.multiplicity * factor); i++) {
            GameObject obj = characterPool.Add(folder + "/" + UnitPrefab(unit.name));
            ApplySkin(unit, obj);
        }

        PreloadFromPowerup(unit.active, POOL_POWERUP_SPAWN_UNITS);
        PreloadFromPowerup(unit.automatic);
    }

    static void ApplySkin(UnitDescription unit, GameObject obj) {                
        string skinName = unit.skin;                
        // The content global FORCE_SKIN_ followed by the unit name overrides the description's
        // skin, but only when it is non-empty and names a known skin for that unit. Nothing is
        // applied when the final skin name is empty or the object is null.
        if (Content.Globals.ContainsKey("FORCE_SKIN_" + unit.name) && Content.Skins.ContainsKey(unit.name)) {
            var forcedSkin = Content.Globals.GetString("FORCE_SKIN_" + unit.name, null);
            if (!string.IsNullOrEmpty(forcedSkin) && Content.Skins[unit.name].ContainsKey(forcedSkin)) {
                skinName = forcedSkin;
            }
        }
        var skinManager = obj == null ? null : obj.AddMissingComponent<SkinManager>();
        if (!string.IsNullOrEmpty(skinName) && skinManager != null) {
            skinManager.Apply(skinName, unit.name);
        }
    }

    void PreloadFromPowerup(Messages.UnitPower power, float factor = 1) {
        if (power == null || power.unitParameter == null)
            return;

        foreach (Messages.UnitDescription u in power.unitParameter)
            PreloadUnit(u, factor);
    }


    string UnitPrefab(string unitName) {
        // Unknown unit names are used as their own prefab names.
        return Content.UnitsData.ContainsKey(unitName) ? Content.UnitsData[unitName].prefab : unitName;
    }

    /// <summary>
    /// Takes a pooled view for a new simulation object, binds it with ModelConnection.SetModel,
    /// names it and places it where needed, then applies the particle options and the skin. Units,
    /// minions, mines, walls and every unlisted type share the first branch.
    /// </summary>
    public void ConnectView (Common.GameObject gameObject,Messages.UnitDescription unitDescription) {

        GameObject go = null;
        
        string prefabName = UnitPrefab( unitDescription.name );
        string directory = (gameObject.type == Common.GameObjectType.Tower) ? "Towers/" : "Characters/";

        // The cube debug option swaps every object's prefab for one character prefab, towers
        // included.
        if ( SROptions.Current.UnitsAreCubes )
        {
            prefabName = "PerformantCharacter";
            directory = "Characters/";
        }

        switch (gameObject.type) {
        case Common.GameObjectType.Unit:
        case Common.GameObjectType.Minion:
		case Common.GameObjectType.Mine:
		case Common.GameObjectType.Wall:
        default:
            go = characterPool.GetResource(directory + prefabName);
            if (go == null) {
                Debug.LogError(string.Format("Prefab {0} not found", directory + prefabName));
                go = characterPool.GetResource(DEFAULT_UNIT);
            }
            ModelConnection modelConnection = go.GetComponent<ModelConnection>();
            modelConnection.SetModel(gameObject);
            go.name = prefabName + gameObject.team;
            break;
        case Common.GameObjectType.Tower:
            go = characterPool.GetResource(directory + prefabName);
            if (go == null) {
                Debug.LogError(string.Format("Prefab {0} not found", directory + prefabName));
                go = characterPool.GetResource(DEFAULT_TOWER);
            }
            ModelConnection towerConnection = go.GetComponent<ModelConnection>();
            towerConnection.SetModel(gameObject);
            go.name = prefabName + gameObject.lane + gameObject.team;
            
            // A tower is placed once, from its x position and lane, snapped by SnapTower.
            go.transform.position = CoreGame.GameUtils.SnapTower(CoreGame.GameUtils.GetPosition (simulation.globals, gameObject.posx, gameObject.lane));

            break;
        case Common.GameObjectType.Invoker:
            go = characterPool.GetResource(directory + prefabName);
            if (go == null) {
                Debug.LogError(string.Format("Prefab {0} not found", directory + prefabName));
                go = characterPool.GetResource(DEFAULT_INVOKER);
            }
            ModelConnection invokerConnection = go.GetComponent<ModelConnection>();
            invokerConnection.SetModel(gameObject);
            go.name = prefabName + gameObject.team;

            // With a team set, the local invoker goes to the blue leader point and the opponent's
            // to the red one, so the local side always appears in the same place. With no team,
            // the Blue invoker goes to the red point and any other invoker to the blue point.
            PlayerTeam team = GetPlayerTeam();
            go.GetComponentInChildren<NavMeshAgent>().Warp(
                team == PlayerTeam.None ? 
                (gameObject.team == PlayerTeam.Blue ? LevelData.Instance.redLeaderPosition.position : LevelData.Instance.blueLeaderPosition.position) : 
                (gameObject.team == team ? LevelData.Instance.blueLeaderPosition.position : LevelData.Instance.redLeaderPosition.position));
            break;

        case Common.GameObjectType.Pickup:
        case Common.GameObjectType.ControlBonus:
        case Common.GameObjectType.BreakBonus:
            // Bonus types load from the Bonuses folder. When the named prefab is missing, the
            // fallback is chosen by the description's type.
            go = characterPool.GetResource("Bonuses/" + prefabName);
            if ( go == null ) {
                string prefab = DEFAULT_PICKUP_BONUS;
                switch ( unitDescription.type ) {
                    case Common.GameObjectType.Pickup:
                        prefab = DEFAULT_PICKUP_BONUS;
                        break;
                    case Common.GameObjectType.ControlBonus:
                        prefab = DEFAULT_CONTROL_BONUS;
                        break;
                    case Common.GameObjectType.BreakBonus:
                        prefab = DEFAULT_BREAK_BONUS;
                        break;
                }
                go = characterPool.GetResource("Bonuses/" + prefab);
            }
            ModelConnection bonusConnection = go.GetComponent<ModelConnection>();
            bonusConnection.SetModel(gameObject);
            go.name = prefabName;
            break;
        }

        if ( go != null ) {
            // Two debug options control particles: one for invokers, minions and units, the other
            // for towers.
            if ( !SROptions.Current.UnitParticles ) {
                if ( gameObject.type == Common.GameObjectType.Invoker || gameObject.type == Common.GameObjectType.Minion || gameObject.type == Common.GameObjectType.Unit )
                    DisableParticles( go );
            }

            if ( !SROptions.Current.TowerParticles && gameObject.type == Common.GameObjectType.Tower ) {
                DisableParticles( go );
            }
        }
        
        ApplySkin(unitDescription, go);
    }

    void DisableParticles ( GameObject o ) {
        // Turns off emission on every particle system under the object, inactive ones included,
        // without removing the systems.
        ParticleSystem[] systems = o.GetComponentsInChildren<ParticleSystem>( true );

        for ( int i = 0; i < systems.Length; i++ ) {
            var particleSystem = systems[ i ];
            var emission = particleSystem.emission;
            emission.enabled = false;
        }
    }

    bool preloaded = false;

    void OnGameStateUpdate(Message m) {
        Messages.GameStateUpdate update = new Messages.GameStateUpdate();
        update.ParseFromMessage(m);
        // isRewind is true only while ServerGameUpdate applies the update, so code it calls sees
        // IsRewind return true.
        isRewind = true;
        simulation.ServerGameUpdate(update);
        isRewind = false;
    }

    bool isRewind = false;
	bool restoring = false;

    public bool IsRewind() {
        return isRewind;
    }
    
    void SetMessage (string text) {
        Debug.Log(text);
        // Sends the status line to the HUD after logging it.
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_STATUS_UPDATED, text);
    }

    /// <summary>
    /// Every local player action goes to the server as a PlayerButtonClick message carrying the
    /// serialized command.
    /// </summary>
    void SendPlayerCommand(Messages.PlayerCommand command) {
        ServiceMessages.Message m = ServiceMessages.Message.Create("PlayerButtonClick");
        command.Serialize(m);
        gameClient.Send(m);
	}

    public void SetMinionsLane(int laneID) {
        Messages.PlayerCommand command = new Messages.PlayerCommand ();
        command.buttonId = Common.GameButton.SetMinionLane;
        // For Blue the lane is mirrored: lane 0 is sent as 1 and lane 1 as 0, while Red sends it
        // unchanged. SpawnMinions and DeployUnit do the same.
        command.laneId = (GetPlayerTeam () == Common.PlayerTeam.Red) ? laneID : 1 - laneID;
        SendPlayerCommand (command);
    }

    internal void SpawnMinions(int laneID) {
        Messages.PlayerCommand command = new Messages.PlayerCommand ();
        command.buttonId = Common.GameButton.SpawnMinions;
        command.laneId = (GetPlayerTeam () == Common.PlayerTeam.Red) ? laneID : 1 - laneID;
        SendPlayerCommand (command);
    }

    public void DeployUnit (Common.UnitType unitType, int laneID) {
        Messages.PlayerCommand command = new Messages.PlayerCommand ();
        command.buttonId = Common.GameButton.SpawnUnit;
        command.key = (int)unitType;
        command.laneId = (GetPlayerTeam () == Common.PlayerTeam.Red) ? laneID : 1 - laneID;
        SendPlayerCommand (command);
        // The mirrored lane is kept so that an enemy deploy request without a lane uses the same
        // lane.
        lastDeployLane = command.laneId;

        int ut = (int)unitType;
        // Only unit types numbered 0 to 3 raise UNIT_DEPLOYED, and the broadcast carries the
        // mirrored lane.
        if (ut >= 0 && ut <= 3) {
            Parameters p = new Parameters();
            p.Add("name", gameObject.name);
            p.Add("lane", command.laneId);
            p.Add("unitType", ut);
            Messenger<Parameters>.Broadcast(MessengerEventsEnum.UNIT_DEPLOYED, p);
        }
    }

    public void DeployPowerup(Common.UnitType unitType) {
		Messages.PlayerCommand command = new Messages.PlayerCommand ();
        command.buttonId = Common.GameButton.Powerup;
		command.key = (int)unitType;
		SendPlayerCommand (command);
	}

    public void OnRetreatUnitStart() {
        // The retreat start is sent only when the unit selected in the HUD exists on the local
        // team; OnRetreatUnitStop sends RetreatEnd regardless.
        Common.GameObject unit = simulation.GetObjectsByType(Common.GameObjectType.Unit, GetPlayerTeam()).Where(u => (u.unitType == Hud_HeroDeploy.UnitSelected)).FirstOrDefault();
        if (unit == null)
            return;
        Messages.PlayerCommand command = new Messages.PlayerCommand ();
        command.key = (int)Hud_HeroDeploy.UnitSelected;
        command.buttonId = Common.GameButton.RetreatBegin;

        SendPlayerCommand(command);
    }

    public void OnRetreatUnitStop() {
        Messages.PlayerCommand command = new Messages.PlayerCommand ();
        command.key = (int)Hud_HeroDeploy.UnitSelected;
        command.buttonId = Common.GameButton.RetreatEnd;

        SendPlayerCommand(command);
    }

    public void OnChat(int msgId) {
        PlayerCommand command = new PlayerCommand();
        command.key = msgId;
        command.buttonId = GameButton.Chat;
        SendPlayerCommand( command );
        // chatCount feeds trackChatUsage when the component is destroyed.
        chatCount++;
    }
    
    private void ReceiveChat (PlayerCommand serverCommand) {
        // Incoming chat is rebroadcast with the sender's player id and the message id.
        Messenger<int, int>.Broadcast(MessengerEventsEnum.BATTLE_CHAT_RECEIVED, serverCommand.playerId, serverCommand.key);
    }

    public void ClosePopups() {
        Messenger.Broadcast(MessengerEventsEnum.HUD_CLOSE_POPUPS);
    }

    int lastDeployLane;

    /// <summary>
    /// Sends a bot-side spawn as BotButtonClick. The lane is taken unmirrored from the parameters,
    /// or falls back to the last lane the player deployed in.
    /// </summary>
    public void OnDeployEnemyUnit(Common.Parameters parameters) {
        Messages.PlayerCommand command = new Messages.PlayerCommand ();
        command.buttonId = Common.GameButton.SpawnUnit;
        command.key = parameters.ParseInt("button_id", 0);
        if (parameters.Contains("lane")) {
        	command.laneId = parameters.ParseInt("lane", 0);
		} else {
			command.laneId = lastDeployLane;
		}

        ServiceMessages.Message message = ServiceMessages.Message.Create("BotButtonClick");
        command.Serialize(message);
        gameClient.Send(message);
    }

    void OnSetManaReloadRate(Common.Parameters parameters) {
        // The team is Blue only when the parameter reads "blue" in any letter case; anything else,
        // including a missing value, means Red.
        var team = parameters.ParseString("team", "red").ToLowerInvariant() == "blue" ? PlayerTeam.Blue : PlayerTeam.Red;
        var invoker = simulation.GetObjectsByType(Common.GameObjectType.Invoker, team).FirstOrDefault();
        
        if ( invoker == null )
            return;
        
        float modValue = parameters.ParseFloat( "value", -1 );
        // Old modifiers under the internal id are removed first, so repeated calls replace each
        // other instead of stacking. A value of 0 or more adds a factor -1 modifier and a sum
        // modifier of that value under the same id. A missing or negative value only clears. The
        // value is sent on to the server with the invoker id either way.
        invoker.StatsComponent.RemoveModifiers("<internal-mana-reload-rate>");
        
        if ( modValue >= 0 )
            invoker.StatsComponent.AddModifiers(LinqEx.Sequence(new StatModifier { powerId = "<internal-mana-reload-rate>", field = "mana_reload_rate", flags = StatModifierFlags.Stack, factor = -1 },
                                                new StatModifier { powerId = "<internal-mana-reload-rate>", field = "mana_reload_rate", flags = StatModifierFlags.Stack, sum = modValue }));

        ServiceMessages.Message m = ServiceMessages.Message.Create("SetManaReloadRate");
        m.Add(invoker.gameObjectId);
        m.Add(modValue);
        gameClient.Send(m);
	}

    void OnSetDpsFactor(Common.Parameters parameters) {
        if (simulation == null)
            return;

        var team = parameters.ParseString("team", "red").ToLowerInvariant() == "blue" ? PlayerTeam.Blue : PlayerTeam.Red;
        var invoker = simulation.GetObjectsByType(Common.GameObjectType.Invoker, team).FirstOrDefault();
        
        if (invoker == null || invoker.StatsComponent == null)
            return;
        
        float modValue = parameters.ParseFloat("factor", 0);
        // Same replace pattern for dps: a non-zero factor adds one factor modifier, and 0, the
        // default, only clears. The value is sent to the server when a client exists.
        invoker.StatsComponent.RemoveModifiers("<internal-dps>");
        
        if (modValue != 0)
            invoker.StatsComponent.AddModifiers(LinqEx.Sequence(new StatModifier { powerId = "<internal-dps>", field = "dps", flags = StatModifierFlags.Stack, factor = modValue }));

        ServiceMessages.Message m = ServiceMessages.Message.Create("SetDpsFactor");
        m.Add(invoker.gameObjectId);
        m.Add(modValue);

        if (gameClient != null) {
            gameClient.Send(m);
        }
	}

    void OnLockBot(Common.Parameters parameters) {
		ServiceMessages.Message m = ServiceMessages.Message.Create("LockBot");
        // The lock flag defaults to true when the parameter is missing.
        m.Add(parameters.ParseBool("lock", true));
		gameClient.Send(m);
	}

    public void OnDeployEnemyPowerup(Common.Parameters parameters) {
        Common.UnitType unitType = (Common.UnitType)parameters.ParseInt("unitType", (int)Common.UnitType.None);
        // Nothing is sent when the unit type is missing or None.
        if (unitType != Common.UnitType.None) {
            Messages.PlayerCommand command = new Messages.PlayerCommand ();
            command.buttonId = Common.GameButton.Powerup;
            command.key = (int)unitType;

            ServiceMessages.Message message = ServiceMessages.Message.Create("BotButtonClick");
            command.Serialize(message);
            gameClient.Send(message);
        }
    }

    public void OnPauseGame(Common.Parameters parameters) {
        // Pause and resume leave timeScale alone here: they ask the server, and timeScale changes
        // only when the DevelopmentSetTimeScale message comes back.
        SetTimeScale( 0 );
    }

    public void OnResumeGame(Common.Parameters parameters) {
        SetTimeScale( 1 );
    }

    public void SetTimeScale (float scale) {
        ServiceMessages.Message message = ServiceMessages.Message.Create("DevelopmentSetTimeScale");
        message.Add(scale);
        gameClient.Send(message);
    }
    
    void OnDevelopmentSetTimeScale(ServiceMessages.Message m) {
        // The first float of the message becomes the local scale; 0 halts stepping in FixedUpdate.
        timeScale = m.GetFloat(0);
    }

    public void Restart() {
        UnityEngine.SceneManagement.SceneManager.LoadScene( "GameFlow"); 
    }

    public void AddBot(bool dummy) {
        PhotonGameClient photonClient = gameClient as PhotonGameClient;
        // Only an unconnected PhotonGameClient blocks the request; any other client always sends.
        if (photonClient && !photonClient.IsConnected)
            return;

        gameClient.Send(dummy ? "AskForDummyBot" : "DevelopmentAskForBot");
    }

    public void BackButtonClick(){
        UnityEngine.SceneManagement.SceneManager.LoadScene("GameFlow");
    }

    public void DevelopmentEndMatch(MessageType.EndMatchResult result) {
        ServiceMessages.Message m = ServiceMessages.Message.Create("DevelopmentEndMatch", result.ToString());
        gameClient.Send(m);
    }

    internal void DevelopmentKill(Common.GameObject go) {
        // Runs the unit death handling locally first, then reports the kill to the server with the
        // object id.
        Common.GameUtils.OnUnitDied( new AttackContext( null, go, simulation, new HitParams(), null ) );

        ServiceMessages.Message m = ServiceMessages.Message.Create("DevelopmentKill", go.gameObjectId);
        gameClient.Send( m );
    }

    internal void DevelopmentRestore() {
        ServiceMessages.Message m = ServiceMessages.Message.Create("DevelopmentRestore");
        gameClient.Send(m);
    }
   
    public void Surrender () {
        Messages.PlayerCommand command = new Messages.PlayerCommand();
        command.buttonId = Common.GameButton.Surrender;
        SendPlayerCommand(command);
        // Marks the surrender, so end tracking reports a lost battle as "retreat".
        surrender = true;
    }
    
    public Common.Simulation GetSimulation () {
        return simulation;
    }
    
    public IEnumerable<Common.GameObject> TestInfluence (Common.GameObject gameObject, Common.PlayerTeam team, float posx, int lane, float speed, Influence influence) {
        // Returns the objects that InfluenceHelper says the influence would affect at that
        // position, lane and speed in the current simulation.
        return Common.InfluenceHelper.Affected (simulation, gameObject, team, posx, lane, speed, influence);
    }

    public string BattleId { get; private set; }

    public string GameModeString () {
        // Ranked battles at an elite rank are reported as "Elite"; other modes use the enum name.
        if (NextGameMode == Common.EGameMode.Ranked && Model.Rank.IsElite (playerProfile.rank)) {
            return "Elite";
        } else {
            return NextGameMode.ToString ();
        }
    }

    bool surrender = false;
    System.DateTime gameStarted;

    int chatCount = 0;

    /// <summary>
    /// Stores the battle id and start time and resets the surrender flag and chat count, then sends
    /// start_combat with the team's stats. Outside spectator and replay it also sends startCombat
    /// and one heroUsage event per team slot.
    /// </summary>
    void trackStartGame () {
        PhotonGameClient photonClient = (gameClient as PhotonGameClient);
        // The battle id is the connected room id for a PhotonGameClient, otherwise the private
        // room name.
        BattleId = photonClient ? photonClient.ConnectedRoomId : FightLauncher.PrivateRoomName ();
        gameStarted = System.DateTime.Now;
        surrender = false;
        chatCount = 0;

        int totalDamage, totalHp, totalTitanLevel;

        ServiceMessages.PlayerProfileData profile = PlayerProfile.Instance.data;
        Common.GameUtils.GetTeamStats (profile, content: Lanes.CoreContent.ContentParser, damage: out totalDamage, hitPoints: out totalHp, levels: out totalTitanLevel);

        isPlayingAgainstVictimBot = Bot.ShouldFightAgainstVictimBot(profile, Content.Parser);
        
        // sponsored_hero is true when any hero in the current army shares a name with an equipped
        // sponsored unit.
        Dictionary<string, string> parameters = new Dictionary<string, string> {
				{ "battle_number", profile.numBattles.ToString() },
                { "battle_id", BattleId},
                { "mode_id", NextGameMode.ToString()},
                { "user_level", Model.Profile.GetLevel(profile, Content.Parser).ToString()},
                { "versus_bot", isPlayingAgainstBot ? bool.TrueString : bool.FalseString},
                { "team_damage", totalDamage.ToString()},
                { "team_hitpoints", totalHp.ToString()},
                { "team_levels", totalTitanLevel.ToString()},
                { "invoker_1", Common.GameUtils.GetTeamUnitAt(profile, 0)},
                { "hero_1", Common.GameUtils.GetTeamUnitAt(profile, 1)},
                { "hero_2", Common.GameUtils.GetTeamUnitAt(profile, 2)},
                { "hero_3", Common.GameUtils.GetTeamUnitAt(profile, 3)},
                { "titan_1", Common.GameUtils.GetTeamUnitAt(profile, 4)},
				{ "elo", profile.pub.elo.ToString()},
                { "sponsored_hero", profile.armies[profile.currentArmy].heroes.Join( profile.sponsored.units.Where(s => s.isEquipped ), u => u, s => s.name, (u,s) => u ).Any() ? bool.TrueString : bool.FalseString}
		};

        // In ClanBoss mode this reads gameInfo.clanBossSetup directly, so the start info must
        // include a boss setup.
        if ( NextGameMode == Common.EGameMode.ClanBoss )
            parameters.Add( "boss_id", gameInfo.clanBossSetup.bossId );

        if (PhotonGameClient.BattleConfig != null) {
            parameters.Add("campaign_step", PhotonGameClient.BattleConfig.campaignBattle.ToString());
        }
        if (simulation.SpawnBonusTasks.Any()) {
            // Bonus task names are joined with commas into one parameter.
            parameters.Add("pickups", simulation.SpawnBonusTasks.FormatConvert(t => t.description.name, "", "", ",", null));
        }

		TrackingClient.trackCustomEvent ("start_combat", parameters);
        
        // BENCHMARKING
        if ( NextGameMode == Common.EGameMode.Spectator || NextGameMode == Common.EGameMode.Replay ) {
            TrackingClient.trackEvent( "startCombat", Tracking.Params(
                "battleID", BattleId,
                "modeID", GameModeString()) );
        } else {
            var startParams = Tracking.Params(
                "battleID", BattleId,
                "modeID", GameModeString(),
                "enemyType", isPlayingAgainstVictimBot ? "victim" : isPlayingAgainstBot ? "bot" : "player",
                "arenaID", PhotonGameClient.BattleConfig == null ? "" : PhotonGameClient.BattleConfig.sceneId,
                "progressContext", getProgressContext() );
            
            // The boss id is added only when a boss setup is present.
            if ( NextGameMode == Common.EGameMode.ClanBoss && gameInfo.clanBossSetup != null ) {
                startParams.Add( "bossID", gameInfo.clanBossSetup.bossId );
            }

            TrackingClient.trackEvent( "startCombat", startParams );

            trackTeamUnits( profile );
        }
    }

    void trackEndGame (Messages.GameResult result) {
        // Spectator and replay battles are not tracked at the end.
        if ( NextGameMode == Common.EGameMode.Spectator || NextGameMode == Common.EGameMode.Replay )
            return;
        
        int totalDamage, totalHp, totalTitanLevel;
        
        ServiceMessages.PlayerProfileData profile = PlayerProfile.Instance.data;
        Common.GameUtils.GetTeamStats (profile, content: Lanes.CoreContent.ContentParser, damage: out totalDamage, hitPoints: out totalHp, levels: out totalTitanLevel);

        TimeSpan  duration = DateTime.Now - gameStarted;

        int maxDuration = Mathf.FloorToInt(simulation.globals.Get("MAX_GAME_DURATION_SECONDS"));
        // Battle length is the time since trackStartGame, clamped between 0 and
        // MAX_GAME_DURATION_SECONDS and floored. 412.7 seconds with a maximum of 300 gives 300.
        int battleDuration =  Mathf.FloorToInt(Mathf.Max(0, Mathf.Min((float)duration.TotalSeconds, maxDuration)));

        bool shouldFightVictimBot = Bot.ShouldFightAgainstVictimBot(profile, Content.Parser);
        string victory;
        
        if (result.winner == GetPlayerTeam()) {
            victory = "win";
        } else if (result.winner == GetEnemyTeam()) {
            victory = "lose";
        } else {
            victory = "draw";
        }
        
        Dictionary<string, string> parameters = new Dictionary<string, string> {
            { "mode_id", NextGameMode.ToString()},
            { "battle_id", BattleId},
            { "surrender", surrender ? bool.TrueString : bool.FalseString},
            { "victory", victory},

            { "user_level", Model.Profile.GetLevel(profile, Content.Parser).ToString()},
            { "elo", profile.pub.elo.ToString()},
            { "user_rank", profile.pub.rank.ToString()},

            { "versus_bot", isPlayingAgainstBot ? bool.TrueString : bool.FalseString},
            { "victim_bot", shouldFightVictimBot.ToString()},

            { "team", GetPlayerTeam().ToString()},

            { "team_damage", totalDamage.ToString()},
            { "team_hitpoints", totalHp.ToString()},
            { "team_levels", totalTitanLevel.ToString()},

            { "invoker_1", Common.GameUtils.GetTeamUnitAt(profile, 0)},
            { "hero_1", Common.GameUtils.GetTeamUnitAt(profile, 1)},
            { "hero_2", Common.GameUtils.GetTeamUnitAt(profile, 2)},
            { "hero_3", Common.GameUtils.GetTeamUnitAt(profile, 3)},
            { "titan_1", Common.GameUtils.GetTeamUnitAt(profile, 4)},

			{ "invoker_1_lvl", Common.GameUtils.GetTeamUnitLevelAt(profile, 0).ToString()},
            { "hero_1_lvl", Common.GameUtils.GetTeamUnitLevelAt(profile, 1).ToString()},
            { "hero_2_lvl", Common.GameUtils.GetTeamUnitLevelAt(profile, 2).ToString()},
            { "hero_3_lvl", Common.GameUtils.GetTeamUnitLevelAt(profile, 3).ToString()},
            { "titan_1_lvl", Common.GameUtils.GetTeamUnitLevelAt(profile, 4).ToString()},

            { "battle_length", battleDuration.ToString()},
            { "player_points", GetPlayerInvoker().ScoreComponent.GetScore().ToString()},
            { "nb_towers", gameInfo.levelData.towers.Count().ToString() }
		};

        if (PhotonGameClient.BattleConfig != null) {
            parameters.Add("campaign_step", PhotonGameClient.BattleConfig.campaignBattle.ToString());
        }
        if (simulation.SpawnBonusTasks.Any()) {
            parameters.Add("pickups", simulation.SpawnBonusTasks.FormatConvert(t => t.description.name, "", "", ",", null));
        }

		TrackingClient.trackCustomEvent ("finish_combat", parameters);
        // Rewards come from comparing the result profile with the profile from before the battle.
        // They are any positive gem difference, the gachas past the old gacha count, and one gacha
        // for each slot box whose entry changed.
        Bundle rewards = new Bundle();
        // gems
        // gachas
        if (result.profile.gems > profile.gems) {
            rewards.gems = result.profile.gems - profile.gems;
        }
        if (result.profile.gachas.Count > profile.gachas.Count) {
            for (var i = profile.gachas.Count; i < result.profile.gachas.Count; i++) {
                rewards.gachas.Add( result.profile.gachas[i] );
            }
        }
        // slot_boxes
        for (var i = 0; i < result.profile.slot_boxes.boxes.Count; i++) {
            if (result.profile.slot_boxes.boxes[i] != profile.slot_boxes.boxes[i]) {
                var key = result.profile.slot_boxes.boxes[i].id.ToString();
                if (Content.BoxesCycle.ContainsKey(key)) {
                    // A changed box is counted only when its id is in BoxesCycle; its gacha type
                    // is the id of the box that the cycle entry names.
                    var box = Content.Boxes[Content.BoxesCycle[key].box_name];
                    rewards.gachas.Add(new ServiceMessages.Gacha {type=box.id});
                }
            }
        }
        TrackingClient.trackReward(rewards, "finish_combat", NextGameMode.ToString());

        // BENCHMARKING

        string endReason = result.winner == GetPlayerTeam() ? "win" : (result.winner == GetEnemyTeam() ? (surrender ? "retreat" : "lose") : "draw");
        
        TrackingClient.trackEvent( "finishCombat", Tracking.Params(
            "battleID", BattleId,
            "modeID", GameModeString(),
            "enemyType", NextGameMode == Common.EGameMode.ClanBoss ? "boss" : isPlayingAgainstVictimBot ? "victim" : isPlayingAgainstBot ? "bot" : "player",
            "arenaID", PhotonGameClient.BattleConfig == null ? "" : PhotonGameClient.BattleConfig.sceneId,
            "progressContext", getProgressContext(),

            "battleSkull", GetPlayerInvoker().ScoreComponent.GetScore(),
            "eloDelta", GameResult.profile.pub.elo - profile.pub.elo,
            "victory", endReason,
            "battleLength", battleDuration,
            "reward", Tracking.RewardFromBundle("finish_combat", rewards)
        ) );
    }

    void trackTeamUnits (ServiceMessages.PlayerProfileData profile) {
        // Skipped while a tutorial runs. For each of the five team slots, it takes the matching
        // available unit that comes last when ordered by level. It reports that unit's level,
        // power level and index in the game config's unit list, which is -1 when absent, as for
        // the leader. Its type is "totem" for the invoker, "titan" for Unit4, "hero" otherwise,
        // and "none" when the config lacks it.
        if ( Tutorial.Running )
            return;
        
        for (int i = 0; i < 5; i++) {
            string unitId = Common.GameUtils.GetTeamUnitAt(profile, i);
            var unit = profile.AllAvailableUnits(false, true).Where(o => o.name == unitId).LastInOrder(u => u.level);
            
            if (unit != null) {
                var gameConfig = GetPlayerConfig();
                var unitPos = gameConfig.units.FindIndex(u => u.name == unit.name);
                Messages.UnitDescription unitInGame = null;
                
                if ( gameConfig.leader.name == unit.name ) {
                    unitInGame = gameConfig.leader;
                } else {
                    unitInGame = gameConfig.units.FirstOrDefault( u => u.name == unit.name );
                }

                string unitType = "none";

                if ( unitInGame != null ) {
                    unitType = unitInGame.unitType == Common.UnitType.Invoker ? "totem" 
                        : unitInGame.unitType == Common.UnitType.Unit4 ? "titan" 
                        : "hero";
                }
                
                TrackingClient.trackEvent( "heroUsage", Tracking.Params(
                    "modeID", NextGameMode.ToString(),
                    "characterID", unitId,
                    "characterLvl", unit.level,
                    "powLvl", unit.power_level,
                    "teamPosition", unitPos,
                    "battleID", BattleId,
                    "characterType", unitType ) );
            }
        }
    }

    void trackChatUsage () {
        // Nothing is reported when no chat was sent during the battle.
        if ( chatCount > 0 ) {
            TrackingClient.trackCustomEvent( "chat_use", Tracking.Parameters(
                "chat_usage", chatCount.ToString(),
                "user_level", Model.Profile.GetLevel(playerProfile, Content.Parser).ToString(),
                "fb_connected", SocialManager.FacebookLoggedIn ? bool.TrueString : bool.FalseString ) );
            
            TrackingClient.trackEvent( "chatUse", Tracking.Params(
                "chatUsage", chatCount,
                "fbConnected", SocialManager.FacebookLoggedIn ) );
        }
    }

    public void trackBattleEvent (string eventId, string name) {
        // In-battle actions are not tracked in replay or spectator mode.
        if ( NextGameMode != Common.EGameMode.Replay && NextGameMode != Common.EGameMode.Spectator )
            TrackingClient.trackEvent( "inBattle", Tracking.Params(
                "battleID", BattleId,
                "actionID", eventId,
                "objectID", name ) );
    }

    int getProgressContext () {
        // Ranked uses elo at an elite rank and the rank otherwise; campaign uses the campaign
        // battle number, clan boss the boss fight level, and every other mode 0.
        switch ( NextGameMode ) {
            case Common.EGameMode.Ranked: return Model.Rank.IsElite ( playerProfile.rank ) ? playerProfile.elo : playerProfile.rank;
            case Common.EGameMode.Campaign: return PhotonGameClient.BattleConfig.campaignBattle;
            case Common.EGameMode.ClanBoss: return Lanes.Content.Parser.bossFights [gameInfo.clanBossSetup.bossId].level;
            default: return 0;
        }
    }

    internal float GetViewSpeed(Common.UnitType unitType) {
        // Returns 0 when there is no local invoker or no local unit of that type.
        Common.GameObject obj = GetPlayerInvoker();
        if (obj == null)
            return 0;
        Common.GameObject unit = simulation.GetObjectsByType(Common.GameObjectType.Unit, GetPlayerTeam()).Where(o => o.unitType == unitType).FirstOrDefault();
        return (unit == null) ? 0 : Common.GameUtils.ViewSpeed (unit, unit.team, false);
    }
    
    internal float GetRetreatCost()
    {
        return MoveComponent.GetRetreatCost( simulation, 1f );
    }

    internal bool ManyUnitsExist(string name) {
        // Counts a unit name across all players' unit lists. The result is true when it appears
        // two or more times, for example when both sides field the same hero.
        return gameInfo.playersConfig.SelectMany(p => p.units.Select(u => u.name)).Where(s => s == name).Count() >= 2;
    }
}
