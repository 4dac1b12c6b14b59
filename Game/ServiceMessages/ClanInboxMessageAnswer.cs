/*
 * Carries an optional clan inbox message with an accept flag, and converts them to and from a
 * positional Message, a Persistence.DatabaseObject and a flat string dictionary. Each form records
 * whether the nested message is present before writing its fields. Equals compares that nested
 * message by value.
 */
namespace ServiceMessages {
    public class ClanInboxMessageAnswer : IMessage {
        public ClanInboxMessage msg;
        public bool accept;
    
        public ClanInboxMessageAnswer() {}

        /// <summary>
        /// Writes a presence flag ahead of the nested fields so the reader knows whether to parse
        /// them; with msg null the message gets just two slots, false then accept.
        /// </summary>
        public void Serialize(Message message) {
            if( this.msg != null )
            {
                message.Add( true );
                this.msg.Serialize(message);
            }
            else
            {
                message.Add( false );
            }
            message.Add(this.accept);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Advances offset past every slot consumed, including the nested message's, so a caller
        /// embedding this type carries on at the correct slot.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            {
                uint index = offset++;
                if( message.GetBoolean( index ) )
                {
                    // An existing nested object is reused and overwritten; when the flag is false,
                    // msg keeps whatever value it already had.
                    if( this.msg == null )
                    {
                        this.msg = new ClanInboxMessage();
                    }
                    this.msg.ParseFromMessage(message, ref offset);
                }
            }
            this.accept = message.GetBoolean( offset++ );
        }

        public Persistence.DatabaseObject ToDatabaseObject() {
            var dbObject = new Persistence.DatabaseObject();
            // The explicit flag lets FromDatabaseObject clear msg, which a missing "msg" key alone
            // would leave unchanged.
            dbObject.Set("msg_is_null", this.msg == null);
            if( this.msg != null )
            {
                dbObject.Set( "msg", this.msg.ToDatabaseObject() );
            }
            dbObject.Set("accept", this.accept);
            return dbObject;
        }

        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            // Three outcomes: a true flag clears msg, a stored "msg" object loads into the
            // existing or a new instance, and otherwise msg stays as it was.
            if( true == dbObject.GetBool( "msg_is_null") )
            {
                if( this.msg != null )
                {
                    this.msg = null;
                }
            }
            else if( dbObject.Contains( "msg" ) )
            {
                if( this.msg == null )
                {
                    this.msg = new ClanInboxMessage();
                }
                this.msg.FromDatabaseObject( dbObject.GetObject( "msg" ) );
            }
            this.accept = dbObject.GetBool( "accept", false );
        }

        public void SerializeIntoStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            // The "!" key with a null value marks that an object exists under this prefix;
            // Dictionary.Add throws if the same prefix is written twice into one dictionary.
            _dict.Add(_prefix+"!", null);
            if( this.msg != null )
            {
                this.msg.SerializeIntoStrDictionary(_dict, _prefix + "msg.");
            }
            _dict.Add(_prefix+"accept", this.accept ? "1" : "0");
        }
    
        public static ClanInboxMessageAnswer DeserializeFromStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            if (_dict.ContainsKey (_prefix + "!") == false) {
                return null;
            }
            var instance = new ClanInboxMessageAnswer();
                // A null msg wrote no "msg.!" key, so the nested call returns null and the null
                // survives the round trip.
                instance.msg = ClanInboxMessage.DeserializeFromStrDictionary(_dict, _prefix+"msg.");
            instance.accept = _dict[ _prefix + "accept" ] == "1";
            return instance;
        }

        public override bool Equals(object other) {
            var o = other as ClanInboxMessageAnswer;
            if (o == null) return false;
            return true
                && ((this.msg == null && o.msg == null) || (this.msg != null && this.msg.Equals(o.msg)))
                && this.accept.Equals(o.accept)
            ;
        }

        public override int GetHashCode() {
            int hash = 13;
            hash = (hash * 7) + (this.msg == null ? 0 : this.msg.GetHashCode());
            hash = (hash * 7) + this.accept.GetHashCode();
            return hash;
        }

        public ClanInboxMessageAnswer Copy() {
            // Deep copy: the nested msg of the result is a newly parsed object, not a shared
            // reference.
            var __m = Message.Create("ClanInboxMessageAnswer");
            this.Serialize(__m);
            var ret = new ClanInboxMessageAnswer();
            uint offset = 0;
            ret.ParseFromMessage(__m, ref offset);
            return ret;
        }
    }
}
