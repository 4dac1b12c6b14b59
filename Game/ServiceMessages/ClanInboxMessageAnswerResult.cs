/*
 * Holds two strings and a Model.Clans.MessageResult outcome, and converts them to and from a
 * positional Message, a Persistence.DatabaseObject and a flat string dictionary. The enum travels
 * as its int value in every form, so the numeric values of MessageResult must stay stable for sent
 * or stored data to read back the same.
 */
namespace ServiceMessages {
    public class ClanInboxMessageAnswerResult : IMessage {
        public System.String msg = string.Empty;
        public System.String key = string.Empty;
        public Model.Clans.MessageResult result;
    
        public ClanInboxMessageAnswerResult() {}

        public void Serialize(Message message) {
            message.Add(this.msg);
            message.Add(this.key);
            message.Add((int)this.result);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads three slots in the order Serialize wrote them, leaving offset three past its
        /// start; for example 4 becomes 7.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            this.msg = message.GetString(offset++);
            this.key = message.GetString(offset++);
            this.result = (Model.Clans.MessageResult)message.GetInt(offset++);
        }

        public Persistence.DatabaseObject ToDatabaseObject() {
            var dbObject = new Persistence.DatabaseObject();
            dbObject.Set("msg", this.msg);
            dbObject.Set("key", this.key);
            dbObject.Set("result", (int)this.result);
            return dbObject;
        }

        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            this.msg = dbObject.GetString("msg", string.Empty);
            this.key = dbObject.GetString("key", string.Empty);
            // A missing result reads as 0 cast to the enum, which need not name a defined member.
            this.result = (Model.Clans.MessageResult)dbObject.GetInt("result", default(int));
        }

        public void SerializeIntoStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            // The "!" entry marks presence under this prefix; DeserializeFromStrDictionary returns
            // null when it is absent.
            _dict.Add(_prefix+"!", null);
            _dict.Add(_prefix+"msg", this.msg);
            _dict.Add(_prefix+"key", this.key);
            _dict.Add(_prefix+"result", ( (int)this.result ).ToString());
        }
    
        public static ClanInboxMessageAnswerResult DeserializeFromStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            if (_dict.ContainsKey (_prefix + "!") == false) {
                return null;
            }
            var instance = new ClanInboxMessageAnswerResult();
                instance.msg = _dict[ _prefix + "msg" ];
                instance.key = _dict[ _prefix + "key" ];
                // The indexers throw on a missing key and int.Parse throws on non-numeric text; a
                // parsed number outside the enum's members is still cast without a check.
                instance.result = (Model.Clans.MessageResult) int.Parse( _dict[ _prefix + "result" ] );
            return instance;
        }

        public override bool Equals(object other) {
            var o = other as ClanInboxMessageAnswerResult;
            if (o == null) return false;
            return true
                && this.msg.Equals(o.msg)
                && this.key.Equals(o.key)
                && this.result.Equals(o.result)
            ;
        }

        public override int GetHashCode() {
            // Folds the same three fields that Equals compares, each step multiplying the running
            // value by 7 and adding the field's hash, starting from 13.
            int hash = 13;
            hash = (hash * 7) + this.msg.GetHashCode();
            hash = (hash * 7) + this.key.GetHashCode();
            hash = (hash * 7) + this.result.GetHashCode();
            return hash;
        }

        public ClanInboxMessageAnswerResult Copy() {
            // Deep copy through a round trip in the message form; the strings and the enum value
            // come back from the parsed slots.
            var __m = Message.Create("ClanInboxMessageAnswerResult");
            this.Serialize(__m);
            var ret = new ClanInboxMessageAnswerResult();
            uint offset = 0;
            ret.ParseFromMessage(__m, ref offset);
            return ret;
        }
    }
}
