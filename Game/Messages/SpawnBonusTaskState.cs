/*
 * Carries a bonus spawn task's countdown, stage, lane and x position through three encodings:
 * positional message slots, a DatabaseObject keyed by field name, and a flat string dictionary
 * whose keys share a prefix. Each writer has a reader that must keep its field order or key names.
 * Equals and GetHashCode use all four fields. Copy builds a new instance by writing into a fresh
 * message and parsing it back from offset 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ServiceMessages;
using Persistence;

namespace Messages
{
    /// <summary>
    /// The changing part of a SpawnBonusTask, kept in every GameStateUpdate: its countdown, its
    /// stage and the lane and position chosen when it was announced.
    /// </summary>
    public class SpawnBonusTaskState : IMessage
    {
        public float timeLeft;
        public TaskState state;
        public int lane;
        public float posx;

        public SpawnBonusTaskState()
        {
        }

        /// <summary>
        /// Written as float, int, int, float; ParseFromMessage reads the same order.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(timeLeft);
            message.Add((int)state);
            message.Add(lane);
            message.Add(posx);
        }

        public void ParseFromMessage(Message message)
        {
            // Starts at slot 0, which suits a message that holds only this object; inside a larger
            // message, the ref overload is called with the running offset instead.
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads four entries and advances offset by four.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // Each read uses the current offset and then moves it on, so a caller that starts at
            // 10 ends at 14, ready for the next object.
            timeLeft = message.GetFloat(offset++);
            state = (TaskState)message.GetInt(offset++);
            lane = message.GetInt(offset++);
            posx = message.GetFloat(offset++);
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("timeLeft", timeLeft);
            dbObject.Set("state", (int)state);
            dbObject.Set("lane", lane);
            dbObject.Set("posx", posx);
            return dbObject;
        }

        /// <summary>
        /// Missing keys load as 0, that is a Waiting task.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            timeLeft = dbObject.GetFloat("timeLeft", 0f);
            state = (TaskState)dbObject.GetInt("state", 0);
            lane = dbObject.GetInt("lane", 0);
            posx = dbObject.GetFloat("posx", 0f);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // The null-valued "!" key only records that the object exists. Dictionary.Add throws
            // on a duplicate key, so writing twice with the same prefix into one dictionary fails.
            _dict.Add(_prefix + "!", null);

            // The "R" format with the invariant culture lets float.Parse below get the same value
            // back, whatever decimal separator the machine's locale uses.
            _dict.Add(_prefix + "timeLeft", timeLeft.ToString("R", CultureInfo.InvariantCulture));
            _dict.Add(_prefix + "state", ((int)state).ToString());
            _dict.Add(_prefix + "lane", lane.ToString());
            _dict.Add(_prefix + "posx", posx.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns null without the "!" marker; otherwise every key must be present.
        /// </summary>
        public static SpawnBonusTaskState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }

            SpawnBonusTaskState msg = new SpawnBonusTaskState();
            msg.timeLeft = float.Parse(_dict[_prefix + "timeLeft"], CultureInfo.InvariantCulture);
            // Any int is cast without a check, so a number outside TaskState still loads.
            msg.state = (TaskState)int.Parse(_dict[_prefix + "state"]);
            msg.lane = int.Parse(_dict[_prefix + "lane"]);
            msg.posx = float.Parse(_dict[_prefix + "posx"], CultureInfo.InvariantCulture);
            return msg;
        }

        public override bool Equals(object other)
        {
            SpawnBonusTaskState o = other as SpawnBonusTaskState;
            if (o == null)
            {
                return false;
            }
            // float.Equals counts NaN as equal to NaN, unlike ==, so two states that both have a
            // NaN countdown compare equal.
            return timeLeft.Equals(o.timeLeft) && state.Equals(o.state) && lane.Equals(o.lane) && posx.Equals(o.posx);
        }

        public override int GetHashCode()
        {
            int hash = 13;
            // Overflow wraps here, even in a checked build. The first step gives 13 * 7 = 91 plus
            // the timeLeft hash.
            unchecked
            {
                hash = (hash * 7) + timeLeft.GetHashCode();
                hash = (hash * 7) + state.GetHashCode();
                hash = (hash * 7) + lane.GetHashCode();
                hash = (hash * 7) + posx.GetHashCode();
            }
            return hash;
        }

        public SpawnBonusTaskState Copy()
        {
            Message message = Message.Create("SpawnBonusTaskState");
            Serialize(message);
            SpawnBonusTaskState obj = new SpawnBonusTaskState();
            // After the parse, offset is 4, the four slots that Serialize wrote.
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
