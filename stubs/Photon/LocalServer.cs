// Stand-in for the Photon master and game servers (Photon): rooms in this process, by app, version and name, with the properties their creator gave; it relays each raised event to the room's other players and runs no game logic.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.LoadBalancing
{
    internal static class LocalServer
    {
        internal static readonly object Sync = new object();

        private static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

        internal class Room
        {
            public string Key;
            public byte MaxPlayers;
            public int LastActorNr;
            public Hashtable Properties;
            public readonly List<LoadBalancingPeer> Players = new List<LoadBalancingPeer>();
        }

        /// <summary>
        /// Answers JoinGame: GameFull when the room holds MaxPlayers (0 is no limit), else Ok with
        /// the new actor number and the room's properties (set by its creator), then a Join event to everyone in the room, the new player too.
        /// </summary>
        internal static bool JoinOrCreate(LoadBalancingPeer peer, string roomName, byte maxPlayers, Hashtable properties)
        {
            lock (Sync)
            {
                if (peer.Room != null)
                    return false;

                var key = peer.AppId + "/" + peer.AppVersion + "/" + roomName;
                Room room;
                if (!rooms.TryGetValue(key, out room))
                {
                    room = new Room { Key = key, MaxPlayers = maxPlayers, Properties = properties ?? new Hashtable() };
                    rooms.Add(key, room);
                }

                if (room.MaxPlayers != 0 && room.Players.Count >= room.MaxPlayers)
                {
                    peer.Respond(OperationCode.JoinGame, ErrorCode.GameFull, null);
                    return true;
                }

                peer.Room = room;
                peer.ActorNr = ++room.LastActorNr;
                room.Players.Add(peer);

                peer.Respond(OperationCode.JoinGame, ErrorCode.Ok, new Dictionary<byte, object> { { ParameterCode.ActorNr, peer.ActorNr }, { ParameterCode.GameProperties, room.Properties } });
                var actors = room.Players.Select(p => p.ActorNr).ToArray();
                foreach (var player in room.Players)
                {
                    player.SendEvent(EventCode.Join, new Dictionary<byte, object>
                    {
                        { ParameterCode.ActorNr, peer.ActorNr },
                        { ParameterCode.ActorList, actors }
                    });
                }
                return true;
            }
        }

        /// <summary>The others get a Leave event; an empty room is closed.</summary>
        internal static void Leave(LoadBalancingPeer peer)
        {
            lock (Sync)
            {
                var room = peer.Room;
                if (room == null)
                    return;

                room.Players.Remove(peer);
                peer.Room = null;
                foreach (var player in room.Players)
                    player.SendEvent(EventCode.Leave, new Dictionary<byte, object> { { ParameterCode.ActorNr, peer.ActorNr } });

                if (room.Players.Count == 0)
                    rooms.Remove(room.Key);
            }
        }

        /// <summary>
        /// Each other player of the room gets the event: its content (a Hashtable is copied, as
        /// sending would) under CustomEventContent and the sender under ActorNr.
        /// </summary>
        internal static bool RaiseEvent(LoadBalancingPeer peer, byte eventCode, object content)
        {
            lock (Sync)
            {
                var room = peer.Room;
                if (room == null)
                    return false;

                foreach (var player in room.Players)
                {
                    if (player == peer)
                        continue;

                    object sent = content;
                    var table = content as Hashtable;
                    if (table != null)
                    {
                        var copy = new Hashtable();
                        foreach (var kv in table)
                            copy[kv.Key] = kv.Value;
                        sent = copy;
                    }

                    player.SendEvent(eventCode, new Dictionary<byte, object>
                    {
                        { ParameterCode.CustomEventContent, sent },
                        { ParameterCode.ActorNr, peer.ActorNr }
                    });
                }
                return true;
            }
        }
    }
}
