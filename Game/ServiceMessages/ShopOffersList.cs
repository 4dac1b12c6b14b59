/*
 * Wraps a list of ShopOffers and converts it to and from a positional Message, a
 * Persistence.DatabaseObject array and a flat string dictionary. Each form writes the item count
 * ahead of the items, and each item is encoded by ShopOffers' own methods, so n offers take 1 + 5n
 * message slots. Copy round-trips through the message form to produce new offer objects.
 */
using System.Linq;

namespace ServiceMessages {
    public class ShopOffersList : IMessage {
        public System.Collections.Generic.List<ShopOffers> offer = new System.Collections.Generic.List<ShopOffers>();
    
        public ShopOffersList() {}

        public void Serialize(Message message) {
            // A null list is written as count 0, so it reads back as an empty list rather than
            // null.
            message.Add(this.offer == null ? 0 : this.offer.Count());
            if( this.offer != null )
            {
                foreach(var obj in this.offer)
                {
                    obj.Serialize(message);
                }
            }
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads the count, then parses that many offers in turn, each advancing the shared offset
        /// by five; for example count 2 starting at offset 0 ends at offset 11.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            int __offer_count = message.GetInt(offset++);
            if( this.offer == null )
            {
                this.offer = new System.Collections.Generic.List<ShopOffers>();
            }
            else
            {
                // Clearing first makes the parsed offers replace any existing entries rather than
                // merge with them.
                this.offer.Clear();
            }
            for( uint i=0; i < __offer_count; ++i )
            {
                ShopOffers obj = null;
                if(this.offer.Count > i)
                {
                    obj = this.offer[(int)i];
                }
                else
                {
                    obj = new ShopOffers();
                    this.offer.Add(obj);
                }
                obj.ParseFromMessage(message, ref offset);
            }
        }

        public Persistence.DatabaseObject ToDatabaseObject() {
            var dbObject = new Persistence.DatabaseObject();
                var offer = new Persistence.DatabaseArray();
                this.offer.ForEach(o => offer.Add(o.ToDatabaseObject()));
                dbObject.Set("offer", offer);
            return dbObject;
        }

        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
                // Loaded offers are appended after any entries already in the list; when GetArray
                // returns null the list is left unchanged.
                var offer = dbObject.GetArray("offer");
                if (offer != null)
                {
                    for (var i = 0; i < offer.Count(); i++)
                    {
                        var item = new ShopOffers();
                        item.FromDatabaseObject(offer.GetObject(i));
                        this.offer.Add(item);
                    }
                }
        }

        public void SerializeIntoStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            _dict.Add(_prefix+"!", null);
            _dict.Add(_prefix+"offer@n", this.offer.Count.ToString());
            for(var i=0; i < this.offer.Count; ++i )
            {
                var msg = this.offer[i];
                if( msg != null )
                {
                    msg.SerializeIntoStrDictionary(_dict, _prefix + "offer@" + i.ToString() + ".");
                }
            }
        }
    
        public static ShopOffersList DeserializeFromStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            if (_dict.ContainsKey (_prefix + "!") == false) {
                return null;
            }
            var instance = new ShopOffersList();
                int offer_coll_count = int.Parse( _dict[ _prefix + "offer@n" ] );
                // Built fresh, so the result holds only entries read from the dictionary.
                instance.offer = new System.Collections.Generic.List<ShopOffers>();
                for( var i=0; i < offer_coll_count; ++i )
                {
                    instance.offer.Add(ShopOffers.DeserializeFromStrDictionary(_dict, _prefix+"offer@" + i.ToString() + "."));
                }
            return instance;
        }

        public override bool Equals(object other) {
            var o = other as ShopOffersList;
            if (o == null) return false;
            return true
                && Enumerable.SequenceEqual(this.offer,o.offer)
            ;
        }

        public override int GetHashCode() {
            int hash = 13;
            hash = (hash * 7) + this.offer.GetHashCode();
            return hash;
        }

        public ShopOffersList Copy() {
            var __m = Message.Create("ShopOffersList");
            this.Serialize(__m);
            var ret = new ShopOffersList();
            uint offset = 0;
            ret.ParseFromMessage(__m, ref offset);
            return ret;
        }
    }
}
