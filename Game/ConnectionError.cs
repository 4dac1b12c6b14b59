/*
 * Holds the string codes that classify why the network session failed, and turns the last recorded
 * code into localized title, body and button texts for an error dialog. Other code stores a code
 * in the shared static lastError before raising an error. GetErrorText reads it later, and for
 * codes it does not match it falls back on whether the device currently has any network route.
 */
using UnityEngine;

public class ConnectionError
{
    public const string ERROR_UNSPECIFIED = "generic";
    
    // Lobby
    public const string ERROR_LOBBY_CONNECT = "lobby_connect";
    public const string ERROR_LOBBY_DISCONNECT = "lobby_disconnect";
    public const string ERROR_LOBBY_TIMEOUT = "lobby_timeout";
    public const string ERROR_LOBBY_NO_INTERNET = "lobby_no_internet";
    public const string ERROR_LOBBY_RECONNECT_SUCCESS = "lobby_reconnect_success";
    public const string ERROR_LOBBY_RECONNECT_FAILED = "lobby_reconnect_failed";

    // Matchmaking
    public const string ERROR_MATCHMAKING = "matchmaking";

    // Game
    public const string ERROR_GAME_CONNECT = "game_connect";
    public const string ERROR_GAME_DISCONNECT = "game_disconnect";
    public const string ERROR_GAME_TIMEOUT = "game_timeout";
    public const string ERROR_GAME_START_TIMEOUT  = "game_start_timeout";
    public const string ERROR_GAME_PING_TIMEOUT  = "game_ping_timeout";
    public const string ERROR_GAME_RECONNECT_SUCCESS = "game_reconnect_success";
    
    public const string ERROR_CLIENT_UPDATE = "client_update";
	public const string ERROR_CONTENT_UPDATE = "content_update";
    public const string ERROR_CONTENT_DOWNLOAD = "content_download";
    public const string ERROR_FIGHT_DOWNLOAD = "fight_download";
    public const string ERROR_FIGHT_PROFILE = "fight_profile";
    public const string ERROR_SERVER_NOTICE = "server_notice";
    public const string ERROR_SERVER_MAINTENANCE = "server_maintenance";
    public const string ERROR_SESSION_LOGOUT = "session_logout";

    /// <summary>
    /// Shared by every caller and never cleared here, so it keeps the code of the most recent
    /// failure until something overwrites it; a null value matches none of the codes below.
    /// </summary>
    public static string lastError;

    /// <summary>
    /// Reports only whether the device has some network route (Wi-Fi or mobile data), not whether
    /// any server connection is open.
    /// </summary>
    public static bool IsConnected
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

	/// <summary>
	/// Content, fight, client update, notice and logout codes are checked before connectivity, so
	/// they get their own texts even when the device is offline. Example: lastError "lobby_timeout"
	/// with the network reachable falls through to the connection title/body and the reload button.
	/// </summary>
	public static void GetErrorText(out string title, out string body, out string button)
    {
       // Content, fight profile and fight download failures share one title/body pair.
       if (lastError == ERROR_CONTENT_UPDATE || 
            lastError == ERROR_FIGHT_PROFILE || 
            lastError == ERROR_FIGHT_DOWNLOAD)
        {
            title = InGame.Utils.LocUtils.Localize("TID_ERROR_TITLE");
            body = InGame.Utils.LocUtils.Localize("TID_CONTENT_UPDATE_ERROR_BODY");
        }
        else if (lastError == ERROR_CLIENT_UPDATE)
        {
            title = InGame.Utils.LocUtils.Localize("TID_NEW_UPDATE_FORCED_TITLE");
            body = InGame.Utils.LocUtils.Localize("TID_NEW_UPDATE_FORCED");
        }
        else if (lastError == ERROR_SERVER_NOTICE)
        {
            title = InGame.Utils.LocUtils.Localize("TID_ERROR_TITLE");
            body = InGame.Utils.LocUtils.Localize("TID_CONTENT_UPDATE_ERROR_BODY");
        }
        else if (lastError == ERROR_SESSION_LOGOUT)
        {
            title = InGame.Utils.LocUtils.Localize("TID_ERROR_TITLE");
            body = InGame.Utils.LocUtils.Localize("TID_ERROR_OLD_SESSION_BODY");
        }
        else if (IsConnected)
        {
            // A failed lobby or game connect while the network is up is presented as a maintenance
            // break.
            if (lastError == ERROR_LOBBY_CONNECT || lastError == ERROR_GAME_CONNECT)
            {
                title = InGame.Utils.LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_MAINTENANCE");
                body = InGame.Utils.LocUtils.Localize("TID_START_SESSION_ERROR_BODY_MAINTENANCE");
            }
            else if (lastError == ERROR_SERVER_MAINTENANCE)
            {
                title = InGame.Utils.LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_MAINTENANCE");
                body = InGame.Utils.LocUtils.Localize("TID_START_SESSION_ERROR_BODY_MAINTENANCE_BLOCK");
            }
            else
            {
                title = InGame.Utils.LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_CONNECTION");
                body = InGame.Utils.LocUtils.Localize("TID_START_SESSION_ERROR_BODY_CONNECTION");
            }
        }
        else
        {
            title =InGame.Utils.LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_GENERIC");
            body = InGame.Utils.LocUtils.Localize("TID_START_SESSION_ERROR_BODY_GENERIC");
        }

        // Only a forced client update offers the update button; every other case offers reload.
        if (lastError == ERROR_CLIENT_UPDATE)
        {
            button = InGame.Utils.LocUtils.Localize("TID_NEW_VERSION_BUTTON_UPDATE");
        }
        else
        {
            button = InGame.Utils.LocUtils.Localize("TID_RELOAD");
        }
    }
}
