using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Persistence;

namespace Messages
{
    /// <summary>
    /// A StatsComponent's state: the stat modifiers in force. The stats themselves are rebuilt
    /// from the unit's original stats and these modifiers.
    /// </summary>
    public class StatsComponentState : IMessage
    {
        public List<StatModifier> modifiers = new List<StatModifier>();

        public StatsComponentState()
        {
        }

        /// <summary>
        /// A count, then each modifier's own slots. A null list is written as count 0 and so reads
        /// back as an empty list.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(modifiers == null ? 0 : modifiers.Count());
            if (modifiers != null)
            {
                foreach (StatModifier o in modifiers)
                {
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
        /// Reads the count, then that many modifiers, leaving offset after the last one.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            int count = message.GetInt(offset++);
            if (modifiers == null)
            {
                modifiers = new List<StatModifier>();
            }
            else
            {
                modifiers.Clear();
            }
            for (uint i = 0; i < count; i++)
            {
                StatModifier item = new StatModifier();
                item.ParseFromMessage(message, ref offset);
                modifiers.Add(item);
            }
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();
            DatabaseArray modifiers = new DatabaseArray();
            this.modifiers.ForEach(o => modifiers.Add(o.ToDatabaseObject()));
            dbObject.Set("modifiers", modifiers);
            return dbObject;
        }

        /// <summary>
        /// Entries are appended to the current list; a missing "modifiers" array leaves it as is.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            DatabaseArray modifiers = dbObject.GetArray("modifiers");
            if (modifiers != null)
            {
                for (int i = 0; i < modifiers.Count(); i++)
                {
                    StatModifier item = new StatModifier();
                    item.FromDatabaseObject(modifiers.GetObject(i));
                    this.modifiers.Add(item);
                }
            }
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);

            _dict.Add(_prefix + "modifiers@n", modifiers.Count.ToString());
            for (int i = 0; i < modifiers.Count; i++)
            {
                StatModifier o = modifiers[i];
                if (o != null)
                {
                    o.SerializeIntoStrDictionary(_dict, _prefix + "modifiers@" + i.ToString() + ".");
                }
            }
        }

        /// <summary>
        /// Returns null without the "!" marker; otherwise the count key must be present.
        /// </summary>
        public static StatsComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }

            StatsComponentState msg = new StatsComponentState();
            int count = int.Parse(_dict[_prefix + "modifiers@n"]);
            msg.modifiers = new List<StatModifier>();
            for (int i = 0; i < count; i++)
            {
                msg.modifiers.Add(StatModifier.DeserializeFromStrDictionary(_dict, _prefix + "modifiers@" + i.ToString() + "."));
            }
            return msg;
        }

        public override bool Equals(object other)
        {
            StatsComponentState o = other as StatsComponentState;
            if (o == null)
            {
                return false;
            }
            // Element by element and in order, with StatModifier.Equals.
            return modifiers.SequenceEqual(o.modifiers);
        }

        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + modifiers.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Copies through a message round trip, so the copy has its own modifiers.
        /// </summary>
        public StatsComponentState Copy()
        {
            Message message = Message.Create("StatsComponentState");
            Serialize(message);
            StatsComponentState obj = new StatsComponentState();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
