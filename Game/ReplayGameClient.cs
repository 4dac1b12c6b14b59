/*
 * Plays back a stored replay as a local game. LaunchReplay asks the session service for a replay
 * and listens for the answer. StaticOnListReceived parses the answer into the static replay,
 * switches to replay mode, and launches a fight in a private room on the replay's level. When
 * Start runs in that fight, it builds one ReplayPlayer per recorded player from the replay's
 * commands, broadcasts the start info, and then broadcasts the player list every second.
 * OnBattleFinished resets the time scale and announces a surrender if the replay recorded one.
 */
using UnityEngine;
using Lanes;
using System.Collections;
using System.Linq;
using Messages;
using UnityEngine.SceneManagement;
using ServiceMessages;
using System;
using Common;
using InGame.Utils;

public class ReplayGameClient : LocalGameClient
{
    public static void LaunchReplay(string user_pub_id, string replay_id)
    {
        ClientSession.instance.Send("ReplayGet", user_pub_id, replay_id);
        // The handler is added after the request is sent and removes itself when the answer
        // arrives.
        ClientSession.instance.OnMessage += StaticOnListReceived;
    }

    static void StaticOnListReceived(ServiceMessages.Message m)
    {
        // Other message types are ignored and leave the handler subscribed.
        if (m.Type == "ReplayGetAnswer")
        {
            ClientSession.instance.OnMessage -= StaticOnListReceived;

            // Parse replay message
            replay = new Replay();
            // Any failure while parsing or launching is logged, and the game returns to the
            // GameFlow scene.
            try
            {
                replay.ParseFromMessage(m);

                GameManager.NextGameMode = EGameMode.Replay;

                var bc = BattleConfigurator.CreateConfig(PlayerProfile.Instance.data.AsSingleElement(), Content.Parser);
                bc.sceneId = replay.startInfo.levelData.id;

                FightLauncher.LaunchOnRoom(FightLauncher.PrivateRoomName(), string.Empty, bc, true);
            }
            catch (Exception ex)
            {
                Debug.LogError("Replay not available " + ex);
                SceneManager.LoadScene("GameFlow");
            }
        }
    }

    /// <summary>
    /// Changes Unity's global time scale; OnBattleFinished and OnDestroy set it back to 1.
    /// </summary>
    public static void SetTimeScale(float timeScale)
    {
        Time.timeScale = timeScale;
    }

    ////////////// REPLAY ////////////////
    static Replay replay;

    /// <summary>
    /// Reads the static replay, which StaticOnListReceived fills in before launching the fight.
    /// </summary>
    public override IEnumerator Start()
    {
        while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
        {
            yield return new WaitForEndOfFrame();
        }

        gameMode = GameModeFactory.Create(EGameMode.Replay);
        gameInfo = replay.startInfo;

		//Force Profile Change
		PlayerConfig localPlayer = gameInfo.playersConfig.Where(p => p.profile.id == PlayerProfile.Instance.data.pub.id).FirstOrDefault();
		// The local player is matched by profile id. If the viewer is not in the replay, the first
		// recorded player's profile is used.
		GameManager.Instance.SetPlayerProfile(localPlayer == null ? gameInfo.playersConfig[0].profile : localPlayer.profile);

		Messenger.Broadcast(MessengerEventsEnum.GAME_ROOM_JOINED);

        foreach (var player in gameInfo.playersConfig)
        {
            ServiceMessages.PlayerProfileData profile = new PlayerProfileData();
            profile.pub = player.profile;
            // Each player receives only the commands whose playerId equals its connection id.
            lanePlayers.Add(new ReplayPlayer(
                profile,
                player.connection,
                replay.commands.Where(c => c.playerId == player.connection.id).ToList()));
        }

        // broadcast gameinfo to everyone
        var startmsg = ServiceMessages.Message.Create("GameStartInfo");
        gameInfo.Serialize(startmsg);
        Broadcast(startmsg);
        // Repeats every second for as long as the component runs.
        StartCoroutine(BroadcastPlayerListLoop());
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnBattleFinished);
    }

    void OnBattleFinished()
    {
        SetTimeScale(1f);
        // A surrender by the viewer's own team broadcasts PLAYER_SURRENDER; a surrender by the
        // other team broadcasts ENEMY_SURRENDER.
        if (replay.teamSurrendered != PlayerTeam.None)
        {
            if (replay.teamSurrendered == GameManager.Instance.GetPlayerTeam())
                Messenger.Broadcast(MessengerEventsEnum.PLAYER_SURRENDER);
            else
                Messenger.Broadcast(MessengerEventsEnum.ENEMY_SURRENDER);
        }
    }

    void OnDestroy()
    {
        SetTimeScale(1f);
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnBattleFinished);
    }

    IEnumerator BroadcastPlayerListLoop()
    {
        while (true)
        {
            BroadcastPlayerList();
            yield return new WaitForSeconds(1f);
        }
    }
}
