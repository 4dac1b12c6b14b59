/*
 * Holds an optional attack context and a cooldown value and converts them to and from three
 * formats: a positional Message, a DatabaseObject with named keys, and a flat string dictionary
 * with prefixed keys. In each format the optional context has a presence marker, so readers can
 * tell absence from presence: a leading boolean, an "_is_null" key, or a "!" key under its prefix.
 * Copy builds a new instance by writing this one into a temporary Message and parsing it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;
using ServiceMessages;

namespace Messages
{
    public class FractionedAttackState : IMessage
    {
        public AttackContextState attackContext;
        public float cooldown;

        /// <summary>
        /// Writes a presence flag, then the context's own fields only when it exists, then the
        /// cooldown. ParseFromMessage must read in this same order.
        /// </summary>
        public void Serialize(Message message)
        {
            if (attackContext != null)
            {
                message.Add(true);
                attackContext.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            message.Add(cooldown);
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads fields at consecutive positions starting at offset and leaves offset just past the
        /// last one read, so a caller such as a list parser can continue with the next value. An
        /// existing context instance is filled in place rather than replaced.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            if (message.GetBoolean(offset++))
            {
                if (attackContext == null)
                {
                    attackContext = new AttackContextState();
                }
                attackContext.ParseFromMessage(message, ref offset);
            }
            cooldown = message.GetFloat(offset++);
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject databaseObj = new DatabaseObject();
            
            // The explicit flag lets FromDatabaseObject tell a stored null apart from a record
            // that simply lacks the key.
            databaseObj.Set("attackContext_is_null", attackContext == null);
            if (attackContext != null)
            {
                databaseObj.Set("attackContext", attackContext.ToDatabaseObject());
            }
            databaseObj.Set("cooldown", cooldown);
            return databaseObj;
        }

        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            const bool isFromDatabase = true;
            bool? attackContext_is_null = dbObject.GetBool("attackContext_is_null");
            // Only a stored true clears the context. A missing flag falls through to the key
            // check, and if neither applies the current context is kept.
            if (attackContext_is_null.GetValueOrDefault() == isFromDatabase && attackContext_is_null.HasValue)
            {
                if (attackContext != null)
                {
                    attackContext = null;
                }
            }
            else if (dbObject.Contains("attackContext"))
            {
                if (attackContext == null)
                {
                    attackContext = new AttackContextState();
                }
                attackContext.FromDatabaseObject(dbObject.GetObject("attackContext"));
            }
            // A missing cooldown key yields 0.
            cooldown = dbObject.GetFloat("cooldown", 0f);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") 
        {
            // The "!" key with a null value marks that an object exists at this prefix, and
            // DeserializeFromStrDictionary returns null when it is absent. Dictionary.Add throws
            // if a key is already present, so each prefix can be written only once per dictionary.
            _dict.Add(_prefix + "!", null);
            if(this.attackContext != null)
            {
                this.attackContext.SerializeIntoStrDictionary(_dict, _prefix + "attackContext.");
            }
            // The "R" format with invariant culture gives a string that float.Parse below reads
            // back as the same value.
            _dict.Add(_prefix + "cooldown", this.cooldown.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        public static FractionedAttackState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            FractionedAttackState val = new FractionedAttackState();
            val.attackContext = AttackContextState.DeserializeFromStrDictionary(_dict, _prefix + "attackContext.");
            // Throws if the cooldown key is missing or is not a number.
            val.cooldown = float.Parse(_dict[_prefix + "cooldown"], System.Globalization.CultureInfo.InvariantCulture);
            return val;
        }

        public override bool Equals(object other)
        {
            // Any argument that is not a FractionedAttackState, including null, returns false.
            FractionedAttackState otherObj = other as FractionedAttackState;
            if(otherObj == null)
            {
                return false;
            }
            // A null attackContext matches only a null attackContext on the other side.
            if ((object.Equals(attackContext, otherObj.attackContext) && cooldown.Equals(otherObj.cooldown)))
            {
                return true;
            }
            return false;
        }
        
        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing under
            // checked arithmetic. Starting at 13, a null context gives 91, and the cooldown hash
            // is then added to 91 * 7.
            unchecked
            {
                int hash = 13;
                hash = (hash * 7) + (attackContext == null ? 0 : attackContext.GetHashCode());
                hash = (hash * 7) + cooldown.GetHashCode();
                return hash;
            }
        }

        public FractionedAttackState Copy()
        {
            // Parsing into a fresh instance makes it create its own context object during
            // ParseFromMessage instead of sharing this one's.
            Message tmpMessage = Message.Create("FractionedAttackState");
            Serialize(tmpMessage);
            FractionedAttackState tmp = new FractionedAttackState();
            uint tmpOffset = 0;
            tmp.ParseFromMessage(tmpMessage, ref tmpOffset);
            return tmp;
        }
    }
}
