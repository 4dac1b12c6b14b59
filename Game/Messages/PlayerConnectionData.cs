/*
 * Describes one room participant and converts it to and from message slots, a DatabaseObject and a
 * string dictionary, keeping the same three fields in the same order in each. PlayerList stores a
 * sequence of these, so its readers depend on each entry consuming exactly its own slots or keys.
 */
using System;
using System.Collections.Generic;
using Common;
using ServiceMessages;
using Persistence;

namespace Messages
{
    /// <summary>
    /// Who a battle participant is in the room: their player id in the battle, their name and
    /// the team they play for.
    /// </summary>
    public class PlayerConnectionData : IMessage
    {
        public int id;
        /// <summary>
        /// Starts empty rather than null, so a freshly built instance writes an empty name.
        /// </summary>
        public string username = string.Empty;
        public PlayerTeam team;

        public PlayerConnectionData()
        {
        }

        /// <summary>
        /// Written as int, string, int (the team's value); ParseFromMessage reads the same order.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(id);
            message.Add(username);
            message.Add((int)team);
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Consumes exactly three slots; PlayerList relies on this to find where the next player
        /// begins.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            id = message.GetInt(offset++);
            username = message.GetString(offset++);
            team = (PlayerTeam)message.GetInt(offset++);
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("id", id);
            dbObject.Set("username", username);
            dbObject.Set("team", (int)team);
            return dbObject;
        }

        /// <summary>
        /// Missing keys load as 0 and an empty name.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            id = dbObject.GetInt("id", 0);
            username = dbObject.GetString("username", string.Empty);
            // A missing team loads as the PlayerTeam whose value is 0.
            team = (PlayerTeam)dbObject.GetInt("team", 0);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);

            _dict.Add(_prefix + "id", id.ToString());
            // The name is stored as it is, so a null username becomes a null value under the key
            // and reads back as null.
            _dict.Add(_prefix + "username", username);
            _dict.Add(_prefix + "team", ((int)team).ToString());
        }

        /// <summary>
        /// Returns null without the "!" marker; otherwise every key must be present.
        /// </summary>
        public static PlayerConnectionData DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }

            PlayerConnectionData msg = new PlayerConnectionData();
            msg.id = int.Parse(_dict[_prefix + "id"]);
            msg.username = _dict[_prefix + "username"];
            msg.team = (PlayerTeam)int.Parse(_dict[_prefix + "team"]);
            return msg;
        }

        public override bool Equals(object other)
        {
            PlayerConnectionData o = other as PlayerConnectionData;
            if (o == null)
            {
                return false;
            }
            // The static string.Equals compares ordinally and case-sensitively, and treats two
            // null names as equal.
            return id.Equals(o.id) && string.Equals(username, o.username) && team.Equals(o.team);
        }

        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + id.GetHashCode();
            // A null name contributes 0, so hashing accepts the same null names that Equals does.
            hash = (hash * 7) + (username == null ? 0 : username.GetHashCode());
            hash = (hash * 7) + team.GetHashCode();
            return hash;
        }

        public PlayerConnectionData Copy()
        {
            Message message = Message.Create("PlayerConnectionData");
            Serialize(message);
            PlayerConnectionData obj = new PlayerConnectionData();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
