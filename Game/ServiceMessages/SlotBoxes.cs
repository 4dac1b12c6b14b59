/*
 * Keeps a shown flag, an ordering number and a list of SlotBox entries, and converts them to and
 * from a positional Message, a Persistence.DatabaseObject and a flat string dictionary. In the
 * message form the two scalars come first, then the box count, then each box's two slots, so n
 * boxes take 3 + 2n slots. The dictionary form stores the count under "boxes@n" and each box under
 * "boxes@i.".
 */
using System.Linq;

namespace ServiceMessages {
    public class SlotBoxes : IMessage {
        public bool info_full_shown;
        public System.Collections.Generic.List<SlotBox> boxes = new System.Collections.Generic.List<SlotBox>();
        public int last_order;
    
        public SlotBoxes() {}

        /// <summary>
        /// The order info_full_shown, last_order, count, boxes differs from the field declaration
        /// order; ParseFromMessage must read it in exactly this order.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(this.info_full_shown);
            message.Add(this.last_order);
            // A null list writes count 0 and reads back as an empty list.
            message.Add(this.boxes == null ? 0 : this.boxes.Count());
            if( this.boxes != null )
            {
                foreach(var obj in this.boxes)
                {
                    obj.Serialize(message);
                }
            }
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset) {
            this.info_full_shown = message.GetBoolean(offset++);
            this.last_order = message.GetInt(offset++);
            // Example: two boxes from offset 0 put the flag at 0, last_order at 1 and the count at
            // 2, then the boxes at 3-4 and 5-6, leaving offset at 7.
            int __boxes_count = message.GetInt(offset++);
            if( this.boxes == null )
            {
                this.boxes = new System.Collections.Generic.List<SlotBox>();
            }
            else
            {
                // Existing entries are discarded so that the parsed boxes replace them.
                this.boxes.Clear();
            }
            for( uint i=0; i < __boxes_count; ++i )
            {
                SlotBox obj = null;
                if(this.boxes.Count > i)
                {
                    obj = this.boxes[(int)i];
                }
                else
                {
                    obj = new SlotBox();
                    this.boxes.Add(obj);
                }
                obj.ParseFromMessage(message, ref offset);
            }
        }

        public Persistence.DatabaseObject ToDatabaseObject() {
            var dbObject = new Persistence.DatabaseObject();
            dbObject.Set("info_full_shown", this.info_full_shown);
            dbObject.Set("last_order", this.last_order);
                var boxes = new Persistence.DatabaseArray();
                this.boxes.ForEach(o => boxes.Add(o.ToDatabaseObject()));
                dbObject.Set("boxes", boxes);
            return dbObject;
        }

        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            this.info_full_shown = dbObject.GetBool("info_full_shown", false);
            this.last_order = dbObject.GetInt("last_order", default(int));
                // Loaded boxes are appended after any entries already present, and when GetArray
                // returns null the list is left unchanged; the two scalars above still fall back
                // to false and 0 if missing.
                var boxes = dbObject.GetArray("boxes");
                if (boxes != null)
                {
                    for (var i = 0; i < boxes.Count(); i++)
                    {
                        var item = new SlotBox();
                        item.FromDatabaseObject(boxes.GetObject(i));
                        this.boxes.Add(item);
                    }
                }
        }

        public void SerializeIntoStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            _dict.Add(_prefix+"!", null);
            _dict.Add(_prefix+"info_full_shown", this.info_full_shown ? "1" : "0");
            _dict.Add(_prefix+"last_order", this.last_order.ToString());
            // The count includes null entries, which write no keys and so read back as null,
            // because SlotBox returns null without its "!" key.
            _dict.Add(_prefix+"boxes@n", this.boxes.Count.ToString());
            for(var i=0; i < this.boxes.Count; ++i )
            {
                var msg = this.boxes[i];
                if( msg != null )
                {
                    msg.SerializeIntoStrDictionary(_dict, _prefix + "boxes@" + i.ToString() + ".");
                }
            }
        }
    
        public static SlotBoxes DeserializeFromStrDictionary(System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
        {
            if (_dict.ContainsKey (_prefix + "!") == false) {
                return null;
            }
            var instance = new SlotBoxes();
                instance.info_full_shown = _dict[ _prefix + "info_full_shown" ] == "1";
                instance.last_order = int.Parse( _dict[ _prefix + "last_order" ] );
                // The indexers and int.Parse throw if the count or a scalar key is missing or not
                // numeric.
                int boxes_coll_count = int.Parse( _dict[ _prefix + "boxes@n" ] );
                instance.boxes = new System.Collections.Generic.List<SlotBox>();
                for( var i=0; i < boxes_coll_count; ++i )
                {
                    instance.boxes.Add(SlotBox.DeserializeFromStrDictionary(_dict, _prefix+"boxes@" + i.ToString() + "."));
                }
            return instance;
        }

        /// <summary>
        /// Lists compare element by element with SlotBox.Equals, so the same boxes in a different
        /// order are not equal.
        /// </summary>
        public override bool Equals(object other) {
            var o = other as SlotBoxes;
            if (o == null) return false;
            return true
                && this.info_full_shown.Equals(o.info_full_shown)
                && this.last_order.Equals(o.last_order)
                && Enumerable.SequenceEqual(this.boxes,o.boxes)
            ;
        }

        public override int GetHashCode() {
            int hash = 13;
            hash = (hash * 7) + this.info_full_shown.GetHashCode();
            hash = (hash * 7) + this.last_order.GetHashCode();
            hash = (hash * 7) + this.boxes.GetHashCode();
            return hash;
        }

        public SlotBoxes Copy() {
            // Copy goes through the message form, so each box in the result is a new SlotBox.
            var __m = Message.Create("SlotBoxes");
            this.Serialize(__m);
            var ret = new SlotBoxes();
            uint offset = 0;
            ret.ParseFromMessage(__m, ref offset);
            return ret;
        }
    }
}
