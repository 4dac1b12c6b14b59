/*
 * Connects the player to a battle room through the Photon base client. Start waits for the player
 * profile, switches to AltMasterAddress if one is set, and connects. OnConnected fills in a game
 * mode and a BattleConfig if none were supplied, builds the room properties, and calls
 * CreateJoinRoom with the static RoomId. The join, disconnect and error callbacks end the timeout
 * and broadcast game events. Disconnect and error also clear BattleConfig so the next battle
 * starts from scratch. The static fields carry setup between scenes and are read when this
 * component starts and connects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ServiceMessages;
using Lanes;
using InGame.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Common;
using ExitGames.Client.Photon;
using Logger = Common.Logger;

public class PhotonGameClient : PhotonBaseClient
{
	private TimeOut timeout;

	public static string RoomId = string.Empty;
	public static string TeamId = string.Empty;

	public static string AltMasterAddress = string.Empty;
	/// <summary>
	/// Holds the address replaced by AltMasterAddress so that OnDestroy can restore it; empty means
	/// nothing was replaced.
	/// </summary>
	private static string PrevMasterAddress = string.Empty;
	public static BattleConfig BattleConfig = null;
	public static bool AddReconnect = false;

	/// <summary>
	/// TimeOut is taken from the same object; a WatchDog is added only if one is missing.
	/// </summary>
	void Awake()
	{
		timeout = GetComponent<TimeOut>();
		NGUITools.AddMissingComponent<WatchDog>(gameObject);
	}

	private bool isStarted = false;

	/// <summary>
	/// Waits each frame until PlayerProfile data exists, then registers for battle end and
	/// connects.
	/// </summary>
	private System.Collections.IEnumerator Start()
	{
		// force PlayerProfile Awake() to execute
		var tmp = PlayerProfile.Instance;

		while (tmp.data == null)
			yield return null;

		isStarted = true;

		Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnBattleFinished);

		if (!string.IsNullOrEmpty(AltMasterAddress))
		{
			PrevMasterAddress = MasterAddress;
			MasterAddress = AltMasterAddress;
		}

		Connect();
	}

	/// <summary>
	/// Restores the master address and clears both override fields, so the alternate address lasts
	/// only for this client's lifetime.
	/// </summary>
	void OnDestroy()
	{
		if (isStarted)
		{
			Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnBattleFinished);
		}

		if (!String.IsNullOrEmpty(PrevMasterAddress))
		{
			MasterAddress = PrevMasterAddress;
			PrevMasterAddress = string.Empty;
			AltMasterAddress = string.Empty;
		}
	}

	public void Reconnect(float delaySeconds)
	{
		Connect();
	}

	protected override void OnConnected()
	{
		ClientSession.OnBattleConnected();

		// The timeout runs from connection until OnRoomJoined or OnError ends it.
		timeout.Begin("game_timeout");
		if (GameManager.NextGameMode == EGameMode.None)
		{
			GameManager.NextGameMode = EGameMode.Ranked;
			GameManager.PlayAgainstBot = true;
			Logger.LogWarning(string.Format("No Game Mode found, will create a {0} game against a bot.", GameManager.NextGameMode));
		}

		// With no config given, one level is picked with a random number from the entries whose
		// scene matches the active scene and whose group is "Battle".
		if (BattleConfig == null)
		{
			BattleConfig = new BattleConfig();
			var cont = Content.Parser ?? MetaContentParser.Create();
			var sceneName = SceneManager.GetActiveScene().name;
			MetaContentParser.LevelData level =
				cont.scenes.Select(kv => kv.Value)
					.Where(s => s.scene == sceneName && s.group == "Battle")
					.ElementAtChecked(new System.Random().Next());
			BattleConfig.sceneId = level.id;
			Logger.LogWarning(string.Format("No BattleConfig found, using the current scene {0}, {1} was randomly chosen", sceneName, level.id));
		}
		else
		{
			Debug.Log(string.Format("Fighting in scene {0}.", BattleConfig.sceneId));
		}

		var options = new Hashtable();
		options.Add("gamemode", GameManager.NextGameMode.ToString());
		options.Add("TeamId", TeamId);
        // A 20-character random id is made only when none was given, and it stays in the static
        // RoomId.
        if(string.IsNullOrEmpty(RoomId))
            RoomId = Cryptography.GetRandomAlphanumericString(20);
        var tags = new List<string>();

		// A room holds two players by default; a team id turns it into a four-player room tagged
		// "Coop" for the lobby.
		byte maxPlayers = 2;
		foreach (var kv in BattleConfig.SerializeAsStrings("cfg."))
			options.Add(kv.Key, kv.Value);

		if (!string.IsNullOrEmpty(TeamId))
		{
			tags.Add("Coop");
			maxPlayers = 4;
		}

		// The reconnect flag goes into one room request and is then cleared.
		if (AddReconnect)
		{
			options.Add("reconnect", AddReconnect);
			AddReconnect = false;
		}

		options.Add("client_version", Application.version);

		CreateJoinRoom(
			roomId: RoomId,
			roomData: tags,
			joinData: options,
			maxPlayers: maxPlayers
			);
	}

	protected override void OnRoomJoined()
	{
		base.OnRoomJoined();

		timeout.End();
		Messenger.Broadcast(MessengerEventsEnum.GAME_ROOM_JOINED);
	}

	protected override void OnDisconnect(string message)
	{
		ClientSession.OnBattleDisconnect();

		base.OnDisconnect(message);

		// An error disconnect before the game finished is reported as GAME_ON_ERROR; every other
		// disconnect is reported as GAME_ON_DISCONNECT.
		if (IsError && !GameManager.Instance.IsFinished)
		{
			ConnectionError.lastError = "game_disconnect";
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, message);
		}
		else
		{
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_DISCONNECT, message);
		}

		BattleConfig = null;
	}

	protected override void OnError(string error)
	{
		ClientSession.OnBattleDisconnect();

		// Once in the error state, repeated errors only notify the session. Otherwise the error
		// label depends on whether the connection was up, and a live connection is closed.
		if (IsError)
		{
			return;
		}

		base.OnError(error);

        if (IsConnected)
        {
            ConnectionError.lastError = "game_disconnect";
            Disconnect();
        }
        else
        {
            ConnectionError.lastError = "game_connect";   
        }
        
		timeout.End();

		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, error);

		BattleConfig = null;
	}
    
    void OnBattleFinished()
    {
        ClientSession.OnBattleDisconnect();
    }
}
