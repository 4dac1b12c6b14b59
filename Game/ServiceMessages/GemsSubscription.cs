/*
 * Keeps a subscription counter, a gem amount and three timestamps, and converts them to and from a
 * positional Message, a Persistence.DatabaseObject and a flat string dictionary. The timestamps
 * travel as Common.StringDate strings in the message and dictionary forms, but are stored as
 * DateTime values in the database object. Dates default to the current UTC time, both at
 * construction and when a database field is missing.
 */
namespace ServiceMessages {
    public class GemsSubscription : IMessage {
        public int subscribed_times;
        /// <summary>
        /// Evaluated per instance at construction, so two freshly built objects can hold different
        /// dates and then do not compare Equal.
        /// </summary>
        public System.DateTime expiration = System.DateTime.UtcNow;
        public System.DateTime next_delivery = System.DateTime.UtcNow;
        public int gems;
        public System.DateTime promo_expiration = System.DateTime.UtcNow;
    
        public GemsSubscription() {}

        /// <summary>
        /// Slot order is subscribed_times, expiration, next_delivery, gems, promo_expiration;
        /// ParseFromMessage reads the same five slots in the same order, so the two must change
        /// together.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(this.subscribed_times);
            message.Add(Common.StringDate.String(this.expiration));
            message.Add(Common.StringDate.String(this.next_delivery));
            message.Add(this.gems);
            message.Add(Common.StringDate.String(this.promo_expiration));
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Advances offset by exactly five, one slot per field, which keeps any enclosing reader
        /// aligned.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            this.subscribed_times = message.GetInt(offset++);
            this.expiration = Common.StringDate.DateTime(message.GetString(offset++));
            this.next_delivery = Common.StringDate.DateTime(message.GetString(offset++));
            this.gems = message.GetInt(offset++);
            this.promo_expiration = Common.StringDate.DateTime(message.GetString(offset++));
        }

        public Persistence.DatabaseObject ToDatabaseObject() {
            var dbObject = new Persistence.DatabaseObject();
            dbObject.Set("subscribed_times", this.subscribed_times);
            dbObject.Set("expiration", this.expiration);
            dbObject.Set("next_delivery", this.next_delivery);
            dbObject.Set("gems", this.gems);
            dbObject.Set("promo_expiration", this.promo_expiration);
            return dbObject;
        }

        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            this.subscribed_times = dbObject.GetInt("subscribed_times", default(int));
            // Missing dates fall back to the moment of loading rather than to a fixed minimum
            // value.
            this.expiration = dbObject.GetDateTime("expiration", System.DateTime.UtcNow);
            this.next_delivery = dbObject.GetDateTime("next_delivery", System.DateTime.UtcNow);
            this.gems = dbObject.GetInt("gems", default(int));
            this.promo_expiration = dbObject.GetDateTime("promo_expiration", System.DateTime.UtcNow);
        }

        public void SerializeIntoStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            // The "!" key with a null value marks presence under this prefix; without it
            // DeserializeFromStrDictionary returns null.
            _dict.Add(_prefix+"!", null);
            _dict.Add(_prefix+"subscribed_times", this.subscribed_times.ToString());
            _dict.Add(_prefix+"expiration", Common.StringDate.String(this.expiration));
            _dict.Add(_prefix+"next_delivery", Common.StringDate.String(this.next_delivery));
            _dict.Add(_prefix+"gems", this.gems.ToString());
            _dict.Add(_prefix+"promo_expiration", Common.StringDate.String(this.promo_expiration));
        }
    
        public static GemsSubscription DeserializeFromStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            if (_dict.ContainsKey (_prefix + "!") == false) {
                return null;
            }
            var instance = new GemsSubscription();
                // The indexers throw KeyNotFoundException on a missing key and int.Parse throws
                // FormatException on non-numeric text, so the dictionary must hold every field
                // that SerializeIntoStrDictionary writes.
                instance.subscribed_times = int.Parse( _dict[ _prefix + "subscribed_times" ] );
                instance.expiration = Common.StringDate.DateTime( _dict[ _prefix + "expiration" ] );
                instance.next_delivery = Common.StringDate.DateTime( _dict[ _prefix + "next_delivery" ] );
                instance.gems = int.Parse( _dict[ _prefix + "gems" ] );
                instance.promo_expiration = Common.StringDate.DateTime( _dict[ _prefix + "promo_expiration" ] );
            return instance;
        }

        public override bool Equals(object other) {
            var o = other as GemsSubscription;
            if (o == null) return false;
            return true
                && this.subscribed_times.Equals(o.subscribed_times)
                && this.expiration.Equals(o.expiration)
                && this.next_delivery.Equals(o.next_delivery)
                && this.gems.Equals(o.gems)
                && this.promo_expiration.Equals(o.promo_expiration)
            ;
        }

        public override int GetHashCode() {
            // Example: with subscribed_times 2 the first step gives 13*7+2 = 93; each later field
            // multiplies the running value by 7 before adding its own hash.
            int hash = 13;
            hash = (hash * 7) + this.subscribed_times.GetHashCode();
            hash = (hash * 7) + this.expiration.GetHashCode();
            hash = (hash * 7) + this.next_delivery.GetHashCode();
            hash = (hash * 7) + this.gems.GetHashCode();
            hash = (hash * 7) + this.promo_expiration.GetHashCode();
            return hash;
        }

        public GemsSubscription Copy() {
            // Copy goes through the string form of each date, not the raw DateTime values.
            var __m = Message.Create("GemsSubscription");
            this.Serialize(__m);
            var ret = new GemsSubscription();
            uint offset = 0;
            ret.ParseFromMessage(__m, ref offset);
            return ret;
        }
    }
}
