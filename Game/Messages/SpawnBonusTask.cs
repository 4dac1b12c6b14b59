/*
 * Holds one planned bonus spawn and converts it to and from message slots, a DatabaseObject and a
 * string dictionary; the optional UnitDescription is marked by a flag, a null marker or its own
 * key prefix. GetState and SetState move the four fields that change during a battle (timeLeft,
 * state, lane, posx) through a SpawnBonusTaskState, leaving description, originalTime, normalDist
 * and deviation as the fixed plan. Each full form writes all eight fields in one order, and
 * Equals, GetHashCode and Copy cover all eight, including the description.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ServiceMessages;
using Persistence;

namespace Messages
{
    /// <summary>
    /// A bonus the world spawns during a battle, planned in GameStartInfo: which unit, when
    /// (originalTime; timeLeft counts down to the announcement), and how its position is drawn
    /// (deviation, normal or uniform). The simulation fills lane and posx when it announces the
    /// bonus and moves state Waiting → Anticipated → Triggered.
    /// </summary>
    public class SpawnBonusTask : IMessage
    {
        public UnitDescription description;
        public float originalTime;
        /// <summary>
        /// GetState and SetState copy this value but not originalTime, so originalTime keeps the
        /// planned time through state updates.
        /// </summary>
        public float timeLeft;
        public bool normalDist;
        public float deviation;
        public TaskState state;
        public int lane;
        public float posx;

        public SpawnBonusTask()
        {
        }

        /// <summary>
        /// The changing part, for a GameStateUpdate.
        /// </summary>
        public SpawnBonusTaskState GetState()
        {
            // A new object is built on each call and holds its own copies of the four values, so
            // changing it does not change this task.
            SpawnBonusTaskState s = new SpawnBonusTaskState();
            s.timeLeft = timeLeft;
            s.state = state;
            s.lane = lane;
            s.posx = posx;
            return s;
        }

        /// <summary>
        /// Only the four changing fields are overwritten; description and the planned timing stay
        /// as they were. A null s throws on the first field read.
        /// </summary>
        public void SetState(SpawnBonusTaskState s)
        {
            timeLeft = s.timeLeft;
            state = s.state;
            lane = s.lane;
            posx = s.posx;
        }

        /// <summary>
        /// A presence flag before the description, then the seven values in this order.
        /// ParseFromMessage reads the same order.
        /// </summary>
        public void Serialize(Message message)
        {
            // The flag tells the reader whether description slots come first; the seven fixed
            // slots follow in the same order either way.
            if (description != null)
            {
                message.Add(true);
                description.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            message.Add(originalTime);
            message.Add(timeLeft);
            message.Add(normalDist);
            message.Add(deviation);
            // The state enum travels as its int value.
            message.Add((int)state);
            message.Add(lane);
            message.Add(posx);
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            // A false flag skips the description and leaves any existing one untouched; a true
            // flag refills an existing instance or creates one.
            if (message.GetBoolean(offset++))
            {
                if (description == null)
                {
                    description = new UnitDescription();
                }
                description.ParseFromMessage(message, ref offset);
            }
            // From here the reads mirror the seven writes; the description uses however many slots
            // UnitDescription consumes, which is why offset is passed by ref.
            originalTime = message.GetFloat(offset++);
            timeLeft = message.GetFloat(offset++);
            normalDist = message.GetBoolean(offset++);
            deviation = message.GetFloat(offset++);
            state = (TaskState)message.GetInt(offset++);
            lane = message.GetInt(offset++);
            posx = message.GetFloat(offset++);
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();
            // Written even when true, so a load can clear a description that an existing instance
            // already holds.
            dbObject.Set("description_is_null", description == null);
            if (description != null)
            {
                dbObject.Set("description", description.ToDatabaseObject());
            }
            dbObject.Set("originalTime", originalTime);
            dbObject.Set("timeLeft", timeLeft);
            dbObject.Set("normalDist", normalDist);
            dbObject.Set("deviation", deviation);
            dbObject.Set("state", (int)state);
            dbObject.Set("lane", lane);
            dbObject.Set("posx", posx);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            // A true marker clears the description; with neither the marker nor a "description"
            // entry, the current description is kept.
            if (dbObject.GetBool("description_is_null") == true)
            {
                description = null;
            }
            else if (dbObject.Contains("description"))
            {
                if (description == null)
                {
                    description = new UnitDescription();
                }
                description.FromDatabaseObject(dbObject.GetObject("description"));
            }
            originalTime = dbObject.GetFloat("originalTime", 0f);
            timeLeft = dbObject.GetFloat("timeLeft", 0f);
            normalDist = dbObject.GetBool("normalDist", false);
            deviation = dbObject.GetFloat("deviation", 0f);
            // A missing state loads as the TaskState whose value is 0.
            state = (TaskState)dbObject.GetInt("state", 0);
            lane = dbObject.GetInt("lane", 0);
            posx = dbObject.GetFloat("posx", 0f);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // The description, when present, adds its keys under the "description." prefix ahead
            // of the task's own keys.
            _dict.Add(_prefix + "!", null);

            if (description != null)
            {
                description.SerializeIntoStrDictionary(_dict, _prefix + "description.");
            }
            // Floats use "R" with the invariant culture so float.Parse below returns the exact
            // value; e.g. an originalTime of 12.5f is stored as "12.5".
            _dict.Add(_prefix + "originalTime", originalTime.ToString("R", CultureInfo.InvariantCulture));
            _dict.Add(_prefix + "timeLeft", timeLeft.ToString("R", CultureInfo.InvariantCulture));
            _dict.Add(_prefix + "normalDist", normalDist ? "1" : "0");
            _dict.Add(_prefix + "deviation", deviation.ToString("R", CultureInfo.InvariantCulture));
            _dict.Add(_prefix + "state", ((int)state).ToString());
            _dict.Add(_prefix + "lane", lane.ToString());
            _dict.Add(_prefix + "posx", posx.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns null without the "!" marker; a missing description marker gives a null
        /// description.
        /// </summary>
        public static SpawnBonusTask DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }

            SpawnBonusTask msg = new SpawnBonusTask();
            // Called whether or not a description was written; what a missing description yields
            // depends on UnitDescription's reader.
            msg.description = UnitDescription.DeserializeFromStrDictionary(_dict, _prefix + "description.");
            msg.originalTime = float.Parse(_dict[_prefix + "originalTime"], CultureInfo.InvariantCulture);
            msg.timeLeft = float.Parse(_dict[_prefix + "timeLeft"], CultureInfo.InvariantCulture);
            // "1" is the only text that reads as true.
            msg.normalDist = _dict[_prefix + "normalDist"] == "1";
            msg.deviation = float.Parse(_dict[_prefix + "deviation"], CultureInfo.InvariantCulture);
            msg.state = (TaskState)int.Parse(_dict[_prefix + "state"]);
            msg.lane = int.Parse(_dict[_prefix + "lane"]);
            msg.posx = float.Parse(_dict[_prefix + "posx"], CultureInfo.InvariantCulture);
            return msg;
        }

        public override bool Equals(object other)
        {
            SpawnBonusTask o = other as SpawnBonusTask;
            if (o == null)
            {
                return false;
            }
            // object.Equals returns true when both descriptions are null, false when only one is,
            // and otherwise uses UnitDescription.Equals.
            return object.Equals(description, o.description)
                && originalTime.Equals(o.originalTime)
                && timeLeft.Equals(o.timeLeft)
                && normalDist.Equals(o.normalDist)
                && deviation.Equals(o.deviation)
                && state.Equals(o.state)
                && lane.Equals(o.lane)
                && posx.Equals(o.posx);
        }

        public override int GetHashCode()
        {
            int hash = 13;
            // unchecked lets the eight multiply-and-add steps wrap instead of throwing; 13 times 7
            // to the eighth power is already 74,942,413 before any field hash is added, and the
            // added hash codes can push the total past the int range.
            unchecked
            {
                hash = (hash * 7) + (description == null ? 0 : description.GetHashCode());
                hash = (hash * 7) + originalTime.GetHashCode();
                hash = (hash * 7) + timeLeft.GetHashCode();
                hash = (hash * 7) + normalDist.GetHashCode();
                hash = (hash * 7) + deviation.GetHashCode();
                hash = (hash * 7) + state.GetHashCode();
                hash = (hash * 7) + lane.GetHashCode();
                hash = (hash * 7) + posx.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Copies through a message round trip, so the description is copied too.
        /// </summary>
        public SpawnBonusTask Copy()
        {
            // The message is only a scratch buffer, and offset starts at 0 because the task is its
            // only content.
            Message message = Message.Create("SpawnBonusTask");
            Serialize(message);
            SpawnBonusTask obj = new SpawnBonusTask();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
