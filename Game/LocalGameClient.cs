/*
 * Runs a whole battle in-process, with this component acting as the authoritative server for the
 * local player against one bot. Start waits for profile data and downloads, builds the two lane
 * players and the GameStartInfo, broadcasts it, and then resends the player list every second.
 * Messages the client sends are routed by type. "GameDataAck" creates the simulation, so it has to
 * arrive before "PlayerButtonClick" or any other handler that touches the simulation. From then
 * on, FixedUpdate drains the queued commands into each step, pushes state at regular intervals,
 * and settles profiles when the match ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Common;
using Lanes;
using Messages;
using ServiceMessages;
using InGame.Utils;
using System.Linq;
using GameObject = Common.GameObject;
using Logger = Common.Logger;

public class LocalGameClient : MonoBehaviour, GameClient
{
	protected GameMode gameMode;
	protected GameStartInfo gameInfo;
	protected List<LanePlayer> lanePlayers = new List<LanePlayer> ();
	Common.Simulation simulation;
	/// <summary>
	/// Queue of pending commands, filled by Send and by bots and emptied on every FixedUpdate.
	/// </summary>
	List<PlayerCommand> playerCommands = new List<PlayerCommand>();
    /// <summary>
    /// Only a value of zero or less matters here: it stops FixedUpdate from stepping the
    /// simulation.
    /// </summary>
    private float timeScale = 1.0f;
	[Comment("Change the parameters of battle.\nSee https://docs.example/battle-dev-options for more info")]
	public bool enableDevOptions = true;
	public List<string> devOptions;
	/// <summary>
	/// Set once when the match ends. From then on FixedUpdate returns before stepping again.
	/// </summary>
	DateTime? gameFinished = null;
    /// <summary>
    /// framesToSync is checked before it is decremented. Starting at 20, the first state update is
    /// sent on step 21 and then every 20 steps after that (41, 61, …).
    /// </summary>
    private const int SYNC_STEPS = 20;
    private int framesToSync = SYNC_STEPS;
    public event MessageHandler OnMessage;
	public virtual IEnumerator Start()
	{
		while (PlayerProfile.Instance.data == null || !Downloader.AllDownloaded)
			yield return new WaitForEndOfFrame();

		Messenger.Broadcast(MessengerEventsEnum.GAME_ROOM_JOINED);
		lanePlayers.Add(new LocalPlayer(PlayerProfile.Instance.data.Copy()));
        gameMode = GameModeFactory.Create(GameManager.NextGameMode);
		// A BattleConfig set on PhotonGameClient is used as is. Otherwise a new one is built for
		// the scene that is currently loaded.
		BattleConfig cfg = PhotonGameClient.BattleConfig;
		if (cfg == null)
		{
			cfg = new BattleConfig();

			var sceneName = SceneManager.GetActiveScene().name;
			// Considers only "Battle" group entries whose scene matches the active scene, and
			// passes a random non-negative index to ElementAtChecked to pick one of them.
			var level = Content.Scenes.Select(kv => kv.Value).Where(s => s.scene == sceneName && s.group == "Battle").ElementAtChecked(new System.Random().Next());
			cfg.sceneId = level.id;
			
			Logger.LogInfo(string.Format("Creating local game on scene: {0}", cfg.sceneId), Logger.Level.Medium);
		}
        // At this point lanePlayers holds only the local player, which LocalPlayer puts on Red.
        // The bot is added on Blue.
        lanePlayers.Add(gameMode.CreateBot(Content.Parser, 25, new System.Random().Next(), PlayerTeam.Blue, lanePlayers, false, cfg));
        gameInfo = gameMode.CreateGameStartInfo(new System.Random(), cfg, lanePlayers, CoreContent.ContentParser, Content.Parser);
        var msg = Message.Create("GameStartInfo");
        // gameInfo stays in the field so that StartGame can build the simulation from it when
        // "GameDataAck" arrives.
        gameInfo.Serialize(msg);
        Broadcast(msg);

        // This loop never exits, so the player list is rebroadcast every second for as long as the
        // coroutine runs.
        while (true)
        {
			BroadcastPlayerList();
            yield return new WaitForSeconds(1.0f);
        }
    }

    protected void BroadcastPlayerList()
    {
        var list = new Game.PlayerList();
        list.UpdateList(lanePlayers);
		var msg = Message.Create("PlayerList");
        var data = list.GetList();
        data.Serialize(msg);
		Broadcast(msg);
	}

	public void Disconnect()
	{
	}


    /// <summary>
    /// Adds the parameters to the message in the given order and then handles it exactly like a
    /// prebuilt message.
    /// </summary>
    public void Send(string type, params object[] parameters)
    {
        var m = Message.Create(type);
        foreach (var p in parameters)
            m.Add(p);

        Send(m);
    }

    public void Send(Message m)
    {
		// Types that match no case are ignored.
		switch (m.Type)
		{
		case "SetManaReloadRate":
				OnSetManaReloadRate(m);
				break;
			case "SetDpsFactor":
				OnSetDpsFactor(m);
				break;
			case "LockBot":
				OnLockBot(m);
				break;
			case "GameDataAck":
                StartGame();
                break;
			case "PlayerButtonClick":
				var command = new PlayerCommand();
                command.ParseFromMessage(m);
                // Stamps the command with the current frame. The simulation must already exist,
                // which means "GameDataAck" must have come first.
                command.frame = simulation.GetFrame();
                playerCommands.Add(command);
                break;
			case "BotButtonClick":
				OnBotButtonClick(m);
                break;
			case "DevelopmentSetTimeScale":
				OnDevelopmentSetTimeScale(m);
                break;
			
			case "DevelopmentKill":
				OnDevelopmentKill(m);
				break;
			case "DevelopmentEndMatch":
				OnDevelopmentEndMatch(m);
				break;
		}
	}

    /// <summary>
    /// Reads a boolean from index 0 and copies it to the slave flag of every BotTutorial among the
    /// lane players.
    /// </summary>
    private void OnLockBot (Message m)
    {
        var isSlave = m.GetBoolean(0);

        foreach (var player in lanePlayers)
            if (player is BotTutorial)
            (player as BotTutorial).slave = isSlave;
    }

    private void OnDevelopmentKill(Message m)
    {
        // Reads the object id from index 0. Unknown ids are ignored, and a found object dies with
        // a null attacker in the context.
        var obj = simulation.GetObjectById(m.GetInt(0));
        if (obj != null)
        {
			var context = new AttackContext(null, obj, simulation, new HitParams(), null);
            GameUtils.OnUnitDied(context);
        }
    }

	/// <summary>
	/// Follows the same ending sequence as FixedUpdate. Setting gameFinished stops further steps.
	/// </summary>
	private void OnDevelopmentEndMatch(Message m)
	{
		var me = new SimulationEvent { type = "Terminated" };
		simulation.DispatchEvent(me);

		SendGameStateUpdate();
		gameFinished = DateTime.Now;

		var player = GameManager.Instance.GetPlayerTeam();
		var enemy = GameManager.Instance.GetEnemyTeam();
		var endResult = m.GetString(0);
		// If the string at index 0 equals Win, the player's team wins. Draft gives
		// PlayerTeam.None, which GameFinishedLogic treats as a draw. Any other value gives the win
		// to the enemy team.
		var winner = endResult == Common.MessageType.EndMatchResult.Win.ToString() ? player
			: endResult == Common.MessageType.EndMatchResult.Draft.ToString() ? PlayerTeam.None
			: enemy;

		BroadcastFinishGame (winner);
	}
    

    void StartGame() {
        simulation = new Common.Simulation (gameInfo, gameMode);
		// Authority is set before Start runs. The event handler is attached only after Start, so
		// any events raised during Start are not forwarded.
		simulation.IsAuthority = true;

		simulation.Start();
		// Receives the profiles of all lane players. The instance is not stored.
		new SimulationQuestTriggerListener (simulation, lanePlayers.Select(p=>p.GetProfile()).ToList(), Content.Parser);

        simulation.OnEvent += OnSimulationEvent;
		Broadcast (Message.Create("GameStart"));
	}

    void OnSimulationEvent(object sender, SimulationEvent args)
    {
        // Only events that carry a server command are forwarded, as "ServerCreateCommand"
        // messages.
        if (args.serverCommand != null)
        {
            var msg = Message.Create("ServerCreateCommand");
            args.serverCommand.Serialize(msg);
            args.serverCommand.fromServer = true;
            args.serverCommand.Serialize(msg);
            Broadcast(msg);
        }
    }

    void AddBotsCommands()
    {
        foreach (var player in lanePlayers)
        {
            // LocalPlayer always returns null, so only bots add commands here.
            var command = player.GetCommand(simulation);
            if (command != null)
            {
                playerCommands.Add(command);
            }
        }
    }

    void AddPlayersCommands(bool gameFinished = false)
    {
        foreach (var command in playerCommands)
        {
            // Surrender is handled locally and never injected into the simulation.
            if(command.buttonId == GameButton.Surrender)
            {
                OnSurrender(command);
            }
            else
                simulation.InjectInput(command);
        }
        // Clearing the queue makes sure each command is applied in one step only.
        playerCommands.Clear();
    }

	void FixedUpdate()
	{
		// Skips when no game has started, when the match is over, or when the time scale is zero
		// or negative.
		if (simulation == null || gameFinished.HasValue || timeScale <= 0)
			return;

        // Commands queued before this step, from bots first and then players, are applied during
        // this step.
        AddBotsCommands();
        AddPlayersCommands();

        simulation.Step();

		// After gameFinished is set, this block cannot run again, and the next call returns at the
		// guard. The sync countdown below still runs in the frame where the match ended.
		if (simulation.Finished () && !gameFinished.HasValue)
		{
			var me = new SimulationEvent { type = "Terminated" };
			simulation.DispatchEvent(me);

			SendGameStateUpdate();
			gameFinished = DateTime.Now;

			BroadcastFinishGame (simulation.GetWinner());
		}

		if (framesToSync <= 0)
        {
			SendGameStateUpdate();
			framesToSync = SYNC_STEPS;
		}
		framesToSync--;
	}

	void SendGameStateUpdate()
	{
		var state = simulation.GetGameState();
		var msg = Message.Create("GameStateUpdate");
		state.Serialize(msg);
		Broadcast (msg);
	}

	void BroadcastFinishGame(PlayerTeam winner)
	{
		var result = new GameResult();
		// The shared result is computed once. Before each serialization its profile field is
		// swapped, so each non-bot player gets its own "GameFinished" message.
		GameFinishedLogic (result, winner);

		foreach (var player in lanePlayers) 
		{
            if (player.IsBot())
                continue;

			result.profile = player.GetProfile ().Copy();

			var msg = Message.Create ("GameFinished");
			result.Serialize(msg);
			Broadcast (msg);
		}
	}

	void GameFinishedLogic(GameResult result, PlayerTeam winnerTeam)
    {
        result.winner = winnerTeam;
        foreach (var player in lanePlayers)
        {
            var profile = player.GetProfile();
            if (player.IsBot() || profile == null)
                continue;

            // Bots and players without a profile are skipped. For everyone else the battle count
            // rises by one before the mode applies the win, draw or loss update.
            profile.numBattles++;
            // The current mode object is reused when the player's mode matches it. Otherwise a new
            // one is created for that player.
            var mode = player.GameMode() == gameMode.Mode ? gameMode : GameModeFactory.Create(player.GameMode());

            var team = player.GetTeam();
            if (team == winnerTeam)
                mode.UpdateWinnerProfile(profile, Content.Parser, simulation, team);
            else if (winnerTeam == PlayerTeam.None)
                mode.UpdateDrawProfile(profile, Content.Parser, simulation, team);
            else
                mode.UpdateLoserProfile(profile, Content.Parser, simulation, team);

            // True when no invoker outside the winning team has positive health. It is recomputed
            // for each player but gives the same value each time.
            result.invokerDestroyed = !simulation.GetObjects().Where(o => o.type == GameObjectType.Invoker && o.team != winnerTeam && o.health > 0).Any();
            // Saves each updated profile and then requests a flush through the client session.
            ClientSession.instance.Send(Message.Build(Model.Profile.SAVE, profile));
            ClientSession.instance.Send ("ProfileFlush");
        }
	}

    private void OnBotButtonClick(Message message)
    {
        // The click is given to the first bot in lanePlayers by overwriting the parsed player id.
        // When there is no bot, the click is dropped.
        var player = lanePlayers.Find(o => o.IsBot());
        if(player != null)
        {
            var command = new PlayerCommand();
            command.ParseFromMessage(message);
            command.playerId = player.GetId();
            playerCommands.Add(command);
        }
    }

    private void OnSetManaReloadRate(Message message)
    {
        // Runs only in tutorial mode with a running simulation. For example, (7, 0.5) re-tags
        // invoker 7's modifiers: the old ones are removed, and new ones with factor -1 and sum 0.5
        // are added.
        if (simulation != null && simulation.GameMode.IsTutorial())
        {
            var invokerId = message.GetInt(0);
            var manaReloadRate = message.GetFloat(1);
            GameObject invoker = simulation.GetObjectById(invokerId);
            if(invoker != null)
            {
                invoker.StatsComponent.RemoveModifiers("<internal-mana-reload-rate>");
                // A negative rate only removes the earlier override.
                if(manaReloadRate >= 0)
                    invoker.StatsComponent.AddModifiers(LinqEx.Sequence(new StatModifier[]
                    {
                    new StatModifier()
                    {
                        powerId = "<internal-mana-reload-rate>",
                        field = "mana_reload_rate",
                        flags = StatModifierFlags.Stack,
                        factor = -1
                    },
                    new StatModifier()
                    {
                        powerId = "<internal-mana-reload-rate>",
                        field = "mana_reload_rate",
                        flags = StatModifierFlags.Stack,
                        sum = manaReloadRate
                    },
                        }));
            }
        }
    }

    private void OnSetDpsFactor(Message message)
    {
        if (simulation != null && simulation.GameMode.IsTutorial())
        {
            var subheroId = message.GetInt(0);
            var value = message.GetFloat(1);
            GameObject subheroObjectId = simulation.GetObjectById(subheroId);
            if (subheroObjectId != null)
            {
                subheroObjectId.StatsComponent.RemoveModifiers("<internal-dps>");
                // A value of 0 only removes the earlier dps modifier.
                if (value != 0)
                    subheroObjectId.StatsComponent.AddModifiers(LinqEx.Sequence(new StatModifier[]
                    {
                    new StatModifier()
                    {
                        powerId = "<internal-dps>",
                        field = "dps",
                        flags = StatModifierFlags.Stack,
                        factor = value
                    }
                        }));
            }
        }
    }

    private void OnSurrender(PlayerCommand command)
    {
        // An unknown player id aborts the surrender without broadcasting anything.
        var player = lanePlayers.Where(p => p.GetId() == command.playerId).FirstOrDefault();
        if (player == null)
            return;
        var invokerObject = simulation.GetObjects().Where(o => o.type == GameObjectType.Invoker && o.owner == player.GetProfile().pub.id).FirstOrDefault();
        // The surrendering player's invoker, found by owner id, is killed the same way as in
        // OnDevelopmentKill. "Surrender" is broadcast even when no invoker is found.
        if (invokerObject != null)
        {
            var context = new AttackContext(null, invokerObject, simulation, new HitParams(), null);
            GameUtils.OnUnitDied(context);
        }
        Broadcast(Message.Create("Surrender", player.GetProfile().pub.id));
    }

    private void OnDevelopmentSetTimeScale(Message m)
    {
        timeScale = m.GetFloat(0);
		// Echoes the message so that listeners also see the new time scale.
		Broadcast (m);
    }

	protected void Broadcast (Message m)
	{
		OnMessage (this, m);
	}
    public bool IsLocal()
    {
        return true;
    }
}
