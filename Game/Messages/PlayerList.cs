/*
 * Wraps a list of PlayerConnectionData and converts it to and from message slots, a DatabaseObject
 * array and a string dictionary. Each form writes a count or an array and then hands every entry
 * to PlayerConnectionData, which must consume a fixed set of slots or keys so the next entry can
 * be found. The readers treat the existing list differently: the message reader replaces its
 * contents, the database reader appends to it, and the dictionary reader builds a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Persistence;

namespace Messages
{
    /// <summary>
    /// The room's players, sent as "PlayerList" when a battle's players are known; the battle
    /// screen shows each team's names from it.
    /// </summary>
    public class PlayerList : IMessage
    {
        public List<PlayerConnectionData> players = new List<PlayerConnectionData>();

        public PlayerList()
        {
        }

        /// <summary>
        /// A count, then each player's own slots. A null list is written as count 0.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(players == null ? 0 : players.Count());
            if (players != null)
            {
                foreach (PlayerConnectionData o in players)
                {
                    // Each entry writes its own slots straight after the previous one, so the
                    // reader can walk them all with one running offset.
                    o.Serialize(message);
                }
            }
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads the count, then that many players, leaving offset after the last one.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            int count = message.GetInt(offset++);
            if (players == null)
            {
                players = new List<PlayerConnectionData>();
            }
            else
            {
                // Clearing first means a reused PlayerList holds only the players just parsed, not
                // those from an earlier parse.
                players.Clear();
            }
            // The uint index and int count are compared as long, so a count of 0 or less reads no
            // entries; a count of 2 reads six slots after the count.
            for (uint i = 0; i < count; i++)
            {
                PlayerConnectionData item = new PlayerConnectionData();
                item.ParseFromMessage(message, ref offset);
                players.Add(item);
            }
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();
            DatabaseArray players = new DatabaseArray();
            // Each entry becomes its own DatabaseObject inside the array, in list order.
            this.players.ForEach(o => players.Add(o.ToDatabaseObject()));
            dbObject.Set("players", players);
            return dbObject;
        }

        /// <summary>
        /// Entries are appended to the current list; a missing "players" array leaves it as is.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            DatabaseArray players = dbObject.GetArray("players");
            if (players != null)
            {
                for (int i = 0; i < players.Count(); i++)
                {
                    PlayerConnectionData item = new PlayerConnectionData();
                    item.FromDatabaseObject(players.GetObject(i));
                    this.players.Add(item);
                }
            }
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);

            _dict.Add(_prefix + "players@n", players.Count.ToString());
            for (int i = 0; i < players.Count; i++)
            {
                PlayerConnectionData o = players[i];
                // A null entry writes no keys, so its index has no marker and the reader puts null
                // back at that position.
                if (o != null)
                {
                    o.SerializeIntoStrDictionary(_dict, _prefix + "players@" + i.ToString() + ".");
                }
            }
        }

        /// <summary>
        /// Returns null without the "!" marker; otherwise the count key must be present.
        /// </summary>
        public static PlayerList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }

            PlayerList msg = new PlayerList();
            // The count key alone decides how many indexes are read, whatever entry keys the
            // dictionary holds.
            int count = int.Parse(_dict[_prefix + "players@n"]);
            msg.players = new List<PlayerConnectionData>();
            for (int i = 0; i < count; i++)
            {
                msg.players.Add(PlayerConnectionData.DeserializeFromStrDictionary(_dict, _prefix + "players@" + i.ToString() + "."));
            }
            return msg;
        }

        public override bool Equals(object other)
        {
            PlayerList o = other as PlayerList;
            if (o == null)
            {
                return false;
            }
            // Compares element by element in order using PlayerConnectionData.Equals; lists of
            // different lengths are unequal.
            return players.SequenceEqual(o.players);
        }

        public override int GetHashCode()
        {
            int hash = 13;
            // The hash comes from the list object itself, not from its entries.
            hash = (hash * 7) + players.GetHashCode();
            return hash;
        }

        public PlayerList Copy()
        {
            Message message = Message.Create("PlayerList");
            Serialize(message);
            PlayerList obj = new PlayerList();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
