/*
 * Holds fifteen numeric and flag values and converts them to and from a positional Message, a
 * keyed DatabaseObject and a flat string dictionary, with value equality and cloning on top.
 * Serialize and ParseFromMessage must walk the fields in the same order, because the message
 * stores values by position only and each read advances a shared offset by one. The
 * string-dictionary form writes a "!" marker key so DeserializeFromStrDictionary can tell a
 * present object from an absent one, while FromDatabaseObject falls back to zero or false for each
 * missing key. Copy reuses the message path to build an independent instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ServiceMessages;
using Persistence;

namespace Messages
{
    public class HitParams : IMessage
    {
        /// <summary>
        /// What matters is the order of the Add calls in Serialize and the reads in
        /// ParseFromMessage, not the order of these declarations; at present all three follow the
        /// same sequence.
        /// </summary>
        public float damage;
        public float magic_damage;
        /// <summary>
        /// fraction is the only int in this class; its message slot (index 2) is read with GetInt,
        /// so changing its type means changing Serialize and ParseFromMessage together.
        /// </summary>
        public int fraction;
        public float fractionCooldown;
        public float heal;
        public float shield;
        public float stun_time;
        /// <summary>
        /// shove_to_distance and shield_piercing are the two bool fields; in the string dictionary
        /// they are stored as "1" or "0" rather than as the text true or false.
        /// </summary>
        public bool shove_to_distance;
        public float shove_amount;
        public float shove_speed;
        public float health_leech;
        public float shield_leech;
        public float evade;
        public float unstoppable;
        public bool shield_piercing;
        /// <summary>
        /// Appends exactly fifteen values, one per field, in a fixed order, and writes no count or
        /// length, so a caller can keep appending other objects after it in the same message.
        /// </summary>
        public void Serialize( Message message )
        {
                message.Add( damage );
                message.Add( magic_damage );
                message.Add( fraction );
                message.Add( fractionCooldown );
                message.Add( heal );
                message.Add( shield );
                message.Add( stun_time );
                message.Add( shove_to_distance );
                message.Add( shove_amount );
                message.Add( shove_speed );
                message.Add( health_leech );
                message.Add( shield_leech );
                message.Add( evade );
                message.Add( unstoppable );
                message.Add( shield_piercing );
        }

        /// <summary>
        /// Convenience overload for a message that holds only this object, starting at entry 0.
        /// </summary>
        public void ParseFromMessage( Message message )
        {
            uint offset = 0;

            ParseFromMessage( message, ref offset);
        }

        /// <summary>
        /// Reads fifteen consecutive entries starting at offset and leaves offset just past them,
        /// e.g. starting at 0 it ends at 15, so a caller can parse a following object from the same
        /// message. Each getter must match the Add overload Serialize used at the same position.
        /// </summary>
        public void ParseFromMessage( Message message, ref uint offset )
        {
                    damage = message.GetFloat(offset++);
                    magic_damage = message.GetFloat(offset++);
                    fraction = message.GetInt(offset++);
                    fractionCooldown = message.GetFloat(offset++);
                    heal = message.GetFloat(offset++);
                    shield = message.GetFloat(offset++);
                    stun_time = message.GetFloat(offset++);
                    shove_to_distance = message.GetBoolean(offset++);
                    shove_amount = message.GetFloat(offset++);
                    shove_speed = message.GetFloat(offset++);
                    health_leech = message.GetFloat(offset++);
                    shield_leech = message.GetFloat(offset++);
                    evade = message.GetFloat(offset++);
                    unstoppable = message.GetFloat(offset++);
                    shield_piercing = message.GetBoolean(offset++);
        }

        /// <summary>
        /// Stores every field under a key equal to its name, so renaming a key here also requires
        /// the matching change in FromDatabaseObject.
        /// </summary>
        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();

                dbObject.Set("damage", damage);
                dbObject.Set("magic_damage", magic_damage);
                dbObject.Set("fraction", fraction);
                dbObject.Set("fractionCooldown", fractionCooldown);
                dbObject.Set("heal", heal);
                dbObject.Set("shield", shield);
                dbObject.Set("stun_time", stun_time);
                dbObject.Set("shove_to_distance", shove_to_distance);
                dbObject.Set("shove_amount", shove_amount);
                dbObject.Set("shove_speed", shove_speed);
                dbObject.Set("health_leech", health_leech);
                dbObject.Set("shield_leech", shield_leech);
                dbObject.Set("evade", evade);
                dbObject.Set("unstoppable", unstoppable);
                dbObject.Set("shield_piercing", shield_piercing);

            return dbObject;
        }

        /// <summary>
        /// Each lookup passes zero or false as the fallback, so a DatabaseObject lacking some keys
        /// still loads with those fields at their defaults; DeserializeFromStrDictionary by
        /// contrast throws on a missing key.
        /// </summary>
        public void FromDatabaseObject( DatabaseObject dbObject )
        {
                damage = dbObject.GetFloat( "damage", 0.0f );
                magic_damage = dbObject.GetFloat( "magic_damage", 0.0f );
                fraction = dbObject.GetInt( "fraction", 0 );
                fractionCooldown = dbObject.GetFloat( "fractionCooldown", 0.0f );
                heal = dbObject.GetFloat( "heal", 0.0f );
                shield = dbObject.GetFloat( "shield", 0.0f );
                stun_time = dbObject.GetFloat( "stun_time", 0.0f );
                shove_to_distance = dbObject.GetBool( "shove_to_distance", false );
                shove_amount = dbObject.GetFloat( "shove_amount", 0.0f );
                shove_speed = dbObject.GetFloat( "shove_speed", 0.0f );
                health_leech = dbObject.GetFloat( "health_leech", 0.0f );
                shield_leech = dbObject.GetFloat( "shield_leech", 0.0f );
                evade = dbObject.GetFloat( "evade", 0.0f );
                unstoppable = dbObject.GetFloat( "unstoppable", 0.0f );
                shield_piercing = dbObject.GetBool( "shield_piercing", false );
        }

        /// <summary>
        /// Writes sixteen keys, the "!" marker plus one per field, each prefixed with _prefix so
        /// several objects can share one dictionary, e.g. prefix "hit." gives "hit.damage".
        /// Dictionary.Add throws ArgumentException on a repeated key, so writing two objects under
        /// the same prefix into one dictionary fails.
        /// </summary>
        public void SerializeIntoStrDictionary( Dictionary< string, string > _dict, string _prefix = "" )
        {
            // The marker's value is null; only its presence is checked, by
            // DeserializeFromStrDictionary.
            _dict.Add( _prefix + "!", null );

                // "R" with the invariant culture gives text that parses back to the same float and
                // always uses '.' as the decimal separator, matching the invariant float.Parse on
                // the way back.
                _dict.Add(_prefix + "damage", damage.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "magic_damage", magic_damage.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "fraction", fraction.ToString());
                _dict.Add(_prefix + "fractionCooldown", fractionCooldown.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "heal", heal.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "shield", shield.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "stun_time", stun_time.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                // Bools become "1" or "0"; on the way back only exactly "1" is read as true.
                _dict.Add(_prefix + "shove_to_distance", shove_to_distance ? "1" : "0");
                _dict.Add(_prefix + "shove_amount", shove_amount.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "shove_speed", shove_speed.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "health_leech", health_leech.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "shield_leech", shield_leech.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "evade", evade.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "unstoppable", unstoppable.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "shield_piercing", shield_piercing ? "1" : "0");
        }

        /// <summary>
        /// Returns null when the "!" marker for _prefix is absent, which is how a null object
        /// written by a parent container comes back as null. Once the marker is present every field
        /// key must exist and hold parseable text, or the indexer throws KeyNotFoundException and
        /// float.Parse or int.Parse throws FormatException.
        /// </summary>
        public static HitParams DeserializeFromStrDictionary( Dictionary< string, string > _dict, string _prefix = "" )
        {
            if( !_dict.ContainsKey( _prefix + "!" ) )
            {
                return null;
            }

            HitParams msg = new HitParams();

                // The prefix must equal the one passed to SerializeIntoStrDictionary, since every
                // key is built as _prefix plus the field name.
                msg.damage = float.Parse(_dict[_prefix + "damage"], System.Globalization.CultureInfo.InvariantCulture);
                msg.magic_damage = float.Parse(_dict[_prefix + "magic_damage"], System.Globalization.CultureInfo.InvariantCulture);
                msg.fraction = int.Parse(_dict[_prefix + "fraction"]);
                msg.fractionCooldown = float.Parse(_dict[_prefix + "fractionCooldown"], System.Globalization.CultureInfo.InvariantCulture);
                msg.heal = float.Parse(_dict[_prefix + "heal"], System.Globalization.CultureInfo.InvariantCulture);
                msg.shield = float.Parse(_dict[_prefix + "shield"], System.Globalization.CultureInfo.InvariantCulture);
                msg.stun_time = float.Parse(_dict[_prefix + "stun_time"], System.Globalization.CultureInfo.InvariantCulture);
                // Any value other than "1", including "true", yields false.
                msg.shove_to_distance = _dict[_prefix + "shove_to_distance"] == "1";
                msg.shove_amount = float.Parse(_dict[_prefix + "shove_amount"], System.Globalization.CultureInfo.InvariantCulture);
                msg.shove_speed = float.Parse(_dict[_prefix + "shove_speed"], System.Globalization.CultureInfo.InvariantCulture);
                msg.health_leech = float.Parse(_dict[_prefix + "health_leech"], System.Globalization.CultureInfo.InvariantCulture);
                msg.shield_leech = float.Parse(_dict[_prefix + "shield_leech"], System.Globalization.CultureInfo.InvariantCulture);
                msg.evade = float.Parse(_dict[_prefix + "evade"], System.Globalization.CultureInfo.InvariantCulture);
                msg.unstoppable = float.Parse(_dict[_prefix + "unstoppable"], System.Globalization.CultureInfo.InvariantCulture);
                msg.shield_piercing = _dict[_prefix + "shield_piercing"] == "1";

            return msg;
        }

        /// <summary>
        /// Compares all fifteen fields by value. float.Equals, unlike ==, treats NaN as equal to
        /// NaN, so two instances both holding NaN in a field still compare equal.
        /// </summary>
        public override bool Equals(System.Object other)
        {
            HitParams p = other as HitParams;
            if (p == null)
            {
                return false;
            }
            return (damage.Equals(p.damage) && magic_damage.Equals(p.magic_damage) && fraction.Equals(p.fraction) && fractionCooldown.Equals(p.fractionCooldown) && heal.Equals(p.heal) && shield.Equals(p.shield) && stun_time.Equals(p.stun_time) && shove_to_distance.Equals(p.shove_to_distance) && shove_amount.Equals(p.shove_amount) && shove_speed.Equals(p.shove_speed) && health_leech.Equals(p.health_leech) && shield_leech.Equals(p.shield_leech) && evade.Equals(p.evade) && unstoppable.Equals(p.unstoppable) && shield_piercing.Equals(p.shield_piercing));
        }

        /// <summary>
        /// Starts from 13 and, for each field in declaration order, multiplies the running value by
        /// 7 and adds that field's hash; false contributes 0 and true 1. A field left out here
        /// still takes part in Equals, so edits to one method belong in the other too.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
                hash = (hash * 7) + damage.GetHashCode();
                hash = (hash * 7) + magic_damage.GetHashCode();
                hash = (hash * 7) + fraction.GetHashCode();
                hash = (hash * 7) + fractionCooldown.GetHashCode();
                hash = (hash * 7) + heal.GetHashCode();
                hash = (hash * 7) + shield.GetHashCode();
                hash = (hash * 7) + stun_time.GetHashCode();
                hash = (hash * 7) + shove_to_distance.GetHashCode();
                hash = (hash * 7) + shove_amount.GetHashCode();
                hash = (hash * 7) + shove_speed.GetHashCode();
                hash = (hash * 7) + health_leech.GetHashCode();
                hash = (hash * 7) + shield_leech.GetHashCode();
                hash = (hash * 7) + evade.GetHashCode();
                hash = (hash * 7) + unstoppable.GetHashCode();
                hash = (hash * 7) + shield_piercing.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Makes an independent instance by writing this object into a scratch Message and parsing
        /// it back from entry 0, so a field carried by Copy has to appear in both Serialize and
        /// ParseFromMessage.
        /// </summary>
        public HitParams Copy()
        {
            Message message = Message.Create("HitParams");
            Serialize(message);
            HitParams obj = new HitParams();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
