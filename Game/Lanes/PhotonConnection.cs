/*
 * Wraps a Photon load-balancing client so the game can connect, join or create one room, and
 * exchange its own Message objects as events. CallConnect stores the connect callbacks and starts
 * the connection. The base client's state changes then arrive in OnStateChanged, which reports
 * success when the lobby is reached and reports a failure or a disconnect when the client drops.
 * CreateJoinRoom records the room name and room callbacks, and the first Join event after it fires
 * onJoinedRoom. Send and OnEvent use the same custom event code. onConnected, onConnectError,
 * onMessage and onJoinedRoom are called without a null check, so they need to be assigned before
 * their events can arrive.
 */
using System;
using System.Collections.Generic;
using ServiceMessages;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using System.Linq;

namespace Lanes
{
    public class PhotonConnection : LoadBalancingClient
    {
        /// <summary>
        /// Only read through UseInterestGroups; nothing in this class changes it from false.
        /// </summary>
        private bool use_interest_groups = false;
        /// <summary>
        /// Name of the room asked for by CreateJoinRoom. When it is empty, OnStateChanged treats a
        /// disconnect as a connection failure; otherwise it treats it as losing the room. It is
        /// cleared when the room request cannot be sent, and after onDisconnect has been reported.
        /// </summary>
        private string roomId;

        public bool UseInterestGroups
        {
            get { return use_interest_groups; }
        }

        public string RoomId
        {
            get { return roomId; }
        }

        /// <summary>
        /// Set by the first Join event after CreateJoinRoom and cleared on disconnect or by a new
        /// CreateJoinRoom, so onJoinedRoom fires at most once per room attempt.
        /// </summary>
        public bool RoomJoined { get; private set; }
        public bool JoinRandomGame;
        /// <summary>
        /// When true, state changes and operation responses are written to the Unity log.
        /// </summary>
        public bool VerboseLog;

        public Action onConnected;
        public Action<string> onConnectError;

        public Action onJoinedRoom;
        public Action<string> onRoomError;

        public Action<string> onDisconnect;
        public Action<Message> onMessage;


        /// <summary>
        /// Sets the app id, version, user id and nickname on the base client, then subscribes
        /// OnStateChanged to its state changes; the protocol defaults to UDP.
        /// </summary>
        public PhotonConnection(string appId, string gameVersion, string userId, string username, ConnectionProtocol protocol = ConnectionProtocol.Udp) : base(protocol)
        {
            AppId = appId;
            AppVersion = gameVersion;
            UserId = userId;
            LocalPlayer.NickName = username;

            OnStateChangeAction += OnStateChanged;
        }

        /// <summary>
        /// Uses the master server address stored by SetMasterAddress if there is one; otherwise it
        /// connects to the "EU" region master. Only a false return from the connect call is
        /// reported here, through onConnectError. Later failures come asynchronously through
        /// OnStateChanged or OnOperationResponse.
        /// </summary>
        public void CallConnect(Action onConnected, Action<string> onConnectError)
        {
            this.onConnected = onConnected;
            this.onConnectError = onConnectError;

            bool connected = false;
            Debug.Log("PhotonConnection.CallConnect : server=" + MasterServerAddress);
            if (!string.IsNullOrEmpty(MasterServerAddress))
            {
                connected = Connect();
            }
            else
            {
                connected = ConnectToRegionMaster("EU");
            }

            if (!connected)
            {
                onConnectError("PhotonConnection.CallConnect : Can't connect to: " + CurrentServerAddress);
            }
        }

