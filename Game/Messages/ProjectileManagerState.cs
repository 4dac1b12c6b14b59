/*
 * Holds a list of ProjectileState items and converts it to and from a Message, a DatabaseObject
 * and a string dictionary by delegating each item to ProjectileState's own methods. In the message
 * form a count entry precedes the items, and each item then reads from the same advancing offset,
 * so items occupy consecutive entries with no separators. In the string form the count sits under
 * "projectiles@n" and item i under the prefix "projectiles@i.". Equality compares the items in
 * order through ProjectileState.Equals.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Persistence;

namespace Messages
{
    public class ProjectileManagerState : IMessage
    {
        /// <summary>
        /// Starts as an empty list; ToDatabaseObject and SerializeIntoStrDictionary read it without
        /// a null check, so it must not be null when they run.
        /// </summary>
        public List< ProjectileState > projectiles = new List< ProjectileState >();
        public void Serialize( Message message )
        {
            // A null list is written as count 0, so it parses back as an empty list.
            message.Add( projectiles == null ? 0 : projectiles.Count() );
            if( projectiles != null )
                foreach( var value in projectiles )
                    value.Serialize( message );
        }

        public void ParseFromMessage( Message message )
        {
            uint offset = 0;

            ParseFromMessage( message, ref offset);
        }

        /// <summary>
        /// Example: with two projectiles, entry 0 holds 2, the first item reads entries 1 to 3
        /// (deployerId, id, posx), the second 4 to 6, and offset ends at 7. The loop compares a
        /// uint index with the int count, which C# does as long, so a negative count yields no
        /// items.
        /// </summary>
        public void ParseFromMessage( Message message, ref uint offset )
        {
            {
                int count = message.GetInt( offset++ );
                // The list is created or emptied first, so parsing replaces rather than appends to
                // any existing contents.
                if( projectiles == null )
                {
                    projectiles = new List< ProjectileState >();
                }
                else
                {                    projectiles.Clear();
                }
                for( uint i = 0; i < count; ++i )
                {
                    ProjectileState item = null;
                    if( projectiles.Count > i )
                    {
                        item = projectiles[(int)i];
                    }
                    else
                    {
                        item = new ProjectileState();
                        projectiles.Add( item );
                    }
                    // Passing offset by ref lets each item start where the previous one stopped.
                    item.ParseFromMessage( message, ref offset );
                }
            }
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();

            // This local shadows the field; the field is reached through this.projectiles.
            DatabaseArray projectiles = new DatabaseArray();
            this.projectiles.ForEach((ProjectileState o) =>
            {
                    projectiles.Add(o.ToDatabaseObject());
            });
                dbObject.Set("projectiles", projectiles);

            return dbObject;
        }

        /// <summary>
        /// Items are appended to the current list without clearing it first, and a missing
        /// "projectiles" array leaves the list unchanged.
        /// </summary>
        public void FromDatabaseObject( DatabaseObject dbObject )
        {
            DatabaseArray projectiles = dbObject.GetArray("projectiles");
            if (projectiles != null)
            {
                for (int i = 0; i < projectiles.Count(); ++i)
                {
                    ProjectileState data = new ProjectileState();
                    data.FromDatabaseObject(projectiles.GetObject(i));
                    this.projectiles.Add(data);
                }
            }
        }

        public void SerializeIntoStrDictionary( Dictionary< string, string > _dict, string _prefix = "" )
        {
            _dict.Add( _prefix + "!", null );

            // The count includes null entries even though they write no keys; on reading, such an
            // index has no "!" marker and comes back as null, so list length and positions survive
            // the round trip.
            _dict.Add( _prefix + "projectiles@n", projectiles.Count.ToString() );
            for( int i = 0; i < projectiles.Count; ++i )
            {
                var obj = projectiles[ i ];
                if (obj != null) obj.SerializeIntoStrDictionary( _dict, _prefix + "projectiles@" + i.ToString() + "." );
            }
        }

        public static ProjectileManagerState DeserializeFromStrDictionary( Dictionary< string, string > _dict, string _prefix = "" )
        {
            if( !_dict.ContainsKey( _prefix + "!" ) )
            {
                return null;
            }

            ProjectileManagerState msg = new ProjectileManagerState();

            {
                // Throws KeyNotFoundException if the count key is missing, even though the marker
                // was found.
                int count = int.Parse( _dict[ _prefix + "projectiles@n" ] );
                msg.projectiles = new List< ProjectileState >();
                for( int i = 0; i < count; ++i )
                {
                    msg.projectiles.Add( ProjectileState.DeserializeFromStrDictionary( _dict, _prefix + "projectiles@" + i.ToString() + "." ) );
                }
            }

            return msg;
        }

        public override bool Equals(System.Object other)
        {
            ProjectileManagerState p = other as ProjectileManagerState;
            if (p == null)
            {
                return false;
            }
            // SequenceEqual requires the same length and pairwise-equal items in the same order,
            // using ProjectileState.Equals.
            return (projectiles.SequenceEqual(p.projectiles));
        }

        public override int GetHashCode()
        {
            int hash = 13;
                hash = (hash * 7) + projectiles.GetHashCode();

            return hash;
        }

        /// <summary>
        /// The parse builds new ProjectileState objects, so the copy shares no item instances with
        /// this one.
        /// </summary>
        public ProjectileManagerState Copy()
        {
            Message message = Message.Create("ProjectileManagerState");
            Serialize(message);
            ProjectileManagerState obj = new ProjectileManagerState();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
