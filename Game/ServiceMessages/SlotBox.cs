/*
 * Holds an integer id and a countdown timestamp, and converts them to and from a positional
 * Message, a Persistence.DatabaseObject and a flat string dictionary. SlotBoxes embeds it through
 * the offset-taking ParseFromMessage and the prefixed dictionary methods, where each box takes two
 * slots and its keys sit under "boxes@i.".
 */
namespace ServiceMessages {
    public class SlotBox : IMessage {
        public int id;
        public System.DateTime countdown = System.DateTime.UtcNow;
    
        public SlotBox() {}

        /// <summary>
        /// Writes two slots, the id and then the countdown as a Common.StringDate string;
        /// ParseFromMessage reads them back in that order.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(this.id);
            message.Add(Common.StringDate.String(this.countdown));
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset) {
            this.id = message.GetInt(offset++);
            this.countdown = Common.StringDate.DateTime(message.GetString(offset++));
        }

        public Persistence.DatabaseObject ToDatabaseObject() {
            var dbObject = new Persistence.DatabaseObject();
            dbObject.Set("id", this.id);
            dbObject.Set("countdown", this.countdown);
            return dbObject;
        }

        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            this.id = dbObject.GetInt("id", default(int));
            // A missing countdown falls back to the moment of loading.
            this.countdown = dbObject.GetDateTime("countdown", System.DateTime.UtcNow);
        }

        public void SerializeIntoStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            // The null-valued "!" key marks presence; DeserializeFromStrDictionary returns null
            // without it.
            _dict.Add(_prefix+"!", null);
            _dict.Add(_prefix+"id", this.id.ToString());
            _dict.Add(_prefix+"countdown", Common.StringDate.String(this.countdown));
        }
    
        public static SlotBox DeserializeFromStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            if (_dict.ContainsKey (_prefix + "!") == false) {
                return null;
            }
            var instance = new SlotBox();
                // Throws if the id key is missing or its text is not a number.
                instance.id = int.Parse( _dict[ _prefix + "id" ] );
                instance.countdown = Common.StringDate.DateTime( _dict[ _prefix + "countdown" ] );
            return instance;
        }

        public override bool Equals(object other) {
            var o = other as SlotBox;
            if (o == null) return false;
            return true
                && this.id.Equals(o.id)
                && this.countdown.Equals(o.countdown)
            ;
        }

        public override int GetHashCode() {
            // Example: id 5 gives 13*7+5 = 96, and the countdown then contributes as 96*7 plus its
            // hash.
            int hash = 13;
            hash = (hash * 7) + this.id.GetHashCode();
            hash = (hash * 7) + this.countdown.GetHashCode();
            return hash;
        }

        public SlotBox Copy() {
            var __m = Message.Create("SlotBox");
            this.Serialize(__m);
            var ret = new SlotBox();
            uint offset = 0;
            ret.ParseFromMessage(__m, ref offset);
            return ret;
        }
    }
}
