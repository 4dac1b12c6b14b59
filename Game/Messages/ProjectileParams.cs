/*
 * Carries nine values, five flags and four floats, and converts them to and from a positional
 * Message, a DatabaseObject keyed by field name, and a prefixed string dictionary whose "!" key
 * marks the object as present. The message form has no count or header, so Serialize and
 * ParseFromMessage agree only by writing and reading the fields in one shared order. Equality
 * compares every field by value, and Copy clones through a scratch Message.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ServiceMessages;
using Persistence;

namespace Messages
{
    public class ProjectileParams : IMessage
    {
        public float speed;
        public float miss;
        public bool follow;
        public bool chain;
        public bool ride;
        public bool shootGround;
        public bool targetGround;
        public float groundTarget;
        public float stunTime;
        /// <summary>
        /// Entries go out as speed, miss, then the five bools, then groundTarget and stunTime;
        /// inserting a field anywhere shifts every later position and must be mirrored in
        /// ParseFromMessage.
        /// </summary>
        public void Serialize( Message message )
        {
                message.Add( speed );
                message.Add( miss );
                message.Add( follow );
                message.Add( chain );
                message.Add( ride );
                message.Add( shootGround );
                message.Add( targetGround );
                message.Add( groundTarget );
                message.Add( stunTime );
        }

        /// <summary>
        /// Convenience overload that starts at entry 0, for a message holding only this object.
        /// </summary>
        public void ParseFromMessage( Message message )
        {
            uint offset = 0;

            ParseFromMessage( message, ref offset);
        }

        /// <summary>
        /// Consumes nine entries, so starting at offset 0 leaves offset at 9 for whatever the
        /// caller parses next.
        /// </summary>
        public void ParseFromMessage( Message message, ref uint offset )
        {
                    speed = message.GetFloat(offset++);
                    miss = message.GetFloat(offset++);
                    follow = message.GetBoolean(offset++);
                    chain = message.GetBoolean(offset++);
                    ride = message.GetBoolean(offset++);
                    shootGround = message.GetBoolean(offset++);
                    targetGround = message.GetBoolean(offset++);
                    groundTarget = message.GetFloat(offset++);
                    stunTime = message.GetFloat(offset++);
        }

        /// <summary>
        /// Each value is stored under its field name; FromDatabaseObject must use the same keys.
        /// </summary>
        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();

                dbObject.Set("speed", speed);
                dbObject.Set("miss", miss);
                dbObject.Set("follow", follow);
                dbObject.Set("chain", chain);
                dbObject.Set("ride", ride);
                dbObject.Set("shootGround", shootGround);
                dbObject.Set("targetGround", targetGround);
                dbObject.Set("groundTarget", groundTarget);
                dbObject.Set("stunTime", stunTime);

            return dbObject;
        }

        /// <summary>
        /// Absent keys yield 0 or false instead of an error.
        /// </summary>
        public void FromDatabaseObject( DatabaseObject dbObject )
        {
                speed = dbObject.GetFloat( "speed", 0.0f );
                miss = dbObject.GetFloat( "miss", 0.0f );
                follow = dbObject.GetBool( "follow", false );
                chain = dbObject.GetBool( "chain", false );
                ride = dbObject.GetBool( "ride", false );
                shootGround = dbObject.GetBool( "shootGround", false );
                targetGround = dbObject.GetBool( "targetGround", false );
                groundTarget = dbObject.GetFloat( "groundTarget", 0.0f );
                stunTime = dbObject.GetFloat( "stunTime", 0.0f );
        }

        /// <summary>
        /// Writes ten keys, the "!" marker and one per field, each under _prefix; a second call
        /// with the same prefix into the same dictionary throws because Dictionary.Add rejects
        /// duplicate keys.
        /// </summary>
        public void SerializeIntoStrDictionary( Dictionary< string, string > _dict, string _prefix = "" )
        {
            _dict.Add( _prefix + "!", null );

                // Floats use the round-trip "R" format with the invariant culture so the text
                // reads back to the same value regardless of the machine's locale.
                _dict.Add(_prefix + "speed", speed.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "miss", miss.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                // Flags are stored as "1" or "0"; reading treats only "1" as true.
                _dict.Add(_prefix + "follow", follow ? "1" : "0");
                _dict.Add(_prefix + "chain", chain ? "1" : "0");
                _dict.Add(_prefix + "ride", ride ? "1" : "0");
                _dict.Add(_prefix + "shootGround", shootGround ? "1" : "0");
                _dict.Add(_prefix + "targetGround", targetGround ? "1" : "0");
                _dict.Add(_prefix + "groundTarget", groundTarget.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                _dict.Add(_prefix + "stunTime", stunTime.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns null if the marker is missing; if it is present, any missing field key throws
        /// KeyNotFoundException and unparseable float text throws FormatException.
        /// </summary>
        public static ProjectileParams DeserializeFromStrDictionary( Dictionary< string, string > _dict, string _prefix = "" )
        {
            if( !_dict.ContainsKey( _prefix + "!" ) )
            {
                return null;
            }

            ProjectileParams msg = new ProjectileParams();

                msg.speed = float.Parse(_dict[_prefix + "speed"], System.Globalization.CultureInfo.InvariantCulture);
                msg.miss = float.Parse(_dict[_prefix + "miss"], System.Globalization.CultureInfo.InvariantCulture);
                msg.follow = _dict[_prefix + "follow"] == "1";
                msg.chain = _dict[_prefix + "chain"] == "1";
                msg.ride = _dict[_prefix + "ride"] == "1";
                msg.shootGround = _dict[_prefix + "shootGround"] == "1";
                msg.targetGround = _dict[_prefix + "targetGround"] == "1";
                msg.groundTarget = float.Parse(_dict[_prefix + "groundTarget"], System.Globalization.CultureInfo.InvariantCulture);
                msg.stunTime = float.Parse(_dict[_prefix + "stunTime"], System.Globalization.CultureInfo.InvariantCulture);

            return msg;
        }

        public override bool Equals(System.Object other)
        {
            ProjectileParams p = other as ProjectileParams;
            if (p == null)
            {
                return false;
            }
            // float.Equals treats NaN as equal to NaN, which == would not.
            return (speed.Equals(p.speed) && miss.Equals(p.miss) && follow.Equals(p.follow) && chain.Equals(p.chain) && ride.Equals(p.ride) && shootGround.Equals(p.shootGround) && targetGround.Equals(p.targetGround) && groundTarget.Equals(p.groundTarget) && stunTime.Equals(p.stunTime));
        }

        /// <summary>
        /// Same scheme as the other message classes: start at 13 and for each field, in declaration
        /// order, multiply by 7 and add the field's hash, where true contributes 1 and false 0.
        /// Example: with every field 0 or false except follow true, the first three steps give 91,
        /// 637, then 637*7+1 = 4460.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
                hash = (hash * 7) + speed.GetHashCode();
                hash = (hash * 7) + miss.GetHashCode();
                hash = (hash * 7) + follow.GetHashCode();
                hash = (hash * 7) + chain.GetHashCode();
                hash = (hash * 7) + ride.GetHashCode();
                hash = (hash * 7) + shootGround.GetHashCode();
                hash = (hash * 7) + targetGround.GetHashCode();
                hash = (hash * 7) + groundTarget.GetHashCode();
                hash = (hash * 7) + stunTime.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Clones by serializing into a temporary Message and parsing back from offset 0.
        /// </summary>
        public ProjectileParams Copy()
        {
            Message message = Message.Create("ProjectileParams");
            Serialize(message);
            ProjectileParams obj = new ProjectileParams();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