        /// <summary>
        /// Stores the address only if it is non-empty and the client is not connected, and returns
        /// whether it did. For example, a call made while connected returns false and leaves the
        /// address of the current connection as it was.
        /// </summary>
        public bool SetMasterAddress(string yourMasterServerAddress)
        {
            if (!string.IsNullOrEmpty(yourMasterServerAddress)
                && !IsConnected)
            {
                MasterServerAddress = yourMasterServerAddress;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Names a few operation codes for verbose logging; any other code prints as
        /// OperationCode(n).
        /// </summary>
        private static string OperationCodeToString(byte code)
        {
            switch (code)
            {
                case OperationCode.Authenticate:
                    return "Authenticate";
                case OperationCode.CreateGame:
                    return "CreateGame";
                case OperationCode.JoinGame:
                    return "JoinGame";
                case OperationCode.JoinLobby:
                    return "JoinLobby";
                case OperationCode.RaiseEvent:
                    return "RaiseEvent";
                default:
                    return "OperationCode(" + code.ToString() + ")";
            }
        }

        /// <summary>
        /// Names the common return codes; any other value prints as ReturnCode(n).
        /// </summary>
        private static string ReturnCodeToString(int returnCode)
        {
            switch (returnCode)
            {
                case ErrorCode.Ok:
                    return "Ok";
                case ErrorCode.InvalidAuthentication:
                    return "InvalidAuthentication";
                case ErrorCode.InternalServerError:
                    return "InternalServerError";
                case ErrorCode.ServerFull:
                    return "ServerFull";
                case ErrorCode.OperationNotAllowedInCurrentState:
                    return "OperationNotAllowedInCurrentState";
            }

            return String.Format("ReturnCode({0})", returnCode);
        }

        /// <summary>
        /// Leave and Join are matched in the first switch and AppStats and GameList in the second;
        /// an unmatched code prints as EventCode(n).
        /// </summary>
        private static string EventCodeToString(byte code)
        {
            switch (code)
            {
                case EventCode.Leave:
                    return "Leave";
                case EventCode.Join:
                    return "Join";
            }

            switch (code)
            {
                case EventCode.AppStats:
                    return "AppStats";
                case EventCode.GameList:
                    return "GameList";
            }

            return String.Format("EventCode({0})", code);
        }

        private static string ParameterCodeToString(byte code)
        {
            switch (code)
            {
                case ParameterCode.ActorList:
                    return "ActorList";
                case ParameterCode.ActorNr:
                    return "ActorNr";
                case ParameterCode.MasterPeerCount:
                    return "MasterPeerCount";
                case ParameterCode.PeerCount:
                    return "PeerCount";
                case ParameterCode.GameCount:
                    return "GameCount";
                case ParameterCode.GameList:
                    return "GameList";
                default:
                    break;
            }

            return String.Format("Parameter({0})", code);
        }

        /// <summary>
        /// Builds a comma-separated key=value list in the dictionary's enumeration order, naming
        /// keys with ParameterCodeToString. Object arrays are written element by element, each
        /// element followed by a comma. For example, ActorNr=3 followed by ActorList=[1,2] gives
        /// "ActorNr=3, ActorList=1,2,". An empty dictionary gives an empty string.
        /// </summary>
        private static string EventParamsToString(Dictionary<byte, object> parameters)
        {
            var logged = string.Empty;
            bool firstParam = true;
            foreach (var pair in parameters)
            {
                if (firstParam)
                {
                    firstParam = false;
                }
                else
                {
                    logged += ", ";
                }

                logged += ParameterCodeToString(pair.Key) + "=";

                if (pair.Value.GetType() == typeof(object[]))
                {
                    foreach (var s in (object[])pair.Value)
                    {
                        logged += s.ToString() + ",";
                    }
                }
                else
                {
                    logged += pair.Value;
                }
            }

            return logged;
        }

        /// <summary>
        /// Acts only on Disconnected and JoinedLobby; other states are just logged when VerboseLog
        /// is on.
        /// </summary>
        private void OnStateChanged(ClientState clientState)
        {
            if (VerboseLog)
            {
                Debug.Log("PhotonConnection.OnStateChanged : clientState=" + clientState + ", address=" + CurrentServerAddress);
            }

            switch (clientState)
            {
                case ClientState.Disconnected:
                    {
                        Debug.Log("PhotonConnection.OnStateChanged : DisconnectedCause=" + DisconnectedCause);
                        // No room was requested, so the drop happened while connecting and is
                        // reported as a connect error. A disconnect whose cause is None is not
                        // reported at all.
                        if (String.IsNullOrEmpty(roomId))
                        {
                            if (DisconnectedCause != DisconnectCause.None)
                            {
                                onConnectError(DisconnectedCause.ToString());
                            }
                        }
                        else
                        {
                            // Inside a room, the cause goes to onDisconnect, or an empty string
                            // when there is none. roomId is then cleared so that a later
                            // disconnect counts as a connect failure. If no onDisconnect handler
                            // is set, roomId keeps its value.
                            if (onDisconnect != null)
                            {
                                if (DisconnectedCause != DisconnectCause.None)
                                {
                                    onDisconnect(DisconnectedCause.ToString());
                                }
                                else
                                {
                                    onDisconnect(string.Empty);
                                }
                                roomId = String.Empty;
                            }
                        }

                        // Reset in both branches so that the next room can fire onJoinedRoom
                        // again.
                        RoomJoined = false;
                    }
                    break;
                // Reaching the lobby is treated as the end of a successful connection.
                case ClientState.JoinedLobby:
                    {
                        onConnected();
                    }
                    break;
            }
        }

        /// <summary>
        /// The base client handles the response first. After that, any non-Ok return code, whatever
        /// the operation, goes to onConnectError by name, such as "ServerFull", or as ReturnCode(n)
        /// for codes without a name.
        /// </summary>
        public override void OnOperationResponse(OperationResponse operationResponse)
        {
            base.OnOperationResponse(operationResponse);

            if (VerboseLog)
            {
                Debug.Log("PhotonConnection.OnOperationResponse : "
                    + OperationCodeToString(operationResponse.OperationCode)
                    + ", returnCode=" + ReturnCodeToString(operationResponse.ReturnCode)
                    + ", address=" + CurrentServerAddress);
            }

            if (operationResponse.ReturnCode != ErrorCode.Ok)
            {
                onConnectError(ReturnCodeToString(operationResponse.ReturnCode));

                return;
            }
        }

        public override void OnEvent(EventData ev)
        {
            base.OnEvent(ev);

            switch (ev.Code)
            {
                // Custom event code, the same one Send raises. The event parameters are rebuilt
                // into a Message and passed to onMessage.
                case 15:
                {
                    var m = Message.Create(ev.Parameters);
                    onMessage(m);
                    break;
                }
                // A Join event can arrive more than once; RoomJoined lets only the first one after
                // CreateJoinRoom call onJoinedRoom.
                case EventCode.Join:
                {
                    if (!RoomJoined)
                    {
                        RoomJoined = true;

                        onJoinedRoom();
                    }
                }
                    break;
            }

        }


        /// <summary>
        /// Stores the room callbacks and name, resets RoomJoined, and asks the base client to join
        /// the named room or create it. roomData lists the property keys shown in the lobby,
        /// joinData holds the custom property values, and user ids are published to the other
        /// players. If the request cannot be sent, roomId is cleared and onRoomError gets a message
        /// when it is set. Success is signalled later by the Join event handled in OnEvent.
        /// </summary>
        public void CreateJoinRoom(string roomName, List<string> roomData, Hashtable joinData, byte maxPlayers, Action onJoinedRoom, Action<string> onRoomError)
        {
            Debug.Log("Creating Room...");
            this.onJoinedRoom = onJoinedRoom;
            this.onRoomError = onRoomError;
            roomId = roomName;
            RoomJoined = false;

            string[] roomData_ = roomData.ToArray();
            var roomOptions = new RoomOptions()
            {
                CustomRoomProperties = joinData,
                CustomRoomPropertiesForLobby = roomData_,
                PublishUserId = true,
                MaxPlayers = maxPlayers
            };
            if (!OpJoinOrCreateRoom(roomName, roomOptions, null, null))
            {
                Debug.LogError("PhotonConnection.CreateJoinRoom : error creating room!");
                roomId = String.Empty;
                if (onRoomError != null)
                {
                    onRoomError("PhotonConnection.CreateJoinRoom : error creating room!");
                }
            }
        }

        /// <summary>
        /// Converts the message to a hashtable and raises it with the event code that OnEvent turns
        /// back into a Message; the true argument asks for reliable delivery.
        /// </summary>
        public void Send(Message m)
        {
            var gameEvent = m.ToHashtable();
            loadBalancingPeer.OpRaiseEvent(15, gameEvent, true, null);
        }
    }
}
