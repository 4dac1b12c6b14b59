/*
 * Holds one state of an automatic power and carries it in four forms: a positional Message, a
 * keyed DatabaseObject, a flat string dictionary under a key prefix, and a deep copy. The Message
 * form has no names, so Serialize and the ref-offset ParseFromMessage must list the seven fields
 * in the same order. Copy builds on that pair. Equals and GetHashCode compare all seven fields, so
 * a state that has been through any of these forms can be compared with the one it came from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ServiceMessages;
using Persistence;

namespace Messages
{
    /// <summary>
    /// An AutomaticComponent's state: the automatic power's cooldown and the flags its trigger
    /// formula reads (attacked, attack, died, fired once).
    /// </summary>
    public class AutomaticComponentState : IMessage
    {
        public float cooldown;
        public float timeSinceLastAttack;
        public bool attacked;
        public bool attack;
        public bool cooldownActive;
        public bool once;
        public bool triggeredOnDeath;

        public AutomaticComponentState()
        {
        }

        /// <summary>
        /// Two floats then five bools, in this order; ParseFromMessage reads the same order.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(cooldown);
            message.Add(timeSinceLastAttack);
            message.Add(attacked);
            message.Add(attack);
            message.Add(cooldownActive);
            message.Add(once);
            message.Add(triggeredOnDeath);
        }

        public void ParseFromMessage(Message message)
        {
            // Starting at 0 reads the state as the first seven entries of the message, so this
            // overload suits a message that holds this state alone or at its front.
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads seven entries and advances offset by seven.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            cooldown = message.GetFloat(offset++);
            timeSinceLastAttack = message.GetFloat(offset++);
            attacked = message.GetBoolean(offset++);
            attack = message.GetBoolean(offset++);
            cooldownActive = message.GetBoolean(offset++);
            once = message.GetBoolean(offset++);
            triggeredOnDeath = message.GetBoolean(offset++);
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("cooldown", cooldown);
            dbObject.Set("timeSinceLastAttack", timeSinceLastAttack);
            dbObject.Set("attacked", attacked);
            dbObject.Set("attack", attack);
            dbObject.Set("cooldownActive", cooldownActive);
            dbObject.Set("once", once);
            dbObject.Set("triggeredOnDeath", triggeredOnDeath);
            return dbObject;
        }

        /// <summary>
        /// Missing keys load as 0 and false.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            cooldown = dbObject.GetFloat("cooldown", 0f);
            timeSinceLastAttack = dbObject.GetFloat("timeSinceLastAttack", 0f);
            attacked = dbObject.GetBool("attacked", false);
            attack = dbObject.GetBool("attack", false);
            cooldownActive = dbObject.GetBool("cooldownActive", false);
            once = dbObject.GetBool("once", false);
            triggeredOnDeath = dbObject.GetBool("triggeredOnDeath", false);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // The "!" key, whose value is null, marks that a state was written under this prefix,
            // even though every field could equal its default. Dictionary.Add throws on a key that
            // is already there, so each prefix can be written only once into a dictionary.
            _dict.Add(_prefix + "!", null);

            // The "R" format with the invariant culture gives text that float.Parse turns back
            // into the same value on any locale, for example 0.1f stays 0.1f and never turns into
            // "0,1".
            _dict.Add(_prefix + "cooldown", cooldown.ToString("R", CultureInfo.InvariantCulture));
            _dict.Add(_prefix + "timeSinceLastAttack", timeSinceLastAttack.ToString("R", CultureInfo.InvariantCulture));
            // Written as "1" or "0"; on reading, any text but "1" gives false.
            _dict.Add(_prefix + "attacked", attacked ? "1" : "0");
            _dict.Add(_prefix + "attack", attack ? "1" : "0");
            _dict.Add(_prefix + "cooldownActive", cooldownActive ? "1" : "0");
            _dict.Add(_prefix + "once", once ? "1" : "0");
            _dict.Add(_prefix + "triggeredOnDeath", triggeredOnDeath ? "1" : "0");
        }

        /// <summary>
        /// Returns null without the "!" marker; otherwise every key must be present.
        /// </summary>
        public static AutomaticComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }

            AutomaticComponentState msg = new AutomaticComponentState();
            // Reading a missing key throws KeyNotFoundException, and text that is not a number
            // makes float.Parse throw, so a partly written prefix fails here and does not load
            // defaults.
            msg.cooldown = float.Parse(_dict[_prefix + "cooldown"], CultureInfo.InvariantCulture);
            msg.timeSinceLastAttack = float.Parse(_dict[_prefix + "timeSinceLastAttack"], CultureInfo.InvariantCulture);
            msg.attacked = _dict[_prefix + "attacked"] == "1";
            msg.attack = _dict[_prefix + "attack"] == "1";
            msg.cooldownActive = _dict[_prefix + "cooldownActive"] == "1";
            msg.once = _dict[_prefix + "once"] == "1";
            msg.triggeredOnDeath = _dict[_prefix + "triggeredOnDeath"] == "1";
            return msg;
        }

        public override bool Equals(object other)
        {
            AutomaticComponentState o = other as AutomaticComponentState;
            if (o == null)
            {
                return false;
            }
            // float.Equals treats NaN as equal to NaN, unlike ==, so a state with a NaN cooldown
            // still equals its copy and keeps the same hash.
            return cooldown.Equals(o.cooldown)
                && timeSinceLastAttack.Equals(o.timeSinceLastAttack)
                && attacked.Equals(o.attacked)
                && attack.Equals(o.attack)
                && cooldownActive.Equals(o.cooldownActive)
                && once.Equals(o.once)
                && triggeredOnDeath.Equals(o.triggeredOnDeath);
        }

        public override int GetHashCode()
        {
            // Folds each field into a running value: start at 13, then hash = hash * 7 + the
            // field's hash. Overflow wraps, since the default context is unchecked. States that
            // are equal under Equals give the same result.
            int hash = 13;
            hash = (hash * 7) + cooldown.GetHashCode();
            hash = (hash * 7) + timeSinceLastAttack.GetHashCode();
            hash = (hash * 7) + attacked.GetHashCode();
            hash = (hash * 7) + attack.GetHashCode();
            hash = (hash * 7) + cooldownActive.GetHashCode();
            hash = (hash * 7) + once.GetHashCode();
            hash = (hash * 7) + triggeredOnDeath.GetHashCode();
            return hash;
        }

        public AutomaticComponentState Copy()
        {
            // The copy is a round trip through a Message, so it holds only what Serialize writes
            // and ParseFromMessage reads. A field left out of that pair is not carried into the
            // copy.
            Message message = Message.Create("AutomaticComponentState");
            Serialize(message);
            AutomaticComponentState obj = new AutomaticComponentState();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
