/*
 * Holds a shield's two float values and converts them to and from message slots, a DatabaseObject
 * and a string dictionary. Each form writes shield before cooldown and each reader expects that
 * order. The string form uses round-trip invariant formatting so the values come back exactly.
 * Equals and GetHashCode compare both floats exactly, and Copy rebuilds an instance through the
 * message form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ServiceMessages;
using Persistence;

namespace Messages
{
    /// <summary>
    /// A ShieldComponent's state: the shield points left and the regeneration cooldown.
    /// </summary>
    public class ShieldComponentState : IMessage
    {
        public float shield;
        public float cooldown;

        public ShieldComponentState()
        {
        }

        /// <summary>
        /// Two float slots, shield then cooldown; ParseFromMessage reads the same order.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(shield);
            message.Add(cooldown);
        }

        public void ParseFromMessage(Message message)
        {
            // Offset 0 suits a message holding only this state; the ref overload reads it from
            // inside a larger message.
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Consumes two slots and leaves offset past cooldown for whatever the caller reads next.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            shield = message.GetFloat(offset++);
            cooldown = message.GetFloat(offset++);
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("shield", shield);
            dbObject.Set("cooldown", cooldown);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            // Missing keys load as 0f.
            shield = dbObject.GetFloat("shield", 0f);
            cooldown = dbObject.GetFloat("cooldown", 0f);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);

            // A value such as 0.1f is written with enough digits that float.Parse with the
            // invariant culture returns the same float, and always with '.' as the separator.
            _dict.Add(_prefix + "shield", shield.ToString("R", CultureInfo.InvariantCulture));
            _dict.Add(_prefix + "cooldown", cooldown.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns null without the "!" marker; otherwise both keys must be present.
        /// </summary>
        public static ShieldComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }

            ShieldComponentState msg = new ShieldComponentState();
            msg.shield = float.Parse(_dict[_prefix + "shield"], CultureInfo.InvariantCulture);
            msg.cooldown = float.Parse(_dict[_prefix + "cooldown"], CultureInfo.InvariantCulture);
            return msg;
        }

        public override bool Equals(object other)
        {
            ShieldComponentState o = other as ShieldComponentState;
            if (o == null)
            {
                return false;
            }
            // The comparison is exact, and two NaN values compare equal under float.Equals.
            return shield.Equals(o.shield) && cooldown.Equals(o.cooldown);
        }

        public override int GetHashCode()
        {
            int hash = 13;
            // Starting from 13, the first step gives 91 plus the shield's hash code, which is then
            // multiplied by 7 before the cooldown's hash code is added.
            hash = (hash * 7) + shield.GetHashCode();
            hash = (hash * 7) + cooldown.GetHashCode();
            return hash;
        }

        public ShieldComponentState Copy()
        {
            Message message = Message.Create("ShieldComponentState");
            Serialize(message);
            ShieldComponentState obj = new ShieldComponentState();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
