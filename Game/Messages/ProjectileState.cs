/*
 * Holds two int identifiers and a float position and converts them to and from a three-entry
 * Message, a DatabaseObject and a prefixed string dictionary; ProjectileManagerState serializes
 * its list by calling these methods item by item, so the entry count and order here determine
 * where each following item starts.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ServiceMessages;
using Persistence;

namespace Messages
{
    public class ProjectileState : IMessage
    {
        public int deployerId;
        public int id;
        public float posx;
        /// <summary>
        /// Writes exactly three entries with no header; the parent's offset arithmetic relies on
        /// that count.
        /// </summary>
        public void Serialize( Message message )
        {
                message.Add( deployerId );
                message.Add( id );
                message.Add( posx );
        }

        public void ParseFromMessage( Message message )
        {
            uint offset = 0;

            ParseFromMessage( message, ref offset);
        }

        /// <summary>
        /// Reads deployerId, id, posx in the order Serialize wrote them, advancing offset by 3.
        /// </summary>
        public void ParseFromMessage( Message message, ref uint offset )
        {
                    deployerId = message.GetInt(offset++);
                    id = message.GetInt(offset++);
                    posx = message.GetFloat(offset++);
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();

                dbObject.Set("deployerId", deployerId);
                dbObject.Set("id", id);
                dbObject.Set("posx", posx);

            return dbObject;
        }

        public void FromDatabaseObject( DatabaseObject dbObject )
        {
                deployerId = dbObject.GetInt( "deployerId", 0 );
                id = dbObject.GetInt( "id", 0 );
                posx = dbObject.GetFloat( "posx", 0.0f );
        }

        /// <summary>
        /// posx uses the round-trip "R" format with the invariant culture; the ints use plain
        /// ToString.
        /// </summary>
        public void SerializeIntoStrDictionary( Dictionary< string, string > _dict, string _prefix = "" )
        {
            _dict.Add( _prefix + "!", null );

                _dict.Add(_prefix + "deployerId", deployerId.ToString());
                _dict.Add(_prefix + "id", id.ToString());
                _dict.Add(_prefix + "posx", posx.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns null without the "!" marker, which is how ProjectileManagerState restores null
        /// list entries.
        /// </summary>
        public static ProjectileState DeserializeFromStrDictionary( Dictionary< string, string > _dict, string _prefix = "" )
        {
            if( !_dict.ContainsKey( _prefix + "!" ) )
            {
                return null;
            }

            ProjectileState msg = new ProjectileState();

                msg.deployerId = int.Parse(_dict[_prefix + "deployerId"]);
                msg.id = int.Parse(_dict[_prefix + "id"]);
                msg.posx = float.Parse(_dict[_prefix + "posx"], System.Globalization.CultureInfo.InvariantCulture);

            return msg;
        }

        public override bool Equals(System.Object other)
        {
            ProjectileState p = other as ProjectileState;
            if (p == null)
            {
                return false;
            }
            return (deployerId.Equals(p.deployerId) && id.Equals(p.id) && posx.Equals(p.posx));
        }

        /// <summary>
        /// Example: deployerId 2, id 3, posx 0 gives 13*7+2 = 93, 93*7+3 = 654, 654*7+0 = 4578.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
                hash = (hash * 7) + deployerId.GetHashCode();
                hash = (hash * 7) + id.GetHashCode();
                hash = (hash * 7) + posx.GetHashCode();

            return hash;
        }

        public ProjectileState Copy()
        {
            Message message = Message.Create("ProjectileState");
            Serialize(message);
            ProjectileState obj = new ProjectileState();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
