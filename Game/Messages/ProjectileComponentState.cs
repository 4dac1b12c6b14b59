/*
 * Carries a flag and an int id and converts them to and from a two-entry Message (the bool, then
 * the int), a DatabaseObject and a prefixed string dictionary guarded by a "!" marker key, with
 * value equality and a message-based Copy.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ServiceMessages;
using Persistence;

namespace Messages
{
    public class ProjectileComponentState : IMessage
    {
        public bool hasRidingProjectile;
        public int ridingProjectileId;
        /// <summary>
        /// Writes two entries; ParseFromMessage reads them back in the same order and leaves the
        /// offset advanced by 2.
        /// </summary>
        public void Serialize( Message message )
        {
                message.Add( hasRidingProjectile );
                message.Add( ridingProjectileId );
        }

        public void ParseFromMessage( Message message )
        {
            uint offset = 0;

            ParseFromMessage( message, ref offset);
        }

        public void ParseFromMessage( Message message, ref uint offset )
        {
                    hasRidingProjectile = message.GetBoolean(offset++);
                    ridingProjectileId = message.GetInt(offset++);
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();

                dbObject.Set("hasRidingProjectile", hasRidingProjectile);
                dbObject.Set("ridingProjectileId", ridingProjectileId);

            return dbObject;
        }

        public void FromDatabaseObject( DatabaseObject dbObject )
        {
                // Missing keys fall back to false and 0.
                hasRidingProjectile = dbObject.GetBool( "hasRidingProjectile", false );
                ridingProjectileId = dbObject.GetInt( "ridingProjectileId", 0 );
        }

        public void SerializeIntoStrDictionary( Dictionary< string, string > _dict, string _prefix = "" )
        {
            _dict.Add( _prefix + "!", null );

                _dict.Add(_prefix + "hasRidingProjectile", hasRidingProjectile ? "1" : "0");
                _dict.Add(_prefix + "ridingProjectileId", ridingProjectileId.ToString());
        }

        /// <summary>
        /// Returns null when the marker is absent; otherwise both keys must be present, and
        /// ridingProjectileId must parse as an int or int.Parse throws.
        /// </summary>
        public static ProjectileComponentState DeserializeFromStrDictionary( Dictionary< string, string > _dict, string _prefix = "" )
        {
            if( !_dict.ContainsKey( _prefix + "!" ) )
            {
                return null;
            }

            ProjectileComponentState msg = new ProjectileComponentState();

                // Only the exact text "1" gives true.
                msg.hasRidingProjectile = _dict[_prefix + "hasRidingProjectile"] == "1";
                msg.ridingProjectileId = int.Parse(_dict[_prefix + "ridingProjectileId"]);

            return msg;
        }

        public override bool Equals(System.Object other)
        {
            ProjectileComponentState p = other as ProjectileComponentState;
            if (p == null)
            {
                return false;
            }
            return (hasRidingProjectile.Equals(p.hasRidingProjectile) && ridingProjectileId.Equals(p.ridingProjectileId));
        }

        /// <summary>
        /// Example: hasRidingProjectile true (hash 1) and ridingProjectileId 5 (an int hashes to
        /// itself) give 13*7+1 = 92, then 92*7+5 = 649.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
                hash = (hash * 7) + hasRidingProjectile.GetHashCode();
                hash = (hash * 7) + ridingProjectileId.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Round-trips through a scratch Message to produce a separate instance with the same two
        /// values.
        /// </summary>
        public ProjectileComponentState Copy()
        {
            Message message = Message.Create("ProjectileComponentState");
            Serialize(message);
            ProjectileComponentState obj = new ProjectileComponentState();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
