/*
 * Keeps the single lobby connection of the game alive: it finds the server address over HTTP, logs
 * in over an asynchronous TCP client, and turns protobuf replies into Message objects that it
 * hands to OnMessage. Network callbacks (onReceive, onError, the connected callback) only queue
 * messages or set flags, and Update acts on these once per frame. Update also runs a ping/response
 * watchdog. After login, content is downloaded before OnSessionStart is sent. Static fields
 * (client, message queue, forceClientLogin, restart flags) outlive a scene reload, so a later
 * instance can reuse the connection or be forced to log in again. Errors trigger one reconnection
 * attempt before an error event is broadcast.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using LanesNetwork;
using ServiceMessages;

using game;

using Common;
using InGame.Utils;
using Lanes.MiniJSON;

using ProtoBuf;
using ProtoBuf.Meta;

using Debug = UnityEngine.Debug;

namespace Lanes
{
    public class ClientSession : MonoBehaviour
    {
        #region toolkit variables
        private const bool enableProfiling = false;
        public bool localhost;
        public bool useCustomIP;
        public string customIP;

        #endregion

        #region delegate functions
        public delegate void Callback(Message m);
        public Callback OnMessage;

        public delegate void CallbackSession();
        public CallbackSession OnSessionClosed;
        public CallbackSession OnSessionRestart;

        #endregion

        /// <summary>
        /// Example: paused at 12:00:00 and resumed 45 s later means 45 ≥ 30, so Restart runs; after
        /// 10 s the session is kept unless an error arrived meanwhile.
        /// </summary>
        private const float RELOAD_TIME_SECS = 30.0f; // if paused for more than 30s, reestart client after resuming

        public int tcpPort = 50051;
        private string serverIP;

        private string DeviceId;

        public bool IsClientLogged;
        private PhotonGameClient gameClient;
        private bool restartOnResume;
        private DateTime pausedTime;

        /// <summary>
        /// Set by the connected callback and consumed in Update, which calls onConnected only once
        /// a UserId is known.
        /// </summary>
        private bool _isConnected;
        private bool _isError;
        private bool _isDisconnecting;
        private bool _isRestarting;
        private bool _isReconnecting;
        private bool _oldVersion;

        private bool _contentUpdate;

        private string _errorMsg = string.Empty;
        /// <summary>
        /// These three defaults apply until WaitContentAndStartSession reads overrides from
        /// downloaded content.
        /// </summary>
        private float NETWORK_OPERATION_TIMEOUT = 5.0f;
        private float PING_TIME = 30.0f;
        private float MAX_RESPONSE_TIME = 5.0f;

        /// <summary>
        /// Counts down to the next automatic Ping; every Send resets it to PING_TIME.
        /// </summary>
        private float pingTimer;
        /// <summary>
        /// Counts down after each Send; any received message zeroes it in checkMessages, and
        /// reaching zero while connected is treated as a lost connection.
        /// </summary>
        private float responseTimer;
        private bool _stopTimeout;
        private bool _stopCheckConnection;

        /// <summary>
        /// Static so Update and onError can stop the coroutine currently stored here;
        /// CheckConnection replaces its own handle on every five-second cycle.
        /// </summary>
        static IEnumerator timeoutCoroutine;
        static IEnumerator checkConnection;

        /// <summary>
        /// Filled by onReceive and drained by checkMessages; all access goes through locker.
        /// </summary>
        private static Queue<Message> messages = new Queue<Message>();
        private static object locker = new object();
        private static AsynchronousClient client = null;

        /// <summary>
        /// When true, the next Awake drops the kept client, so the following Start logs in again
        /// from scratch.
        /// </summary>
        private static bool forceClientLogin = false;

        /// <summary>
        /// ClientResumed and ClientRestart are set while a resume or restart is logging in again,
        /// and both are cleared once the session starts; while either is set, an
        /// AccountOldSessionLogout message is ignored.
        /// </summary>
        private static bool ClientResumed = false;
        private static bool ClientRestart = false;

        public static ClientSession instance { get; private set; }

        public string UserId { get; private set; }

        /// <summary>
        /// True only after a login response has been accepted, not merely when the socket is open.
        /// </summary>
        public static bool IsConnected
        {
            get { return instance != null && client != null && client.IsConnected && instance.IsClientLogged; }
        }

        //=============================================================================================================
        // EVENTS
        //=============================================================================================================

        static string GetDeviceId()
        {
            return AndroidDeviceId.generateDeviceUniqueIdentifier();
        }

        /// <summary>
        /// Builds the JSON body of the LoginExtended request; the platform is fixed to Android and
        /// "version" is the protocol version that onLoginResponse compares with the server reply.
        /// </summary>
        string GetLoginString(string deviceId, string username)
        {
            RuntimePlatform platform = RuntimePlatform.Android;
            Dictionary<string, object> dic = new Dictionary<string, object>() { { "deviceId", deviceId }, { "username", username }, { "language", LocUtils.GetLanguage() }, { "platform", platform }, { "version", "2.5" }, { "clientVersion", VersionLabel.ClientVersion() } };
            dic.Add("chk", Downloader.LoadContentChecksum());
            return Json.Serialize(dic);
        }

        /// <summary>
        /// The newest instance becomes instance, and Update deactivates any older one. A client
        /// kept from before a scene reload passes its UserId on here.
        /// </summary>
        void Awake()
        {
            instance = this;
            Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
            Messenger<string>.AddListener(MessengerEventsEnum.LANGUAGE_CHANGED, LanguageChanged);

            gameClient = FindObjectOfType<PhotonGameClient>();

            if (client != null)
            {
                UserId = client.UserId;
                Debug.Log("ClientSession.Awake : UserId=" + UserId);
            }

            if (forceClientLogin)
            {
                forceClientLogin = false;
                Disconnect();
            }
        }

        /// <summary>
        /// Asks the HTTP endpoint where the lobby is, then connects. Example: the reply "A:6000"
        /// gives serverIP "A" and tcpPort 6000, while a reply with no colon becomes the whole
        /// address and keeps the current port. A 503 status reports maintenance but Connect still
        /// runs. A non-numeric port part makes int.Parse throw, which ends the coroutine before
        /// Connect.
        /// </summary>
        IEnumerator Start()
        {
            string deviceId = GetDeviceId();

            BannedID.id = deviceId;

            // GET SERVER IP
            string platform = "android";

            string serverURL = string.Format("http://{0}/{1}/{2}", "lobby.example", platform, VersionLabel.ClientVersion());

            WWW www = new WWW(serverURL);
            yield return www;
            Debug.Log("ClientSession.Start : serverURL: " + serverURL);

            if (string.IsNullOrEmpty(www.error))
            {
                int responseCode = Downloader.getResponseCode(www);
                if (responseCode == 503)
                {
                    onServerMaintenance();
                }
                else
                {
                    string address = www.text;
                    string[] tokens = address.Split(new char[] { ':' });
                    if (tokens.Length > 1)
                    {
                        serverIP = tokens[0];
                        tcpPort = int.Parse(tokens[1]);
                    }
                    else
                    {
                        serverIP = address;
                    }
                }
            }
            else
            {
                Debug.LogError("ClientSession.Start : ERROR accessing serverURL: " + serverURL + " : " + www.error);
            }

            // The localhost and custom IP inspector flags override whatever the server lookup
            // returned.
            if (localhost) serverIP = "127.0.0.1"; else if (useCustomIP) serverIP = customIP;
            Debug.Log("ClientSession.Start : serverIP=" + serverIP + ", tcpPort=" + tcpPort);

            Connect(deviceId);
        }

        void Update()
        {
            if (instance != null && instance != this)
            {
                gameObject.SetActive(false);
            }

            // Login completion is handled only when a UserId also exists, which ProfileLoaded or a
            // reused client supplies.
            if (_isConnected && !string.IsNullOrEmpty(UserId))
            {
                _isConnected = false;
                onConnected();
            }

            if (_stopTimeout)
            {
                _stopTimeout = false;
                StopCoroutine(timeoutCoroutine);
            }

            if (_stopCheckConnection)
            {
                if (checkConnection != null) StopCoroutine(checkConnection);
                checkConnection = null;
                _stopCheckConnection = false;
            }

            if (_isError)
            {
                _isError = false;
                onHandleError();
            }

            // Both watchdog timers advance only while logged in, so they stay frozen during the
            // initial login.
            if (IsConnected)
            {
                if (pingTimer > 0.0f)
                {
                    pingTimer -= Time.deltaTime;

                    if (pingTimer <= 0.0f)
                    {
                        // A Ping goes through Send, which resets both timers, so the ping itself
                        // starts a new response window.
                        this.Send("Ping");
                    }
                }

                if (responseTimer > 0.0f)
                {
                    responseTimer -= Time.deltaTime;

                    if (responseTimer <= 0.0f)
                    {
                        // No response to ping, set connection error
                        ConnectionError.lastError = "lobby_no_internet";
                        onError("Connection Lost");
                    }
                }
            }

            checkMessages();
        }

        /// <summary>
        /// Detaches the callbacks only when this instance owns the static client, so a kept
        /// connection does not call into a destroyed object.
        /// </summary>
        void OnDestroy()
        {
            Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
            Messenger<string>.RemoveListener(MessengerEventsEnum.LANGUAGE_CHANGED, LanguageChanged);

            if (instance == this && client != null)
            {
                client.connectedCallback = null;
                client.receiveCallback = null;
                client.errorCallback = null;
            }
        }

        public bool isPaused { get; private set; }

        /// <summary>
        /// The session is only marked as paused if no purchase, login, services UI, help screen or
        /// ad is active; otherwise isPaused stays false and resuming does nothing here. While
        /// paused, onError sets restartOnResume instead of raising an error.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            Debug.Log("ClientSession.OnApplicationPause : pause=" + pause);
            if (pause)
            {
                bool canKeepSession = !IAPManager.PurchaseInProgress &&
                                      !SocialManager.LoginInProgress &&
                                      !GameServicesManager.LoginInProgress &&
                                      !GameServicesManager.IsServicesUIOpen &&
                                      !HelpShiftManager.IsOpen &&
                                      !AdsController.IsPlaying;
                if (!isPaused && canKeepSession)
                {
                    isPaused = true;
                    pausedTime = System.DateTime.Now;
                    this.Send("ProfileFlush");
                }
            }
            else
            {
                if (isPaused)
                {
                    isPaused = false;
                    if ((DateTime.Now - pausedTime).TotalSeconds >= RELOAD_TIME_SECS || restartOnResume)
                    {
                        // Records whether a battle marker survived the pause before the session is
                        // tracked as restarted.
                        TrackingClient.instance.battleInterrupted = PlayerPrefs.HasKey("BattleStarted");
                        TrackingClient.instance.TrackStartSession();

                        restartOnResume = false;
                        ClientResumed = true;
                        Restart();
                    }
                }
            }
        }

        void OnApplicationQuit()
        {
            Debug.Log("ClientSession.OnApplicationQuit");
            Disconnect();
        }

        //=============================================================================================================
        // LOGIC
        //=============================================================================================================

        void Connect(string deviceId)
        {
            DeviceId = deviceId;

            if (client == null)
            {
                IsClientLogged = false;

                // start message queue
                messages.Clear();

                // Guards the whole login: it keeps running until onConnected replaces it or
                // WaitContentAndStartSession stops it.
                timeoutCoroutine = TimeoutCoroutine();
                StartCoroutine(timeoutCoroutine);

                client = new AsynchronousClient(serverIP, tcpPort, onReceive, onError);

                string user = LocUtils.Localize("TID_YOU");
                string loginString = GetLoginString(deviceId, user);
                client.StartClient(() =>
                {
                    this.Send("LoginExtended", loginString);
                    // Cleared so the login is sent only once for this client.
                    client.connectedCallback = null;

                    _isConnected = true;
                });

                Debug.Log("Client is started");
            }
            else
            {
                UserId = client.UserId;
                IsClientLogged = true;
                ClientResumed = false;
                ClientRestart = false;

                Debug.Log("ClientSession.Connect : reusing UserId=" + UserId);
                client.receiveCallback = onReceive;
                client.errorCallback = onError;

                Messenger.Broadcast(MessengerEventsEnum.SESSION_REFRESH);
            }
        }

        /// <summary>
        /// Passing true marks the coming error callback as intentional, so onError ignores it; a
        /// plain call resets that mark to false.
        /// </summary>
        void Disconnect(bool forceDisconnect = false)
        {
            _isDisconnecting = forceDisconnect;

            if (client != null)
            {
                client.ShutdownClient();
            }
            client = null;
        }

        /// <summary>
        /// Polls once per frame until all content is downloaded, then applies timeout settings from
        /// content. NETWORK_OPERATION_TIMEOUT is read without a fallback value, unlike the other
        /// two settings.
        /// </summary>
        IEnumerator WaitContentAndStartSession()
        {
            while (!Downloader.AllDownloaded)
            {
                yield return null;
            }
            Debug.Log("Content downloaded.");

            NETWORK_OPERATION_TIMEOUT = Content.Globals.GetFloat("NETWORK_OPERATION_TIMEOUT");
            MAX_RESPONSE_TIME = Content.Globals.GetFloat("NETWORK_MAX_RESPONSE_TIME", MAX_RESPONSE_TIME);
            PING_TIME = Content.Globals.GetFloat("NETWORK_PING_TIME", PING_TIME);

            // Stops the timeout that onConnected restarted, because the session is now considered
            // established.
            StopCoroutine(timeoutCoroutine);

            Messenger.Broadcast(MessengerEventsEnum.CONTENT_LOADED, MessengerMode.DONT_REQUIRE_LISTENER);

            // A reconnection that reaches this point is tracked as successful, and listeners are
            // told through OnSessionRestart.
            if (_isReconnecting)
            {
                _isReconnecting = false;

                var errorId = "lobby_reconnect_success";
                var extraParams = new Dictionary<string, string>()
                {
                    {"error_id", errorId},
                    {"error_details", string.Empty},
                    {"is_connected", ConnectionError.IsConnected.ToString()},
                };

                TrackingClient.trackCustomEvent("game_error", extraParams, null);
                TrackingClient.trackError("server", errorId, string.Empty, string.Empty);

                if (OnSessionRestart != null)
                {
                    OnSessionRestart();
                }
            }

            // A marker left by OnBattleConnected that was never cleared by OnBattleDisconnect
            // means the previous battle ended without a clean disconnect; it is reported to the
            // server once and then removed.
            if (PlayerPrefs.HasKey("BattleStarted"))
            {
                string battleStarted = PlayerPrefs.GetString("BattleStarted");
                PlayerPrefs.DeleteKey("BattleStarted");

                Debug.LogWarning("ClientSession : last battle was interrupted with no error : " + battleStarted);
                this.Send("battleInterrupted", battleStarted);
            }
            ClientResumed = false;
            ClientRestart = false;

            // Reaches this GameObject and its children; receivers are optional.
            BroadcastMessage("OnSessionStart", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Each parameter is added to the message in order, so the receiver reads them by position.
        /// </summary>
        public void Send(string type, params object[] parameters)
        {
            Message msg = Message.Create(type);

            foreach (var param in parameters)
            {
                msg.Add(param);
            }
            Send(msg);
        }

        public void Send(Message m)
        {
            // Messages are silently dropped while no client exists, for example between Disconnect
            // and a reconnection.
            if (client == null) return;

            GameRequest request = m.ToGameRequest();
            MemoryStream stream1 = new MemoryStream();
            GameProtoSerializer serializer = new GameProtoSerializer();
            serializer.Serialize(stream1, request);
            client.Send(stream1.ToArray());

            // Every outgoing message restarts both watchdog timers, so with the defaults a Ping is
            // sent only after 30 s without any send, and a reply must arrive within 5 s of the
            // last send.
            pingTimer = PING_TIME;
            responseTimer = MAX_RESPONSE_TIME;
        }

        /// <summary>
        /// Runs on the main thread once Update has seen both the login callback and a UserId. It
        /// restarts the timeout so that the content download must also finish in time, starts the
        /// five-second reachability poll, and waits for content before starting the session.
        /// </summary>
        void onConnected()
        {
            StopCoroutine(timeoutCoroutine);

            Debug.Log("Session started.");
            timeoutCoroutine = TimeoutCoroutine();
            StartCoroutine(timeoutCoroutine);

            checkConnection = CheckConnection();
            StartCoroutine(checkConnection);

            StartCoroutine(WaitContentAndStartSession());
        }

        /// <summary>
        /// The reply is deserialized here but queued under the lock, so that Update handles it on
        /// the main thread.
        /// </summary>
        void onReceive(byte[] bytes)
        {
            MemoryStream stream = new MemoryStream(bytes);
            GameProtoSerializer serializer = new GameProtoSerializer();
            GameReply messageTest = (GameReply)serializer.Deserialize(stream, null, typeof(GameReply));

            lock (locker)
            {
                messages.Enqueue(new Message(messageTest));
            }
        }

        /// <summary>
        /// Errors are turned into flags for Update and never reported directly. An intentional
        /// disconnect is only logged. An error during a pause defers to a restart on resume, and an
        /// error during Restart is dropped. Any other error sets _isError with its message, and
        /// onHandleError takes over.
        /// </summary>
        void onError(string message)
        {
            Debug.Log("ClientSession.onError : " + message);
            if (_isRestarting)
            {
                Debug.Log("ClientSession.onError : client is restarting...");
            }
            if (localhost)
            {
                Debug.LogError("The error happened while having 'localhost' enabled, was that intended?");
            }

            _stopTimeout = true;
            _stopCheckConnection = true;

            // During an intentional disconnect the client has already been shut down, so it is not
            // shut down again here.
            if (!_isDisconnecting)
            {
                Disconnect();
            }

            if (isPaused)
            {
                restartOnResume = true;
            }
            else if (_isDisconnecting)
            {
                _isDisconnecting = false;
                Debug.LogWarning("Disconnected on purpose, ignore");
            }
            else if (!_isRestarting)
            {
                _isError = true;
                _errorMsg = message;
            }

            PhotonGameClient.RoomId = String.Empty;
        }

        /// <summary>
        /// With a battle connection active, the lobby is rebuilt later through forceClientLogin.
        /// Otherwise the first failure triggers one fresh Connect, and a failure during that
        /// attempt ends reconnection and broadcasts GAME_ON_ERROR with the stored message.
        /// </summary>
        void onHandleError()
        {
            if (gameClient != null && gameClient.IsConnected)
            {
                Debug.LogWarning("Client disconnected from Lobby, will reconnect after battle");
                forceClientLogin = true;
            }
            else if (!_isReconnecting)
            {
                Debug.LogWarning("Client disconnected, attempting reconnection...");
                _isReconnecting = true;

                client = null;
                Connect(DeviceId);
            }
            else
            {
                if (_isReconnecting)
                {
                    _isReconnecting = false;
                    // A connect failure during reconnection is relabelled so the dialog and
                    // tracking can tell it apart.
                    if (ConnectionError.lastError == ConnectionError.ERROR_LOBBY_CONNECT)
                    {
                        ConnectionError.lastError = ConnectionError.ERROR_LOBBY_RECONNECT_FAILED;
                    }
                    Debug.LogWarning("Client reconnection failed!");
                }
                Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, _errorMsg);
            }
        }

        /// <summary>
        /// Setting UserId here is what lets Update call onConnected after the login callback.
        /// </summary>
        void ProfileLoaded()
        {
            if (PlayerProfile.Instance.data != null)
            {
                UserId = PlayerProfile.Instance.data.pub.id;
                if (client != null)
                {
                    client.UserId = UserId;
                }
                Debug.Log("ClientSession.ProfileLoaded : UserId=" + UserId);
            }
        }

        void LanguageChanged(string language)
        {
            this.Send("ProfileSetLanguage", LocUtils.GetLanguage());
        }

        /// <summary>
        /// Handles queued replies on the main thread, and any reply counts as a response for the
        /// watchdog. LoginResponse, Received and AccountOldSessionLogout end the loop, so later
        /// messages wait for the next frame. ChecksumUpdated, Notice and ServerMaintenance are
        /// handled here and then also passed on to OnMessage.
        /// </summary>
        void checkMessages()
        {
            lock (locker)
            {
                while (messages.Count > 0)
                {
                    responseTimer = 0.0f;

                    Message msg = messages.Dequeue();

                    if (msg.Type == "LoginResponse")
                    {
                        onLoginResponse(msg);
                        return;
                    }
                    if (msg.Type == "ChecksumUpdated")
                    {
                        onChecksumUpdated(msg.GetString(0), msg.GetString(1));
                    }
                    else if (msg.Type == "Notice")
                    {
                        onServerNotice(msg.GetString(0));
                    }
                    else if (msg.Type == "ServerMaintenance")
                    {
                        onServerMaintenance();
                    }
                    else if (msg.Type == "Received")
                    {
                        // ignore
                        return;
                    }
                    else if (msg.Type == "AccountOldSessionLogout")
                    {
                        if (!ClientResumed && !ClientRestart)
                        {
                            onSessionLogout();
                        }
                        return;
                    }

                    if (OnMessage == null)
                    {
                        Debug.LogWarning("No Message handler set for " + msg.Type + " for " + DeviceId);
                    }
                    else
                    {
                        OnMessage(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the reply in order: error, protocol/client version check, server addresses,
        /// content download. A reply that fails on error or version stops early and never sets
        /// IsClientLogged.
        /// </summary>
        void onLoginResponse(Message message)
        {
            Debug.Log("Login response: " + message.GetString(0));
            var response = Json.Deserialize(message.GetString(0)) as Dictionary<string, object>;

            if (response.ContainsKey("error"))
            {
                // Makes the next scene load log in from scratch, in addition to showing the error.
                forceClientLogin = true;
                ConnectionError.lastError = ConnectionError.ERROR_LOBBY_CONNECT;
                Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, response["error"].ToString());

                return;
            }

            string newVersion = null;

            if (response.ContainsKey("version"))
            {
                string version = response["version"].ToString();

                // Compared with the protocol version sent in GetLoginString, so any other value
                // forces an update.
                if ("2.5" != version)
                {
                    Debug.LogWarning("Expected version: 2.5, Server version: " + version);
                    newVersion = version;

                    _stopTimeout = true;
                    _oldVersion = true;
                }
            }

            // The mere presence of this key marks the client as outdated, whatever its value.
            if (response.ContainsKey("clientVersion"))
            {
                string version = response["clientVersion"].ToString();

                Debug.Log("Expected client version: " + Application.version + ", actual version: " + version);
                newVersion = version;

                _stopTimeout = true;
                _oldVersion = true;
            }

            // Restart sees _oldVersion and opens the update page instead of reloading.
            if (_oldVersion)
            {
                var body = LocUtils.Localize("TID_NEW_UPDATE_FORCED", newVersion);
                ConnectionError.lastError = ConnectionError.ERROR_CLIENT_UPDATE;
                Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_OLD_VERSION, body);

                return;
            }

            if (response.ContainsKey("gameURLs"))
            {
                var gameUrls = response["gameURLs"] as List<object>;
                // Only the first game URL is used.
                if (gameUrls.Count > 0)
                {
                    var nextGameUrl = gameUrls[0].ToString();
                    PhotonBaseClient.MasterAddress = nextGameUrl;
                }
            }

            if (response.ContainsKey("spectatorURL"))
            {
                SpectatorGameClient.ServerIp = response["spectatorURL"].ToString();
            }

            if (response.ContainsKey("gameProtocol"))
            {
                PhotonBaseClient.MasterProtocol = response["gameProtocol"].ToString();
            }

            // Downloads from the server-given checksums and URLs only when both are present;
            // otherwise the downloader's default download runs.
            if (response.ContainsKey("chk") && response.ContainsKey("contentURLs"))
            {
                var chk = response["chk"] as Dictionary<string, object>;
                var urls = response["contentURLs"] as Dictionary<string, object>;
                StartCoroutine(Downloader.DownloadFromURLs(chk, urls));
            }
            else
            {
                StartCoroutine(Downloader.Download());
            }

            ClientResumed = false;
            IsClientLogged = true;
        }

        /// <summary>
        /// Does nothing if the downloader reports no change. A changed localization file, or a
        /// change during a battle scene, only forces a fresh login on the next scene load. Any
        /// other change flushes the profile, shows a content update notice and makes Restart drop
        /// the connection.
        /// </summary>
        public void onChecksumUpdated(string filename, string checksum)
        {
            Debug.LogWarning("ClientSession.onChecksumUpdate : filename=" + filename + ", checksum=" + checksum);
            if (!Downloader.onChecksumUpdated(filename, checksum))
            {
                return;
            }
            bool reload = filename != "localization.tsv.gz" && !SceneManager.GetActiveScene().name.StartsWith("Battle_");
            if (reload)
            {
                Send("ProfileFlush");
                _contentUpdate = true;
                var body = LocUtils.Localize("TID_CONTENT_UPDATE_ERROR_BODY");
                ConnectionError.lastError = ConnectionError.ERROR_CONTENT_UPDATE;
                Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, body);
            }
            else
            {
                forceClientLogin = true;
            }
        }

        /// <summary>
        /// Used both for a 503 from the address lookup and for a ServerMaintenance message.
        /// </summary>
        public void onServerMaintenance()
        {
            Disconnect();

            var message = "Maintenance break";
            ConnectionError.lastError = ConnectionError.ERROR_SERVER_MAINTENANCE;
            Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, message);
        }

        /// <summary>
        /// Outside a battle scene the profile is flushed and the notice shown; during a battle it
        /// only forces a fresh login on the next scene load.
        /// </summary>
        public void onServerNotice(string message)
        {
            bool reload = !SceneManager.GetActiveScene().name.StartsWith("Battle_");
            if (reload)
            {
                Send("ProfileFlush");
                ConnectionError.lastError = ConnectionError.ERROR_SERVER_NOTICE;
                Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, message);
            }
            else
            {
                forceClientLogin = true;
            }
        }

        /// <summary>
        /// Disconnects intentionally, so the resulting error callback is ignored, then reports the
        /// logout outside battle or defers a fresh login during one.
        /// </summary>
        public void onSessionLogout()
        {
            Disconnect(true);
            bool reload = !SceneManager.GetActiveScene().name.StartsWith("Battle_");
            if (reload)
            {
                ConnectionError.lastError = ConnectionError.ERROR_SESSION_LOGOUT;
                Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, "Game started in another device.");
            }
            else
            {
                forceClientLogin = true;
            }
        }

        public void RestartClient()
        {
            if (OnSessionClosed != null)
            {
                OnSessionClosed();
            }
            // restart
            forceClientLogin = true;
            Restart();
        }

        /// <summary>
        /// An outdated client opens the update page and keeps the session. Otherwise the client is
        /// shut down with its callbacks removed first, so its error cannot reach onError, and the
        /// GameFlow scene is loaded, with ClientRestart marking the new login as a restart.
        /// </summary>
        public void Restart()
        {
            Debug.Log("ClientSession.Restart");
            if (_oldVersion)
            {
                _oldVersion = false;
                StartCoroutine(UpdateClient());
                return;
            }

            _isRestarting = true;

            if (_contentUpdate)
            {
                _contentUpdate = false;
                Disconnect();
            }

            if (client != null)
            {
                client.connectedCallback = null;
                client.receiveCallback = null;
                client.errorCallback = null;
                client.ShutdownClient();
            }
            client = null;

            ClientRestart = true;
            SceneManager.LoadScene("GameFlow");
        }

        /// <summary>
        /// Starts from a default store URL and replaces it with "updateURL" from the remote
        /// configuration when that fetch succeeds and contains the key.
        /// </summary>
        IEnumerator UpdateClient()
        {
            string updateUrl = "market://details?id=com.dorrinia.lanes";

            WWW www = new WWW("http://content.lobby.example/configuration/lanes.json");
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                var responseObj = Json.Deserialize(www.text) as Dictionary<string, object>;

                if (responseObj != null && responseObj.ContainsKey("updateURL"))
                {
                    updateUrl = responseObj["updateURL"].ToString();
                }
            }

            Application.OpenURL(updateUrl);
        }

        /// <summary>
        /// With the default 5 s, this warns at 5 s and 10 s and fails at 15 s unless it is stopped
        /// first.
        /// </summary>
        IEnumerator TimeoutCoroutine()
        {
            for (int i = 0; i < 3; ++i)
            {
                yield return new WaitForSeconds(NETWORK_OPERATION_TIMEOUT);
                Debug.LogWarning(string.Format("Connection timeout warning {0} {1}", i + 1, DateTime.Now.ToLongTimeString()));
            }

            Debug.LogWarning("Disconnecting " + DateTime.Now.ToShortTimeString());
            ConnectionError.lastError = ConnectionError.ERROR_LOBBY_TIMEOUT;
            onError("Connection timeout");
        }

        /// <summary>
        /// Checks reachability, then schedules a new copy of itself every 5 s and stores it so
        /// Update can stop the latest one; the chain ends once client is null.
        /// </summary>
        IEnumerator CheckConnection()
        {
            if (client != null)
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    ConnectionError.lastError = ConnectionError.ERROR_LOBBY_NO_INTERNET;
                    onError("Connection lost");
                }
                else
                {
                    yield return new WaitForSeconds(5);
                    checkConnection = CheckConnection();
                    StartCoroutine(checkConnection);
                }
            }
        }

        /// <summary>
        /// Stores a start-time marker in PlayerPrefs so that an unclean end of the battle can be
        /// detected and reported when the next session starts.
        /// </summary>
        public static void OnBattleConnected()
        {
            Debug.Log("ClientSession.OnBattleConnected ...");
            PlayerPrefs.SetString("BattleStarted", StringDate.String(System.DateTime.Now));
        }

        /// <summary>
        /// Clears the marker, so a battle that disconnects normally is not reported as interrupted.
        /// </summary>
        public static void OnBattleDisconnect()
        {
            Debug.Log("ClientSession.OnBattleDisconnect ... ClientResumed=" + ClientResumed);
            PlayerPrefs.DeleteKey("BattleStarted");
        }
    }
}
