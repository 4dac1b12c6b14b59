/*
 * Runs the in-game connection error popup and decides when a lost battle should be rejoined
 * instead. Messenger events pass error texts to ProcessError, which disconnects the Photon client
 * and remembers the room id. It then retries the room with a growing delay, up to three times, or
 * opens the reconnect, can't-reconnect or default panel using text from ConnectionError. Game
 * start, room-reconnected and restored events update the start time, attempt count and reconnected
 * flag that ProcessError reads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Hud_ErrorPanel : MonoBehaviour
{
	/// <summary>
	/// Open shows the panel matching the value and hides the others; None hides them all.
	/// </summary>
	enum PopupType
	{
		None,
		Default,		// Generic disconnection, user must restart client
		Reconnect,		// Reconnect to battle room (first time)
		CantReconnect,	// Battle room not found, user must restart client
	}

	public UILabel errorTitle;
	public UILabel errorLabel;
	public UILabel labelButton;
	public UIButton restartButton;
	public UILabel restartLabel;
	public GameObject panelReconnect;
	public GameObject panelNoReconnect;
	public GameObject panelPermissions;

	PhotonGameClient gameClient;
	string lastText;
	/// <summary>
	/// Room id captured before disconnecting, so retries and the Reconnect button can target the
	/// same room after the client drops it. An empty id blocks reconnecting.
	/// </summary>
	string lastRoomId;
	bool isOpen;
	/// <summary>
	/// Seconds left before the restart button reappears. It is only set for server notices; 0 means
	/// no countdown.
	/// </summary>
	float showButtonTimer;
	/// <summary>
	/// Automatic reconnect attempts so far. It also sets the retry delay in seconds and is capped
	/// at three. It is reset on restore or when the reconnect popup opens.
	/// </summary>
	int gameReconnectCount;
	/// <summary>
	/// Set once the reconnect popup has been shown, so a later failure shows the can't-reconnect
	/// panel instead.
	/// </summary>
	bool openReconnectPopup;
	/// <summary>
	/// True between the room-reconnected event and the restore event. While it is set, a new error
	/// is logged as a server-side disconnect and not retried.
	/// </summary>
	bool isRoomReconnected;
	bool gameStarted;
	DateTime gameStartTime;
	float gameDurationSecs;
	/// <summary>
	/// Lets OnDestroy remove listeners only if Start added them.
	/// </summary>
	bool isInitialized;
	
	void OnEnable()
	{
		// Hides the 3D box while the panel is active. OnDisable shows it again, which also happens
		// when Start deactivates the object.
		Messenger<bool>.Broadcast(MessengerEventsEnum.SHOW_BOX_3D, false);
	}

	void OnDisable()
	{
		Messenger<bool>.Broadcast(MessengerEventsEnum.SHOW_BOX_3D, true);
	}
		
	void Start()
	{
		Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_ERROR, OnErrorEventCallback);
		Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_OLD_VERSION, OnClientRestartEventCallback);
		Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, OnClientRestartEventCallback);
		Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_NEEDS_PERMISSION, OnClientNeedsPermission);
		Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_DISPLAY_MESSAGE, OnDisplayMessage);

		Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStartCallback);
		Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_RESTORED, OnGameRestoredCallback);
		Messenger.AddListener(MessengerEventsEnum.GAME_ROOM_RECONNECTED, OnGameReconnectCallback);
		isInitialized = true;

		gameClient = UnityEngine.Object.FindObjectOfType<PhotonGameClient>();
		lastRoomId = string.Empty;
		// Hidden right after registering. The Messenger listeners are delegates, so they still
		// receive events while the object is inactive.
		gameObject.SetActive(false);
		isOpen = false;
	}
	
	void OnDestroy()
	{
		if (isInitialized)
		{
			Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_ERROR, OnErrorEventCallback);
			Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_OLD_VERSION, OnClientRestartEventCallback);
			Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, OnClientRestartEventCallback);
			Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_NEEDS_PERMISSION, OnClientNeedsPermission);
			Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_DISPLAY_MESSAGE, OnDisplayMessage);

			Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStartCallback);
			Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_RESTORED, OnGameRestoredCallback);
			Messenger.RemoveListener(MessengerEventsEnum.GAME_ROOM_RECONNECTED, OnGameReconnectCallback);
		}
	}

	void Update()
	{
		if (isOpen)
		{
			// Animate quit button, show quit button after timer expired
			if (showButtonTimer > 0f)
			{
				// Clamped to 0 once it crosses zero, so the button is switched on only once per
				// countdown.
				showButtonTimer -= Time.deltaTime;
				if (showButtonTimer <= 0f)
				{
					showButtonTimer = 0;
					if (restartButton)
						restartButton.gameObject.SetActive(true);
				}
			}

			// While the popup is open, Escape tracks a game end and quits the application.
			if(Input.GetKeyDown(KeyCode.Escape)){
					TrackingClient.trackEvent("gameEnded",Tracking.Params(),true);
					Application.Quit();
			}
		}
	}
	
	void OnErrorEventCallback(string text)
	{

		// Tracks only when the text differs from the last tracked text and no popup is open.
		// ProcessError runs either way and returns early by itself if a popup is open.
		if (text != lastText && !isOpen)
		{
			// Track only once per dialog
			string tag = "game_error";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("error_id", ConnectionError.lastError);
			parameters.Add("error_details", text);
			parameters.Add("is_connected", ConnectionError.IsConnected.ToString());
			TrackingClient.trackCustomEvent(tag, parameters, null);
			TrackingClient.trackError("server", ConnectionError.lastError,text,string.Empty);	
			lastText = text;
		}
		
		ProcessError(text);
	}
	
	/// <summary>
	/// Ignores empty text and calls made while the popup is open. It tracks a fixed "error" id
	/// instead of ConnectionError.lastError.
	/// </summary>
	void OnDisconnectEventCallback(string text)
	{
		if (!string.IsNullOrEmpty(text) && !isOpen)
		{
			// Track only once per dialog
			string tag = "game_error";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("error_id", "error");
			parameters.Add("error_details", text);
			parameters.Add("is_connected", ConnectionError.IsConnected.ToString());
			TrackingClient.trackCustomEvent(tag, parameters, null);	
			TrackingClient.trackError("server", "error",text,string.Empty);	

			ProcessError(text);
		}
	}
	
	/// <summary>
	/// Handles both old-version and server-notice events. Unlike the error callback, it tracks
	/// every non-empty text, even when a popup is already open.
	/// </summary>
	void OnClientRestartEventCallback(string text)
	{
		if (!string.IsNullOrEmpty(text))
		{
			string tag = "game_error";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("error_id", ConnectionError.lastError);
			parameters.Add("error_details", text);
			parameters.Add("is_connected", ConnectionError.IsConnected.ToString());
			TrackingClient.trackCustomEvent(tag, parameters, null);	
			TrackingClient.trackError("server", ConnectionError.lastError,text,string.Empty);	
			
			ProcessError(text);
		}
	}
	
	void OnClientNeedsPermission(string permission)
	{
		if (panelPermissions)
		{
			// Permission requests and display messages go to the PermissionsController on the
			// permissions panel. Without that panel, permissions are only logged.
			PermissionsController controller = panelPermissions.GetComponent<PermissionsController>();
			controller.OpenPermission(permission);
		}
		else
		{
			Debug.LogWarning("Hud_ErrorPanel.OnClientNeedsPermission : panel not assigned, permission=" + permission);
		}
	}

	void OnDisplayMessage(string tidMessage)
	{
		if (panelPermissions)
		{
			PermissionsController controller = panelPermissions.GetComponent<PermissionsController>();
			controller.OpenMessage(tidMessage);
		}
	}

	/// <summary>
	/// Stores the wall-clock start and the maximum match length, so ProcessError can tell whether
	/// match time is still running when a disconnect arrives.
	/// </summary>
	void OnGameStartCallback()
	{
		gameStarted = true;
		gameStartTime = System.DateTime.Now;
		gameDurationSecs = GameManager.Instance.GetSimulation().globals.Get("MAX_GAME_DURATION_SECONDS");
	}

	void OnGameRestoredCallback()
	{
		Debug.Log("Hud_ErrorPanel : game successfully restored ...");
		// Track only once per dialog
		string tag = "game_error";
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("error_id", "game_reconnect_success");
		parameters.Add("error_details", string.Empty);
		parameters.Add("is_connected", ConnectionError.IsConnected.ToString());
		TrackingClient.trackCustomEvent(tag, parameters, null);	
		TrackingClient.trackError("server", "game_reconnect_success", string.Empty, string.Empty);

		// A completed restore clears the reconnected flag, attempt count and popup flag, so a
		// later disconnect starts a fresh cycle.
		isRoomReconnected = false;
		gameReconnectCount = 0;
		openReconnectPopup = false;
		Close();
	}
	
	void OnGameReconnectCallback()
	{
		Debug.Log("Hud_ErrorPanel : Reconnected to room, waiting for restore ...");
		isRoomReconnected = true;
	}

	/// <summary>
	/// Disconnect and ping-timeout errors always count as a lost battle. Connect and timeout errors
	/// count only after at least one reconnect attempt. Any other error returns false.
	/// </summary>
	bool IsBattleDisconnection()
	{
		if (ConnectionError.lastError == "game_disconnect" || ConnectionError.lastError == "game_ping_timeout")
		{
			return true;
		}

		if (gameReconnectCount > 0)
		{
			return (ConnectionError.lastError == "game_connect" || ConnectionError.lastError == "game_timeout");
		}

		return false;
	}

	/// <summary>
	/// Reconnecting needs all of the following: a game client, the BATTLE_RECONNECT_ENABLED global
	/// set to "1", an unfinished battle, no tutorial running or failed, and a known room id.
	/// </summary>
	bool CanReconnectToBattle()
	{
		if (gameClient != null)
		{
			// Feature flag
			if (!Lanes.Content.Globals.ContainsKey("BATTLE_RECONNECT_ENABLED") || Lanes.Content.Globals.GetString("BATTLE_RECONNECT_ENABLED") != "1")
			{
				return false;
			}
			// Battle already finished
			if (GameManager.Instance.IsFinished)
			{
				return false;
			}
			// Tutorial is sensible to battle disconnections, ignore reconnect
			if (Tutorial.Running || Tutorial.ErrorDuringTutorial)
			{
				return false;
			}
			if (!string.IsNullOrEmpty(lastRoomId))
			{
				return true;
			}
		}
		return false;
	}

	void Open(PopupType type)
	{
		// isOpen is set even for None, and Close clears it afterwards. The main object is active
		// only for Default, so the reconnect and can't-reconnect panels are toggled separately.
		isOpen = true;
		gameObject.SetActive(type == PopupType.Default);

		if (panelReconnect)
		{
			panelReconnect.SetActive(type == PopupType.Reconnect);
		}

		if (panelNoReconnect)
		{
			panelNoReconnect.SetActive(type == PopupType.CantReconnect);
		}
	}

	void Close()
	{
		Open(PopupType.None);
		isOpen = false;
	}

	void ProcessError(string text)
	{
		// Once a popup is open, further errors change nothing here.
		if (isOpen)
			return;

		// A start timeout outside Challenge, Tournament, Spectator and Replay modes adds a bot
		// instead of showing any error.
		if (ConnectionError.lastError == "game_start_timeout" && GameManager.NextGameMode != Common.EGameMode.Challenge && GameManager.NextGameMode != Common.EGameMode.Tournament && GameManager.NextGameMode != Common.EGameMode.Spectator && GameManager.NextGameMode != Common.EGameMode.Replay)
		{
			Debug.LogWarning("Hud_ErrorPanel : timeout starting battle, adding a bot");
			GameManager.Instance.AddBot(false);
			return;
		}
		
		if (gameClient != null)
		{
			// Battle already finished, ignore error
			if (GameManager.Instance.IsFinished)
			{
				Debug.LogWarning("Hud_ErrorPanel : error after battle finished, ignoring");
				return;
			}
			
			// Keeps the previous room id when the client no longer reports one, so a second error
			// still knows which room to rejoin.
			if (!string.IsNullOrEmpty(gameClient.ConnectedRoomId))
			{
				lastRoomId = gameClient.ConnectedRoomId;
			}
			
			gameClient.Disconnect();
			Debug.LogWarning("Hud_ErrorPanel.ProcessError: roomId="+lastRoomId+", text=" + text);
		}

		// This is a false positive
		if (isRoomReconnected)
		{
			Debug.LogWarning("Hud_ErrorPanel : disconnected by server after reconnection");
		}
		// Connection error, after a few seconds try to reconnect
		else if (IsBattleDisconnection() && CanReconnectToBattle() && gameReconnectCount < 3)
		{
			Debug.Log("Reconnecting to battle, room=" + lastRoomId + ", attempt=" + gameReconnectCount);
			PhotonGameClient.RoomId = lastRoomId;
			gameClient.Reconnect(1f * gameReconnectCount);
			gameReconnectCount++;
			return;
		}
		// Connection error and we already tried to reconnect 3 times, user must restart client
		if (CanReconnectToBattle() && !Tutorial.Running && !Tutorial.ErrorDuringTutorial )
		{
			// Battle disconnection, open specific reconnection popup before generic one
			if(openReconnectPopup)
			{
				// Open specific popups only first time, next time open default popup
				Open(PopupType.CantReconnect);
			}
			else 
			{
				// Without a recorded game start, the match counts as not running, so no reconnect
				// popup is offered. For example, a start 100 s ago with a 180 s limit gives 100 <
				// 180, so the match is running.
				bool isMatchRunning = false;

				// Check if match time is still running
				if (gameStarted)
				{
					TimeSpan duration = DateTime.Now - gameStartTime;
					isMatchRunning = (duration.TotalSeconds < gameDurationSecs);
				}

				if (isMatchRunning && !isRoomReconnected)
				{
					// Opening popup before server confirmation
					// Sometimes we disconnect from battle room (ex. not enough memory
					// on device) and server reconnects us but we didn't detect it in
					// client. If popup is opened meanwhile we should still close it

					openReconnectPopup = true;
					// Restarts the count, so the Reconnect button and any later errors get a fresh
					// set of three automatic retries.
					gameReconnectCount = 0;
					Open(PopupType.Reconnect);
				}
			}
		}

		// Falls back to the default popup when no specific panel opened, for example when
		// reconnecting is disabled or match time is over.
		if (!isOpen)
		{
			Open(PopupType.Default);
		}	
		
		// Every child BoxCollider is re-enabled each time an error is shown.
		BoxCollider[] colliders = gameObject.GetComponentsInChildren<BoxCollider>();
		foreach( BoxCollider collider in colliders )
		{
			collider.enabled = true;
		}
		
		if (restartButton)
		{
			restartButton.gameObject.SetActive(true);
			restartButton.isEnabled = true;
		}

		{
			// Texts come from ConnectionError. A server notice replaces the message with the
			// received text and hides the restart button for 10 seconds. Maintenance hides the
			// button with no countdown, so it stays hidden.
			string title, message, button;
			ConnectionError.GetErrorText(out title, out message, out button);
			
			if (ConnectionError.lastError == "server_notice")
			{
				message = text;
				restartButton.gameObject.SetActive(false);
				showButtonTimer = 10f;
			}
			else if (ConnectionError.lastError == "server_maintenance")
			{
				restartButton.gameObject.SetActive(false);
			}
			errorTitle.text = title;
			errorLabel.text = message;
			labelButton.text = button;
		}
	}

	/// <summary>
	/// Rejoins the remembered room with no delay and counts it as an attempt. If this fails,
	/// IsBattleDisconnection also treats connect and timeout errors as battle losses.
	/// </summary>
	public void OnReconnectClick()
	{
		PhotonGameClient.RoomId = lastRoomId;
		gameClient.Reconnect(0f);
		gameReconnectCount++;
		Close();
	}

	/// <summary>
	/// A matchmaking error only closes the popup and keeps the button usable. Any other error
	/// restarts the client session, or reloads the GameFlow scene when no session exists.
	/// </summary>
	public void OnRestartClick()
	{
		// Disable button for the rest of the scene
		if (restartButton)
		{
			restartButton.isEnabled = false;
		}

		if (ConnectionError.lastError == "matchmaking")
		{
			if (restartButton)
			{
				restartButton.isEnabled = true;
			}

			Close();
		}
		else
		{
			if(Lanes.ClientSession.instance != null)
			{
                Lanes.ClientSession.instance.Restart();
			}
			else
			{
			   UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("GameFlow");
			}
		}

		// Reset after every click, so checks for specific ids such as matchmaking no longer match
		// the error just handled.
		ConnectionError.lastError = "generic";
	}
}
