// Stand-in for ExitGames.Client.Photon.LoadBalancing.LoadBalancingPeer (Photon): the client's line to the in-process server; what arrives waits until Service().
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class LoadBalancingPeer
    {
        private readonly LoadBalancingClient client;
        private readonly List<KeyValuePair<int, Action>> incoming = new List<KeyValuePair<int, Action>>();

        // Bumped on every connect and disconnect: what arrived for an earlier connection is dropped.
        private int connection;
        private bool connected;

        internal string ServerAddress { get; private set; }
        internal string AppId { get; private set; }
        internal string AppVersion { get; private set; }
        internal LocalServer.Room Room;
        internal int ActorNr;

        /// <summary>
        /// protocolType is ignored because nothing crosses a network; Photon's peer opens a UDP or
        /// TCP connection with it.
        /// </summary>
        public LoadBalancingPeer(LoadBalancingClient client, ConnectionProtocol protocolType)
        {
            this.client = client;
        }

        /// <summary>Sends an event to the other players of the room; false when not in a room.</summary>
        public virtual bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            // sendReliable and raiseEventOptions are ignored, so every other player in the room
            // gets the event; Photon uses the options to choose receivers and caching.
            return LocalServer.RaiseEvent(this, eventCode, customEventContent);
        }

        internal bool Connect(string address)
        {
            lock (LocalServer.Sync)
            {
                if (connected || string.IsNullOrEmpty(address))
                    return false;

                connected = true;
                connection++;
                ServerAddress = address;
                Receive(client.OnPeerConnected);
                return true;
            }
        }

        internal void Disconnect()
        {
            lock (LocalServer.Sync)
            {
                if (!connected)
                    return;

                LocalServer.Leave(this);
                connected = false;
                connection++;
                Receive(client.OnPeerDisconnected);
            }
        }

        internal void OpAuthenticate(string appId, string appVersion, string userId)
        {
            lock (LocalServer.Sync)
            {
                if (!connected)
                    return;

                AppId = appId;
                AppVersion = appVersion;
                Respond(OperationCode.Authenticate, ErrorCode.Ok, null);
            }
        }

        internal void OpJoinLobby()
        {
            lock (LocalServer.Sync)
            {
                if (connected)
                    Respond(OperationCode.JoinLobby, ErrorCode.Ok, null);
            }
        }

        internal bool OpJoinOrCreateRoom(string roomName, RoomOptions roomOptions)
        {
            return LocalServer.JoinOrCreate(this, roomName, roomOptions == null ? (byte)0 : roomOptions.MaxPlayers, roomOptions == null ? null : roomOptions.CustomRoomProperties);
        }

        /// <summary>Runs what had arrived when the call began, in order.</summary>
        internal void Service()
        {
            KeyValuePair<int, Action>[] arrived;
            lock (LocalServer.Sync)
            {
                arrived = incoming.ToArray();
                incoming.Clear();
            }

            // Unlike Photon's Service, this sends nothing; it only runs the callbacks already
            // queued for the current connection.
            foreach (var item in arrived)
            {
                lock (LocalServer.Sync)
                {
                    if (item.Key != connection)
                        continue;
                }
                item.Value();
            }
        }

        // The callers hold LocalServer.Sync.
        internal void Respond(byte operationCode, int returnCode, Dictionary<byte, object> parameters)
        {
            var response = new OperationResponse
            {
                OperationCode = operationCode,
                ReturnCode = (short)returnCode,
                Parameters = parameters ?? new Dictionary<byte, object>()
            };
            Receive(() => client.OnOperationResponse(response));
        }

        internal void SendEvent(byte code, Dictionary<byte, object> parameters)
        {
            var ev = new EventData { Code = code, Parameters = parameters };
            Receive(() => client.OnEvent(ev));
        }

        private void Receive(Action action)
        {
            incoming.Add(new KeyValuePair<int, Action>(connection, action));
        }
    }
}
