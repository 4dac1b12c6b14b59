/*
 * Carries game messages over a Photon load-balancing connection. Connect first needs a
 * ClientSession. If the session is already connected, the Photon connection starts straight away.
 * If none exists, one is added with localhost set. OnSessionStarted creates the connection and
 * connects. Subclasses override OnConnected and call CreateJoinRoom, and OnRoomJoined then hooks
 * up disconnect and message callbacks that raise OnMessage. Update services the connection every
 * frame, and IsError records failures until the next Connect or Disconnect.
 */
using System;
using System.Collections.Generic;
using Lanes;
using ServiceMessages;
using UnityEngine;

using ExitGames.Client.Photon;

using Logger = Common.Logger;

public class PhotonBaseClient : MonoBehaviour, GameClient
{
    public string appId;
    public bool localhost;
    public bool verboseLog;
    public static string MasterAddress = string.Empty;
    public static string MasterProtocol = string.Empty;

    protected string gameVersion;
    protected PhotonConnection connection;

    public event MessageHandler OnMessage;

    public bool IsConnected
    {
        get { return this.connection != null && this.connection.State == ExitGames.Client.Photon.LoadBalancing.ClientState.Joined; }
    }

    public bool IsDisconnected
    {
        get { return this.connection != null && connection.State == ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected; }
    }

    public string ConnectedRoomId
    {
        // Empty when there is no connection or when the room id is empty.
        get { return this.connection == null || string.IsNullOrEmpty(connection.RoomId) ? string.Empty : connection.RoomId; }
    }

    public bool IsError { get; private set; }

    public void Connect()
    {
        gameVersion = Application.version;
        IsError = false;

        if (ClientSession.IsConnected)
        {
            Debug.Log("PhotonGameClient.Start : ClientSession.instance=" + ClientSession.instance);
            OnSessionStarted();
        }
        else if (FindObjectOfType<ClientSession>() == null)
        {
            Debug.LogWarning("Session was not found and would be created");
            var session = gameObject.AddComponent<ClientSession>();
            session.localhost = true;
        }
    }

    void OnSessionStart()
    {
        OnSessionStarted();
    }

    void OnSessionStarted()
    {
        var protocol = ProtocolFromAddress(MasterAddress);

        if (MasterProtocol == "Tcp")
            protocol = ConnectionProtocol.Tcp;
        else if (MasterProtocol == "Udp")
            protocol =  ConnectionProtocol.Udp;

        Debug.Log("PhotonGameClient.OnSessionStarted : MasterAddress=" + MasterAddress + ", protocol="+protocol);
        // The session's UserId is passed for two of the connection's arguments.
        connection = new PhotonConnection(appId, gameVersion, ClientSession.instance.UserId, ClientSession.instance.UserId, protocol);
        if (verboseLog) connection.VerboseLog = true;
        connection.SetMasterAddress(MasterAddress);
        connection.CallConnect(OnConnected, OnError);
    }

    protected static ConnectionProtocol ProtocolFromAddress(string serverAddress)
    {
        return ConnectionProtocol.Tcp;
    }

    protected virtual void OnConnected()
    {
    }

    protected void CreateJoinRoom(string roomId, List<string> roomData, Hashtable joinData, byte maxPlayers)
    {
        connection.CreateJoinRoom(roomId, roomData, joinData, maxPlayers, OnRoomJoined, OnError);
    }

    protected virtual void OnRoomJoined()
    {
        Debug.Log("PhotonBaseClient.OnRoomJoined : roomId=" + connection.RoomId + ", Waiting Players...");
        // Callbacks are attached only after a room is joined, so earlier disconnects or room
        // messages do not reach these handlers.
        connection.onDisconnect = OnDisconnect;
        connection.onMessage = OnRoomMessage;
    }

    protected virtual void OnRoomMessage(Message msg)
    {
        if (verboseLog) Debug.Log("PhotonGameClient.OnRoomMessage : roomId=" + connection.RoomId + ", msg.type=" + msg.Type);
        if (OnMessage != null)
            OnMessage(this, msg);
    }

    protected virtual void OnDisconnect(string message)
    {
        Debug.LogWarning("PhotonBaseClient.OnDisconnect : " + message);
        // The handler is removed, so it runs at most once per join. An empty message is not
        // recorded as an error.
        connection.onDisconnect = null;
        this.IsError = !string.IsNullOrEmpty(message);
    }

    protected virtual void OnError(string error)
    {
        Debug.LogError("PhotonBaseClient.OnError : " + error.ToString());
        this.IsError = true;
    }

    void Update()
    {
        // The connection is serviced here every frame. Subclass work in OnUpdate runs after it.
        if (connection != null)
            connection.Service();

        OnUpdate();
    }

    protected virtual void OnUpdate()
    {
    }

    public void Disconnect()
    {
        if (connection != null && connection.IsConnected)
            connection.Disconnect();
        // Clears the error flag even when there was no open connection to close.
        IsError = false;
    }

    public void Send(string type, params object[] parameters)
    {
        var m = Message.Create(type);
        foreach (var p in parameters)
            m.Add(p);

        Send(m);
    }

    public void Send(Message m)
    {
        // Messages are sent only while joined to a room. In any other state they are dropped
        // without notice.
        if (IsConnected)
            connection.Send(m);
    }
	public bool IsLocal ()
	{
		return false;
	}
}
