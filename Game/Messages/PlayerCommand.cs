/*
 * Holds one battle input and converts it to and from positional message slots, a DatabaseObject
 * and a flat string dictionary. All ten fields appear in every form in the same order, so writers
 * and readers must change together. Floats are turned into strings in round-trip invariant form,
 * so a command read back from a dictionary compares equal to the one that was written. Equals and
 * GetHashCode test all ten fields, and Copy builds a separate instance through the message form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Common;
using ServiceMessages;
using Persistence;

namespace Messages
{
    /// <summary>
    /// One input of a battle: a button a player (or the server, for spawns, kills and bonuses)
    /// pressed at a frame. key names what the button acts on (a unit type, a bonus task index, a
    /// chat message id), laneId and posx where, agentUnitId and targetUnitId the objects involved.
    /// Sent as "PlayerButtonClick", recorded in replays and restores.
    /// </summary>
    public class PlayerCommand : IMessage
    {
        public int frame;
        public int playerId;
        public GameButton buttonId;
        public int laneId;
        public int key;
        public int subKey;
        public int agentUnitId;
        public int targetUnitId;
        public float posx;
        /// <summary>
        /// Compared in Equals, so the same press issued by a player and by the server count as
        /// different commands.
        /// </summary>
        public bool fromServer;

        public PlayerCommand()
        {
        }

        /// <summary>
        /// Ten slots in this order, the button as its int value. ParseFromMessage reads them back
        /// in the same order.
        /// </summary>
        public void Serialize(Message message)
        {
            // Slot order is the wire contract: when the command starts the message, frame is at
            // slot 0, playerId at 1, buttonId at 2 and so on up to fromServer at 9.
            message.Add(frame);
            message.Add(playerId);
            message.Add((int)buttonId);
            message.Add(laneId);
            message.Add(key);
            message.Add(subKey);
            message.Add(agentUnitId);
            message.Add(targetUnitId);
            // posx is written as a float slot and has to be read back with GetFloat.
            message.Add(posx);
            message.Add(fromServer);
        }

        public void ParseFromMessage(Message message)
        {
            // Offset 0 fits only a message whose first slot is this command's frame.
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads ten entries and advances offset by ten.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            frame = message.GetInt(offset++);
            playerId = message.GetInt(offset++);
            // Any int casts to GameButton, including values with no named member, so an unknown
            // button is not rejected here.
            buttonId = (GameButton)message.GetInt(offset++);
            laneId = message.GetInt(offset++);
            key = message.GetInt(offset++);
            subKey = message.GetInt(offset++);
            agentUnitId = message.GetInt(offset++);
            targetUnitId = message.GetInt(offset++);
            posx = message.GetFloat(offset++);
            fromServer = message.GetBoolean(offset++);
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("frame", frame);
            dbObject.Set("playerId", playerId);
            dbObject.Set("buttonId", (int)buttonId);
            dbObject.Set("laneId", laneId);
            dbObject.Set("key", key);
            dbObject.Set("subKey", subKey);
            dbObject.Set("agentUnitId", agentUnitId);
            dbObject.Set("targetUnitId", targetUnitId);
            dbObject.Set("posx", posx);
            dbObject.Set("fromServer", fromServer);
            return dbObject;
        }

        /// <summary>
        /// Missing keys load as 0 and false.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            frame = dbObject.GetInt("frame", 0);
            playerId = dbObject.GetInt("playerId", 0);
            // A missing buttonId loads as the GameButton whose value is 0.
            buttonId = (GameButton)dbObject.GetInt("buttonId", 0);
            laneId = dbObject.GetInt("laneId", 0);
            key = dbObject.GetInt("key", 0);
            subKey = dbObject.GetInt("subKey", 0);
            agentUnitId = dbObject.GetInt("agentUnitId", 0);
            targetUnitId = dbObject.GetInt("targetUnitId", 0);
            posx = dbObject.GetFloat("posx", 0f);
            fromServer = dbObject.GetBool("fromServer", false);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // Null-valued marker key; DeserializeFromStrDictionary checks whether it is present
            // and ignores its value.
            _dict.Add(_prefix + "!", null);

            _dict.Add(_prefix + "frame", frame.ToString());
            _dict.Add(_prefix + "playerId", playerId.ToString());
            _dict.Add(_prefix + "buttonId", ((int)buttonId).ToString());
            _dict.Add(_prefix + "laneId", laneId.ToString());
            _dict.Add(_prefix + "key", key.ToString());
            _dict.Add(_prefix + "subKey", subKey.ToString());
            _dict.Add(_prefix + "agentUnitId", agentUnitId.ToString());
            _dict.Add(_prefix + "targetUnitId", targetUnitId.ToString());
            // "R" with the invariant culture writes a string that float.Parse turns back into the
            // same value, always with '.' as the separator whatever the machine's culture; e.g.
            // 2.5f is stored as "2.5".
            _dict.Add(_prefix + "posx", posx.ToString("R", CultureInfo.InvariantCulture));
            // Stored as "1" or "0"; on reading, any text except "1" becomes false.
            _dict.Add(_prefix + "fromServer", fromServer ? "1" : "0");
        }

        /// <summary>
        /// Returns null without the "!" marker; otherwise every key must be present.
        /// </summary>
        public static PlayerCommand DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }

            PlayerCommand msg = new PlayerCommand();
            // A missing key throws KeyNotFoundException from the indexer, and non-numeric text
            // throws FormatException from int.Parse.
            msg.frame = int.Parse(_dict[_prefix + "frame"]);
            msg.playerId = int.Parse(_dict[_prefix + "playerId"]);
            msg.buttonId = (GameButton)int.Parse(_dict[_prefix + "buttonId"]);
            msg.laneId = int.Parse(_dict[_prefix + "laneId"]);
            msg.key = int.Parse(_dict[_prefix + "key"]);
            msg.subKey = int.Parse(_dict[_prefix + "subKey"]);
            msg.agentUnitId = int.Parse(_dict[_prefix + "agentUnitId"]);
            msg.targetUnitId = int.Parse(_dict[_prefix + "targetUnitId"]);
            // The invariant culture here matches the writer, so the '.' separator is read the same
            // way on every machine.
            msg.posx = float.Parse(_dict[_prefix + "posx"], CultureInfo.InvariantCulture);
            msg.fromServer = _dict[_prefix + "fromServer"] == "1";
            return msg;
        }

        public override bool Equals(object other)
        {
            PlayerCommand o = other as PlayerCommand;
            if (o == null)
            {
                return false;
            }
            // Float comparison is exact: posx values that differ in the last bit are unequal,
            // while two NaN values compare equal under float.Equals.
            return frame.Equals(o.frame)
                && playerId.Equals(o.playerId)
                && buttonId.Equals(o.buttonId)
                && laneId.Equals(o.laneId)
                && key.Equals(o.key)
                && subKey.Equals(o.subKey)
                && agentUnitId.Equals(o.agentUnitId)
                && targetUnitId.Equals(o.targetUnitId)
                && posx.Equals(o.posx)
                && fromServer.Equals(o.fromServer);
        }

        public override int GetHashCode()
        {
            int hash = 13;
            // unchecked lets the ten multiply-and-add steps wrap around instead of throwing under
            // checked arithmetic; 13 times 7 to the tenth power is 3,672,178,237, which already
            // exceeds the int range.
            unchecked
            {
                hash = (hash * 7) + frame.GetHashCode();
                hash = (hash * 7) + playerId.GetHashCode();
                hash = (hash * 7) + buttonId.GetHashCode();
                hash = (hash * 7) + laneId.GetHashCode();
                hash = (hash * 7) + key.GetHashCode();
                hash = (hash * 7) + subKey.GetHashCode();
                hash = (hash * 7) + agentUnitId.GetHashCode();
                hash = (hash * 7) + targetUnitId.GetHashCode();
                hash = (hash * 7) + posx.GetHashCode();
                hash = (hash * 7) + fromServer.GetHashCode();
            }
            return hash;
        }

        public PlayerCommand Copy()
        {
            // The message is only a scratch buffer for the round trip.
            Message message = Message.Create("PlayerCommand");
            Serialize(message);
            PlayerCommand obj = new PlayerCommand();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
