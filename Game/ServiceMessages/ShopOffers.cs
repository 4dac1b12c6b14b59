/*
 * Describes one shop offer by three string identifiers and two flags, and converts them to and
 * from a positional Message, a Persistence.DatabaseObject and a flat string dictionary.
 * ShopOffersList embeds it through the offset-taking ParseFromMessage and the prefixed dictionary
 * methods, so the slot order and key names here also shape the list's layout.
 */
namespace ServiceMessages {
    public class ShopOffers : IMessage {
        public System.String offer_id = string.Empty;
        public System.String product_id = string.Empty;
        public System.String hero = string.Empty;
        public bool bought;
        public bool validated;
    
        public ShopOffers() {}

        /// <summary>
        /// Writes five slots, the three strings and then the two booleans; ParseFromMessage and
        /// Copy depend on exactly this order.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(this.offer_id);
            message.Add(this.product_id);
            message.Add(this.hero);
            message.Add(this.bought);
            message.Add(this.validated);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Advances offset by exactly five, so a containing list can read the next offer straight
        /// after this one.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            this.offer_id = message.GetString(offset++);
            this.product_id = message.GetString(offset++);
            this.hero = message.GetString(offset++);
            this.bought = message.GetBoolean(offset++);
            this.validated = message.GetBoolean(offset++);
        }

        public Persistence.DatabaseObject ToDatabaseObject() {
            var dbObject = new Persistence.DatabaseObject();
            dbObject.Set("offer_id", this.offer_id);
            dbObject.Set("product_id", this.product_id);
            dbObject.Set("hero", this.hero);
            dbObject.Set("bought", this.bought);
            dbObject.Set("validated", this.validated);
            return dbObject;
        }

        /// <summary>
        /// Missing keys fall back to empty strings and false, the same values the field
        /// initialisers give.
        /// </summary>
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            this.offer_id = dbObject.GetString("offer_id", string.Empty);
            this.product_id = dbObject.GetString("product_id", string.Empty);
            this.hero = dbObject.GetString("hero", string.Empty);
            this.bought = dbObject.GetBool("bought", false);
            this.validated = dbObject.GetBool("validated", false);
        }

        public void SerializeIntoStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            // The null-valued "!" key marks that an offer exists under this prefix; booleans below
            // are written as "1" or "0".
            _dict.Add(_prefix+"!", null);
            _dict.Add(_prefix+"offer_id", this.offer_id);
            _dict.Add(_prefix+"product_id", this.product_id);
            _dict.Add(_prefix+"hero", this.hero);
            _dict.Add(_prefix+"bought", this.bought ? "1" : "0");
            _dict.Add(_prefix+"validated", this.validated ? "1" : "0");
        }
    
        public static ShopOffers DeserializeFromStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            if (_dict.ContainsKey (_prefix + "!") == false) {
                return null;
            }
            var instance = new ShopOffers();
                // Once "!" is found, every field key must also be present, or the indexer throws
                // KeyNotFoundException.
                instance.offer_id = _dict[ _prefix + "offer_id" ];
                instance.product_id = _dict[ _prefix + "product_id" ];
                instance.hero = _dict[ _prefix + "hero" ];
                // Only the exact text "1" reads as true; any other value gives false.
                instance.bought = _dict[ _prefix + "bought" ] == "1";
                instance.validated = _dict[ _prefix + "validated" ] == "1";
            return instance;
        }

        public override bool Equals(object other) {
            var o = other as ShopOffers;
            if (o == null) return false;
            return true
                && this.offer_id.Equals(o.offer_id)
                && this.product_id.Equals(o.product_id)
                && this.hero.Equals(o.hero)
                && this.bought.Equals(o.bought)
                && this.validated.Equals(o.validated)
            ;
        }

        public override int GetHashCode() {
            int hash = 13;
            // Example: the running value starts at 13 and each field contributes as value*7 plus
            // that field's hash, in the order Equals compares them.
            hash = (hash * 7) + this.offer_id.GetHashCode();
            hash = (hash * 7) + this.product_id.GetHashCode();
            hash = (hash * 7) + this.hero.GetHashCode();
            hash = (hash * 7) + this.bought.GetHashCode();
            hash = (hash * 7) + this.validated.GetHashCode();
            return hash;
        }

        public ShopOffers Copy() {
            // Deep copy through a message round trip, giving new string references for the same
            // text.
            var __m = Message.Create("ShopOffers");
            this.Serialize(__m);
            var ret = new ShopOffers();
            uint offset = 0;
            ret.ParseFromMessage(__m, ref offset);
            return ret;
        }
    }
}
