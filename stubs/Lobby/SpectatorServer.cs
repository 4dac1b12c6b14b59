// Stand-in for the game's spectator server (a game server: not rebuilt, a plain stand-in): TCP on 127.0.0.1, each
// message framed by a 4-byte big-endian length as the client's LanesNetwork.AsynchronousClient frames it, requests as
// game.GameRequest and what it passes on as game.GameReply. A watcher's "Spectator.ViewUser" names the player whose
// battle it watches; what that battle's game server sends for the player (the restore, the commands, the state updates,
// the result: played by a test, as a second Photon client plays a room's server) is passed on to each of its watchers.
// It runs no battle. Stop closes the open connections; Start again listens on the same port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using game;
using ServiceMessages;

namespace Lobby
{
    public class SpectatorServer
    {
        private TcpListener listener;
        // Each open connection and the player it watches (null until its "Spectator.ViewUser").
        private readonly Dictionary<TcpClient, string> watchers = new Dictionary<TcpClient, string>();
        private readonly List<string> viewed = new List<string>();
        private volatile bool stopped;

        /// <summary>The TCP port, chosen at the first Start.</summary>
        public int Port { get; private set; }

        /// <summary>The players whose battles watchers asked to view, in order.</summary>
        public List<string> Viewed { get { lock (watchers) return viewed.ToList(); } }

        public void Start()
        {
            stopped = false;
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() => LobbyServer.AcceptLoop(listener, () => stopped, Track, Serve)) { IsBackground = true, Name = "Spectator" }.Start();
        }

        /// <summary>Stops listening and closes every open connection.</summary>
        public void Stop()
        {
            stopped = true;
            if (listener == null) return;
            listener.Stop();
            lock (watchers)
            {
                foreach (var client in watchers.Keys) client.Close();
                watchers.Clear();
            }
        }

        /// <summary>
        /// Passes a message of the game server's for the player's battle on to each watcher of that player;
        /// gives how many it reached.
        /// </summary>
        public int Send(string userId, Message message)
        {
            var bytes = new MemoryStream();
            new GameProtoSerializer().Serialize(bytes, LobbyServer.ToReply(message));
            byte[] payload = bytes.ToArray();
            int sent = 0;
            lock (watchers)
            {
                foreach (var watcher in watchers.Where(w => w.Value == userId))
                {
                    try { LobbyServer.WriteFrame(watcher.Key.GetStream(), payload); sent++; }
                    catch (Exception) { } // the watcher left
                }
            }
            return sent;
        }

        private void Track(TcpClient client, bool open)
        {
            lock (watchers)
            {
                if (open) watchers[client] = null;
                else watchers.Remove(client);
            }
        }

        // Reads the watcher's requests: "Spectator.ViewUser" names the player it watches; nothing else is asked of it.
        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            byte[] payload;
            while (!stopped && (payload = LobbyServer.ReadFrame(stream)) != null)
            {
                var request = (GameRequest)new GameProtoSerializer().Deserialize(new MemoryStream(payload), null, typeof(GameRequest));
                var message = new Message(new GameReply { type = request.type, values = request.values });
                if (message.Type == Model.Spectator.VIEW_USER)
                    lock (watchers)
                    {
                        watchers[client] = message.GetString(0);
                        viewed.Add(message.GetString(0));
                    }
            }
        }
    }
}
