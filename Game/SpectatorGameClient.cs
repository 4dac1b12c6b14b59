/*
 * Watches another user's live battle over a direct socket connection. StartSpectateUser asks the
 * session service for the battle. The answer supplies the scene id, and the code then either
 * launches a spectator fight or broadcasts SPECTATOR_BATTLE_NOT_FOUND. Once the fight scene runs,
 * Start connects to ServerIp, and a small state machine in Update sends the view request after the
 * connection is made and returns to GameFlow on any error. Replies are decoded in the receive
 * callback, queued under a lock, and drained in Update, so OnMessage handlers are invoked from
 * Update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ExitGames.Client.Photon;
using game;
using LanesNetwork;
using Lanes;
using ProtoBuf.Meta;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Messages;
using InGame.Utils;

public class SpectatorGameClient : MonoBehaviour, GameClient
{
    /// <summary>
    /// The connect callback moves Connecting to Connected. Update moves Connected to Watching after
    /// sending the view request. Any error moves the state to Exiting, which disconnects and loads
    /// GameFlow.
    /// </summary>
    private enum State
    {
        None,
        Connecting,
        Connected,
        Watching,
        Exiting
    }

    public static void StartSpectateUser(string userid)
    {
        sUserId = userid;
        ClientSession.instance.OnMessage += StaticOnMessage;
        ClientSession.instance.Send("Spectator.BattleDetails", userid);
    }

    /// <summary>
    /// Other message types leave the handler subscribed. The answer's first string is the scene id,
    /// and an empty one means no battle was found.
    /// </summary>
    static void StaticOnMessage(ServiceMessages.Message m)
    {
        if (m.Type == "Spectator.BattleDetailsAnswer")
        {
            ClientSession.instance.OnMessage -= StaticOnMessage;

            GameManager.NextGameMode = Common.EGameMode.Spectator;

            var bc = BattleConfigurator.CreateConfig(PlayerProfile.Instance.data.AsSingleElement(), Content.Parser);
            bc.sceneId = m.GetString(0);

            if (!string.IsNullOrEmpty(bc.sceneId))
                FightLauncher.LaunchOnRoom(FightLauncher.PrivateRoomName(), string.Empty, bc, true);
            else
                Messenger<string>.Broadcast(MessengerEventsEnum.SPECTATOR_BATTLE_NOT_FOUND, sUserId);
        }
    }


    private LanesNetwork.AsynchronousClient client;
    /// <summary>
    /// OnReceive fills this queue and Update empties it, both while holding locker.
    /// </summary>
    private Queue<ServiceMessages.Message> messages = new Queue<ServiceMessages.Message>();

    public event MessageHandler OnMessage;
    State state;

    /// <summary>
    /// Expected as host:port; the port is parsed with int.Parse. A missing or invalid part throws
    /// inside Start, which then sets the state to Exiting.
    /// </summary>
    public static string ServerIp;
    static string sUserId;

    public System.Collections.IEnumerator Start()
    {
        while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
        {
            yield return new WaitForEndOfFrame();
        }

        try
        {
            client = new LanesNetwork.AsynchronousClient(ServerIp.Split(':')[0], int.Parse(ServerIp.Split(':')[1]), OnReceive, OnError);
            state = State.Connecting;
            client.StartClient(OnConnected);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            state = State.Exiting;
        }
    }

    void OnDestroy()
    {
        if (client != null && client.IsConnected)
        {
            client.ShutdownClient();
        }
    }

    void OnConnected()
    {
        state = State.Connected;
    }

    private object locker = new object();

    /// <summary>
    /// Each received buffer is decoded as one GameReply; only the enqueue is locked.
    /// </summary>
    void OnReceive(byte[] bytes)
    {
        MemoryStream ms = new MemoryStream(bytes);
        GameProtoSerializer protoSerializer = new GameProtoSerializer();
        var reply = (GameReply)protoSerializer.Deserialize(ms, null, typeof(GameReply));
        lock (locker)
        {
            messages.Enqueue(new ServiceMessages.Message(reply));
        }
    }

    void Update()
    {
        switch (state)
        {
            // Runs once after connecting: it broadcasts room joined, asks to view the stored user,
            // and switches to Watching.
            case State.Connected:
                Messenger.Broadcast(MessengerEventsEnum.GAME_ROOM_JOINED);
                Send("Spectator.ViewUser", sUserId);
                state = State.Watching;
                break;
            case State.Watching:
                break;
            case State.Exiting:
                Disconnect();
                SceneManager.LoadScene("GameFlow");
                break;
        }

        // Handlers run while locker is held, so a receive arriving during processing waits until
        // the queue has been drained.
        lock (locker)
        {
            while (messages.Count > 0)
            {
                ProcessMessage(messages.Dequeue());
            }
        }

        // A receive error flagged by the client also leads to Exiting, which takes effect on the
        // next frame.
        if (client != null && client.ErrorOnReceive && state != State.Exiting)
        {
            Debug.LogWarning("We were disconnected from spectator server.");
            state = State.Exiting;
        }
    }

    private void ProcessMessage(ServiceMessages.Message m)
    {
        Debug.Log(m.Type);
        // A state restore sets the local profile to the first configured player's profile.
        if (m.Type == "GameStateRestore")
        {
            var gameStateRestore = new GameStateRestore();
            gameStateRestore.ParseFromMessage(m);
            GameManager.Instance.SetPlayerProfile(gameStateRestore.startInfo.playersConfig[0].profile);
        }
        else if (m.Type == "Spectator.BattleNotFound")
        {
            Debug.LogWarning("Could not find battle in server, loading GameFlow...");
            state = State.Exiting;
        }

        if (OnMessage != null)
        {
            OnMessage(this, m);
        }
    }

    private void OnError(string e)
    {
        Debug.LogWarning("Recovering from previous error, loading GameFlow...");
        state = State.Exiting;
    }

    public void Disconnect()
    {
        if (client != null && client.IsConnected)
        {
            client.ShutdownClient();
        }
    }

    public void Send(string type, params object[] parameters)
    {
        ServiceMessages.Message r = ServiceMessages.Message.Create(type);
        // Parameters are added in order to a new Message of the given type.
        foreach (object p in parameters)
        {
            r.Add(p);
        }
        Send(r);
    }

    public void Send(ServiceMessages.Message m)
    {
        // Messages sent before Start creates the client are dropped.
        if (client == null) return;

        // Converted to a protobuf GameRequest, serialized into one byte array, and sent as a
        // single buffer.
        game.GameRequest r = m.ToGameRequest();
        ProtoBuf.IExtensible request = r;
        MemoryStream ms = new MemoryStream();
        GameProtoSerializer protoSerializer = new GameProtoSerializer();
        protoSerializer.Serialize(ms, request);
        client.Send(ms.ToArray());
    }

    public bool IsLocal()
    {
        return false;
    }
}
