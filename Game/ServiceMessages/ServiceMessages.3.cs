/*
 * Defines clan records that each exist in four forms: an offset-indexed Message, a
 * Persistence.DatabaseObject, a flat string dictionary with dotted keys, and an in-memory object
 * compared by value. In Message form each scalar, string, list count and presence flag takes one
 * slot. Nested records read and write through the same ref offset, so Serialize and
 * ParseFromMessage must visit fields in the same order. Clan nests ClanInfo, PublicProfile,
 * ClanShop, ClanQuestProgress and ClanBox records, and ClanShopActionBuy carries a ClanShop next
 * to a slot type. Copy on each class writes the record to a temporary Message and parses it into a
 * new instance.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;


namespace ServiceMessages
{
    /// <summary>
    /// Each optional nested record (info, shop, clanQuest, prevClanQuest, clanBox, prevClanBox) is
    /// marked in every serialized form: a presence flag in Message form, an "_is_null" key in
    /// database form and its own "!" key in dictionary form. Because of these marks, a null nested
    /// record comes back null when it is read into a new instance.
    /// </summary>
    public class Clan : IMessage
    {
        /// <summary>
        /// Starts as an empty list. In Message form it is written as a count followed by each
        /// profile, and a null list is written as count 0.
        /// </summary>
        public List<PublicProfile> members = new List<PublicProfile>();
        /// <summary>
        /// Starts as string.Empty. It is compared with string.Equals, which is ordinal and
        /// case-sensitive.
        /// </summary>
        public string admin = string.Empty;
        public List<string> co_admins = new List<string>();
        /// <summary>
        /// Kept as a string in every form, unlike clanQuestLock, so no date parsing is applied to
        /// it.
        /// </summary>
        public string created_timestamp = string.Empty;
        public List<string> elders = new List<string>();
        /// <summary>
        /// Null means there is no info record, and Serialize then writes only a false flag for it.
        /// </summary>
        public ClanInfo info;
        public ClanShop shop;
        public ClanQuestProgress clanQuest;
        /// <summary>
        /// Same type as clanQuest; the two differ only in the slot position and the key names they
        /// use.
        /// </summary>
        public ClanQuestProgress prevClanQuest;
        /// <summary>
        /// Defaults to DateTime.MinValue. The Message and dictionary forms carry it as text through
        /// Common.StringDate, while the database form stores the DateTime itself.
        /// </summary>
        public DateTime clanQuestLock = DateTime.MinValue;
        public string clanQuestCurrentUser = string.Empty;
        public ClanBox clanBox;
        /// <summary>
        /// Same type as clanBox, and it is written right after clanBox in every form.
        /// </summary>
        public ClanBox prevClanBox;

        /// <summary>
        /// All defaults come from the field initializers, so a new Clan has empty lists and strings
        /// and null nested records.
        /// </summary>
        public Clan()
        {
        }

        /// <summary>
        /// The fixed write order here is what ParseFromMessage reads back slot by slot, and adding
        /// or moving a field on one side only shifts every later offset. Example with info null,
        /// one member and empty co_admins and elders: slot 0 is false, slot 1 is count 1, then come
        /// the member's slots, then admin, a 0 co-admin count, created_timestamp, a 0 elder count
        /// and the remaining flags.
        /// </summary>
        public void Serialize(Message message)
        {
            // The presence flag comes first. When it is true, the info record's own slots follow
            // immediately.
            if (this.info != null) { message.Add(true); info.Serialize(message); } else { message.Add(false); }
            // The count precedes the items so the reader knows how many profiles to parse. LINQ
            // Count() on a List returns its Count property.
            message.Add(this.members == null ? 0 : this.members.Count());
            if(this.members != null) { foreach (var item in this.members) { item.Serialize(message); } }
            message.Add(this.admin);
            // Co-admins and elders are single strings, so each takes one slot after its count.
            message.Add(this.co_admins == null ? 0 : this.co_admins.Count());
            if(this.co_admins != null) { foreach (var item in this.co_admins) { message.Add(item); } }
            message.Add(this.created_timestamp);
            message.Add(this.elders == null ? 0 : this.elders.Count());
            if(this.elders != null) { foreach (var item in this.elders) { message.Add(item); } }
            if (this.shop != null) { message.Add(true); shop.Serialize(message); } else { message.Add(false); }
            if (this.clanQuest != null) { message.Add(true); clanQuest.Serialize(message); } else { message.Add(false); }
            if (this.prevClanQuest != null) { message.Add(true); prevClanQuest.Serialize(message); } else { message.Add(false); }
            // The DateTime is written as Common.StringDate text, and ParseFromMessage turns it
            // back with Common.StringDate.DateTime.
            message.Add(Common.StringDate.String(this.clanQuestLock));
            message.Add(this.clanQuestCurrentUser);
            if (this.clanBox != null) { message.Add(true); clanBox.Serialize(message); } else { message.Add(false); }
            if (this.prevClanBox != null) { message.Add(true); prevClanBox.Serialize(message); } else { message.Add(false); }
        }

        /// <summary>
        /// Starts reading at offset 0, so it fits a Message whose first slot belongs to this
        /// record. Parents that nest a Clan use the ref overload so that their offset moves past
        /// it.
        /// </summary>
        public void ParseFromMessage(Message message)
        {
            uint _offset = 0;
            ParseFromMessage(message, ref _offset);
        }

        /// <summary>
        /// Reads slots in Serialize's order. It advances offset by one for each scalar, string,
        /// count or flag and lets nested records advance it past their own slots, so on return
        /// offset points to the first slot after this Clan.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // A true flag creates info if needed and fills it. A false flag consumes one slot and
            // leaves the field as it was, so Copy parses into a new Clan to keep absent records
            // null.
            if (message.GetBoolean(offset++)) { if (info == null) { info = new ClanInfo(); } info.ParseFromMessage(message, ref offset); }
            int members_count = message.GetInt(offset++);
            // The list is emptied first, so after the loop it holds exactly members_count profiles
            // in wire order, and a count of 0 leaves it empty.
            if (this.members == null) { this.members = new List<PublicProfile>(); } else { this.members.Clear(); }
            // __i is a uint and the count is an int, so C# compares them as long. A negative count
            // therefore runs no iterations.
            for(uint __i = 0; __i < members_count; __i++) 
            {
            PublicProfile members_i = null;
            // Each entry is filled by PublicProfile.ParseFromMessage through the shared offset,
            // which moves past that profile's slots.
            if(__i < this.members.Count) { members_i = this.members[(int)__i]; } else { members_i = new PublicProfile(); this.members.Add(members_i); }
            { members_i.ParseFromMessage(message, ref offset); }
            }
            this.admin = message.GetString(offset++);
            int co_admins_count = message.GetInt(offset++);
            // Same clear-then-fill rule as members, with one string slot per co-admin name.
            if (this.co_admins == null) { this.co_admins = new List<string>(); } else { this.co_admins.Clear(); }
            for(uint __i = 0; __i < co_admins_count; __i++) 
            {
            if(__i < this.co_admins.Count) { this.co_admins[(int)__i] = message.GetString(offset++); } else { this.co_admins.Add(message.GetString(offset++)); }
            }
            this.created_timestamp = message.GetString(offset++);
            int elders_count = message.GetInt(offset++);
            // Same clear-then-fill rule for elders. The count slot is read just before this, right
            // after created_timestamp.
            if (this.elders == null) { this.elders = new List<string>(); } else { this.elders.Clear(); }
            for(uint __i = 0; __i < elders_count; __i++) 
            {
            if(__i < this.elders.Count) { this.elders[(int)__i] = message.GetString(offset++); } else { this.elders.Add(message.GetString(offset++)); }
            }
            // The shop, clanQuest and prevClanQuest flags follow in that order, each with the same
            // rule as info.
            if (message.GetBoolean(offset++)) { if (shop == null) { shop = new ClanShop(); } shop.ParseFromMessage(message, ref offset); }
            if (message.GetBoolean(offset++)) { if (clanQuest == null) { clanQuest = new ClanQuestProgress(); } clanQuest.ParseFromMessage(message, ref offset); }
            if (message.GetBoolean(offset++)) { if (prevClanQuest == null) { prevClanQuest = new ClanQuestProgress(); } prevClanQuest.ParseFromMessage(message, ref offset); }
            // Parses the Common.StringDate text written by Serialize back into clanQuestLock.
            this.clanQuestLock = Common.StringDate.DateTime(message.GetString(offset++));
            this.clanQuestCurrentUser = message.GetString(offset++);
            // The clanBox and prevClanBox flags are the last slots of a Clan.
            if (message.GetBoolean(offset++)) { if (clanBox == null) { clanBox = new ClanBox(); } clanBox.ParseFromMessage(message, ref offset); }
            if (message.GetBoolean(offset++)) { if (prevClanBox == null) { prevClanBox = new ClanBox(); } prevClanBox.ParseFromMessage(message, ref offset); }
        }

        /// <summary>
        /// Builds a DatabaseObject keyed by field name. Each optional record gets a
        /// "&lt;name&gt;_is_null" boolean and, when present, a nested object under its own name.
        /// The string lists become DatabaseArrays, and clanQuestLock is stored as a DateTime.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject()
        {
            Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
            // The flag is written whether or not info exists, so FromDatabaseObject can tell an
            // explicit null apart from a stored nested object.
            dbObject.Set("info_is_null", this.info == null);
            if(this.info != null) { dbObject.Set("info", this.info.ToDatabaseObject()); }
            dbObject.Set("admin", this.admin);
            Persistence.DatabaseArray co_adminsArray = new Persistence.DatabaseArray();
            // The array keeps the list's order, so index i in the array is co_admins[i].
            this.co_admins.ForEach((o) => { co_adminsArray.Add(o); });
            dbObject.Set("co_admins", co_adminsArray);
            dbObject.Set("created_timestamp", this.created_timestamp);
            Persistence.DatabaseArray eldersArray = new Persistence.DatabaseArray();
            this.elders.ForEach((o) => { eldersArray.Add(o); });
            dbObject.Set("elders", eldersArray);
            dbObject.Set("shop_is_null", this.shop == null);
            if(this.shop != null) { dbObject.Set("shop", this.shop.ToDatabaseObject()); }
            dbObject.Set("clanQuest_is_null", this.clanQuest == null);
            if(this.clanQuest != null) { dbObject.Set("clanQuest", this.clanQuest.ToDatabaseObject()); }
            dbObject.Set("prevClanQuest_is_null", this.prevClanQuest == null);
            if(this.prevClanQuest != null) { dbObject.Set("prevClanQuest", this.prevClanQuest.ToDatabaseObject()); }
            // Stored as a DateTime value here, unlike the Common.StringDate text used in the
            // Message and dictionary forms.
            dbObject.Set("clanQuestLock", this.clanQuestLock);
            dbObject.Set("clanQuestCurrentUser", this.clanQuestCurrentUser);
            dbObject.Set("clanBox_is_null", this.clanBox == null);
            if(this.clanBox != null) { dbObject.Set("clanBox", this.clanBox.ToDatabaseObject()); }
            dbObject.Set("prevClanBox_is_null", this.prevClanBox == null);
            if(this.prevClanBox != null) { dbObject.Set("prevClanBox", this.prevClanBox.ToDatabaseObject()); }
            return dbObject;
        }

        /// <summary>
        /// Reads into this instance rather than returning a new one. Strings and dates are
        /// replaced, and the second argument of GetString or GetDateTime is passed as the fallback
        /// for a missing key. A null array from GetArray leaves the matching list untouched.
        /// </summary>
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
        {
            // A true "_is_null" sets info to null. Otherwise info is filled only when the "info"
            // key exists, reusing any existing ClanInfo, so a missing key leaves the field as it
            // was.
            if(dbObject.GetBool("info_is_null") == true) { if(this.info != null) { this.info = null; } }
            else if(dbObject.Contains("info")) { if(this.info == null) { this.info = new ClanInfo(); } this.info.FromDatabaseObject(dbObject.GetObject("info")); }
            // string.Empty is the fallback passed for a missing admin, which matches the field
            // initializer.
            this.admin = dbObject.GetString("admin", string.Empty);
            { Persistence.DatabaseArray o=dbObject.GetArray("co_admins"); if(o!=null) { for(var i=0;i<o.Count();i++) { co_admins.Add(o.GetString(i)); }}}
            this.created_timestamp = dbObject.GetString("created_timestamp", string.Empty);
            { Persistence.DatabaseArray o=dbObject.GetArray("elders"); if(o!=null) { for(var i=0;i<o.Count();i++) { elders.Add(o.GetString(i)); }}}
            // shop, clanQuest, prevClanQuest, clanBox and prevClanBox each follow the same
            // three-way rule as info.
            if(dbObject.GetBool("shop_is_null") == true) { if(this.shop != null) { this.shop = null; } }
            else if(dbObject.Contains("shop")) { if(this.shop == null) { this.shop = new ClanShop(); } this.shop.FromDatabaseObject(dbObject.GetObject("shop")); }
            if(dbObject.GetBool("clanQuest_is_null") == true) { if(this.clanQuest != null) { this.clanQuest = null; } }
            else if(dbObject.Contains("clanQuest")) { if(this.clanQuest == null) { this.clanQuest = new ClanQuestProgress(); } this.clanQuest.FromDatabaseObject(dbObject.GetObject("clanQuest")); }
            if(dbObject.GetBool("prevClanQuest_is_null") == true) { if(this.prevClanQuest != null) { this.prevClanQuest = null; } }
            else if(dbObject.Contains("prevClanQuest")) { if(this.prevClanQuest == null) { this.prevClanQuest = new ClanQuestProgress(); } this.prevClanQuest.FromDatabaseObject(dbObject.GetObject("prevClanQuest")); }
            // DateTime.MinValue is the fallback passed here, which matches the field initializer.
            this.clanQuestLock = dbObject.GetDateTime("clanQuestLock", DateTime.MinValue);
            this.clanQuestCurrentUser = dbObject.GetString("clanQuestCurrentUser", string.Empty);
            if(dbObject.GetBool("clanBox_is_null") == true) { if(this.clanBox != null) { this.clanBox = null; } }
            else if(dbObject.Contains("clanBox")) { if(this.clanBox == null) { this.clanBox = new ClanBox(); } this.clanBox.FromDatabaseObject(dbObject.GetObject("clanBox")); }
            if(dbObject.GetBool("prevClanBox_is_null") == true) { if(this.prevClanBox != null) { this.prevClanBox = null; } }
            else if(dbObject.Contains("prevClanBox")) { if(this.prevClanBox == null) { this.prevClanBox = new ClanBox(); } this.prevClanBox.FromDatabaseObject(dbObject.GetObject("prevClanBox")); }
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // The marker's value is null, because DeserializeFromStrDictionary only checks whether
            // the key is present.
            _dict.Add(_prefix + "!", null);
            // A null info writes no keys at all, so no "info." keys exist for it.
            if(this.info != null) { this.info.SerializeIntoStrDictionary(_dict, _prefix + "info."); }
            _dict.Add(_prefix + "members@n", this.members.Count.ToString());
            // Each profile gets its index in the prefix, for example "members@0.". A null entry
            // writes no keys, but the count written above still includes it.
            for(int i = 0; i < this.members.Count; i++) { PublicProfile item = this.members[i]; if(item != null) { item.SerializeIntoStrDictionary(_dict, _prefix + "members@" + i + "."); } }
            _dict.Add(_prefix + "admin", this.admin);
            _dict.Add(_prefix + "co_admins@n", this.co_admins.Count.ToString());
            for(int i = 0; i < this.co_admins.Count; i++) { _dict.Add(_prefix + "co_admins@" + i, this.co_admins[i]); }
            _dict.Add(_prefix + "created_timestamp", this.created_timestamp);
            _dict.Add(_prefix + "elders@n", this.elders.Count.ToString());
            for(int i = 0; i < this.elders.Count; i++) { _dict.Add(_prefix + "elders@" + i, this.elders[i]); }
            if(this.shop != null) { this.shop.SerializeIntoStrDictionary(_dict, _prefix + "shop."); }
            if(this.clanQuest != null) { this.clanQuest.SerializeIntoStrDictionary(_dict, _prefix + "clanQuest."); }
            if(this.prevClanQuest != null) { this.prevClanQuest.SerializeIntoStrDictionary(_dict, _prefix + "prevClanQuest."); }
            // Uses the same Common.StringDate text as the Message form.
            _dict.Add(_prefix + "clanQuestLock", Common.StringDate.String(this.clanQuestLock));
            _dict.Add(_prefix + "clanQuestCurrentUser", this.clanQuestCurrentUser);
            if(this.clanBox != null) { this.clanBox.SerializeIntoStrDictionary(_dict, _prefix + "clanBox."); }
            if(this.prevClanBox != null) { this.prevClanBox.SerializeIntoStrDictionary(_dict, _prefix + "prevClanBox."); }
        }

        /// <summary>
        /// Returns null when the "!" marker for _prefix is missing, which is how absent nested
        /// records come back as null. Otherwise each scalar key must exist and each count must
        /// parse. The indexer throws KeyNotFoundException for a missing key, and int.Parse throws
        /// FormatException for bad text.
        /// </summary>
        public static Clan DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if(!_dict.ContainsKey(_prefix + "!")) { return null; }
            Clan __item = new Clan();
            // Nested records are rebuilt from keys under the same dotted prefixes that
            // SerializeIntoStrDictionary used.
            __item.info = ClanInfo.DeserializeFromStrDictionary(_dict, _prefix + "info.");
            int __count0 = int.Parse(_dict[_prefix + "members@n"]);
            __item.members = new List<PublicProfile>();
            // Indices run from 0 to count-1, matching the serializer's "members@<i>." prefixes.
            for(int i = 0; i < __count0; i++) { __item.members.Add(PublicProfile.DeserializeFromStrDictionary(_dict, _prefix + "members@" + i + ".")); }
            __item.admin = _dict[_prefix + "admin"];
            int __count2 = int.Parse(_dict[_prefix + "co_admins@n"]);
            __item.co_admins = new List<string>();
            for(int i = 0; i < __count2; i++) { __item.co_admins.Add(_dict[_prefix + "co_admins@" + i]); }
            __item.created_timestamp = _dict[_prefix + "created_timestamp"];
            int __count3 = int.Parse(_dict[_prefix + "elders@n"]);
            __item.elders = new List<string>();
            for(int i = 0; i < __count3; i++) { __item.elders.Add(_dict[_prefix + "elders@" + i]); }
            __item.shop = ClanShop.DeserializeFromStrDictionary(_dict, _prefix + "shop.");
            __item.clanQuest = ClanQuestProgress.DeserializeFromStrDictionary(_dict, _prefix + "clanQuest.");
            __item.prevClanQuest = ClanQuestProgress.DeserializeFromStrDictionary(_dict, _prefix + "prevClanQuest.");
            // Turns the Common.StringDate text back into a DateTime.
            __item.clanQuestLock = Common.StringDate.DateTime(_dict[_prefix + "clanQuestLock"]);
            __item.clanQuestCurrentUser = _dict[_prefix + "clanQuestCurrentUser"];
            __item.clanBox = ClanBox.DeserializeFromStrDictionary(_dict, _prefix + "clanBox.");
            __item.prevClanBox = ClanBox.DeserializeFromStrDictionary(_dict, _prefix + "prevClanBox.");
            return __item;
        }

        /// <summary>
        /// A null sub-record on this side matches only a null one on the other side. List fields
        /// compare item by item with SequenceEqual.
        /// </summary>
        public override bool Equals(object other)
        {
            // The as cast yields null for a null argument or a non-Clan one, and both cases return
            // false.
            Clan value = other as Clan;
            if(value == null) { return false; }
            // The && chain stops at the first field that differs. clanQuestLock uses
            // DateTime.Equals, which compares ticks.
            return object.Equals(this.info, value.info)
                && (this.members.SequenceEqual(value.members))
                && (this.admin.Equals(value.admin))
                && (this.co_admins.SequenceEqual(value.co_admins))
                && (this.created_timestamp.Equals(value.created_timestamp))
                && (this.elders.SequenceEqual(value.elders))
                && object.Equals(this.shop, value.shop)
                && object.Equals(this.clanQuest, value.clanQuest)
                && object.Equals(this.prevClanQuest, value.prevClanQuest)
                && (this.clanQuestLock.Equals(value.clanQuestLock))
                && (this.clanQuestCurrentUser.Equals(value.clanQuestCurrentUser))
                && object.Equals(this.clanBox, value.clanBox)
                && object.Equals(this.prevClanBox, value.prevClanBox) 
                ? true : false;
        }

        /// <summary>
        /// Folds fields into a running value as h = h*7 + fieldHash, starting from 13, in the same
        /// field order that Equals uses. A null nested record adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            int __h = 13;
            // unchecked lets the multiply-and-add wrap around instead of throwing once the value
            // passes int.MaxValue, even in a checked build.
            unchecked
            {
            __h = __h * 7 + (this.info == null ? 0 : this.info.GetHashCode());
            // The lists contribute a hash built from their items, so equal contents give equal
            // hashes.
            __h = __h * 7 + this.members.ItemsHash();
            __h = __h * 7 + this.admin.GetHashCode();
            __h = __h * 7 + this.co_admins.ItemsHash();
            __h = __h * 7 + this.created_timestamp.GetHashCode();
            __h = __h * 7 + this.elders.ItemsHash();
            __h = __h * 7 + (this.shop == null ? 0 : this.shop.GetHashCode());
            __h = __h * 7 + (this.clanQuest == null ? 0 : this.clanQuest.GetHashCode());
            __h = __h * 7 + (this.prevClanQuest == null ? 0 : this.prevClanQuest.GetHashCode());
            __h = __h * 7 + this.clanQuestLock.GetHashCode();
            __h = __h * 7 + this.clanQuestCurrentUser.GetHashCode();
            __h = __h * 7 + (this.clanBox == null ? 0 : this.clanBox.GetHashCode());
            __h = __h * 7 + (this.prevClanBox == null ? 0 : this.prevClanBox.GetHashCode());
            }
            return __h;
        }

        /// <summary>
        /// Writes every field to a temporary Message and parses it into a new Clan from offset 0.
        /// Because the target is new, a false presence flag leaves its field null, and the lists
        /// and nested records are new objects. The cost grows with the number of members and nested
        /// records, since everything is written and read once.
        /// </summary>
        public Clan Copy()
        {
            Message __tmpmessage = Message.Create("Clan");
            this.Serialize(__tmpmessage);
            Clan __tmpitem = new Clan();
            uint __tmpoffset = 0;
            __tmpitem.ParseFromMessage(__tmpmessage, ref __tmpoffset);
            return __tmpitem;
        }
    }

    /// <summary>
    /// Pairs an optional ClanShop with a Model.ClanShop.SlotType value and supports the same four
    /// forms as Clan.
    /// </summary>
    public class ClanShopActionBuy : IMessage
    {

        public ClanShop shop;
        /// <summary>
        /// Stored as its int value in all three serialized forms and cast back without a range
        /// check. Any int becomes a SlotType value, even one that matches no named member.
        /// </summary>
        public Model.ClanShop.SlotType slot;

        public ClanShopActionBuy()
        {
        }

        /// <summary>
        /// Offset example: with a shop, slot 0 is true, slots 1 to 4 hold the shop and slot 5 holds
        /// slot, so a parent's offset ends at 6. Without a shop, slot 0 is false, slot 1 holds
        /// slot, and the offset ends at 2.
        /// </summary>
        public void Serialize(Message message)
        {
            if (this.shop != null) { message.Add(true); shop.Serialize(message); } else { message.Add(false); }
            message.Add((int)this.slot);
        }

        /// <summary>
        /// Starts at offset 0, for a Message whose first slot is this record.
        /// </summary>
        public void ParseFromMessage(Message message)
        {
            uint _offset = 0;
            ParseFromMessage(message, ref _offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            if (message.GetBoolean(offset++)) { if (shop == null) { shop = new ClanShop(); } shop.ParseFromMessage(message, ref offset); }
            // Reads the int written by Serialize and casts it straight to the enum.
            this.slot = (Model.ClanShop.SlotType)message.GetInt(offset++);
        }

        public Persistence.DatabaseObject ToDatabaseObject()
        {
            Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
            // The null flag is always written, so FromDatabaseObject can distinguish an explicit
            // null from a stored shop.
            dbObject.Set("shop_is_null", this.shop == null);
            if(this.shop != null) { dbObject.Set("shop", this.shop.ToDatabaseObject()); }
            dbObject.Set("slot", (int)this.slot);
            return dbObject;
        }

        public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
        {
            // A true flag clears shop. Otherwise an existing "shop" key fills a new or reused
            // ClanShop.
            if(dbObject.GetBool("shop_is_null") == true) { if(this.shop != null) { this.shop = null; } }
            else if(dbObject.Contains("shop")) { if(this.shop == null) { this.shop = new ClanShop(); } this.shop.FromDatabaseObject(dbObject.GetObject("shop")); }
            // 0 is the fallback for a missing "slot" key, and it casts to whichever SlotType
            // member has value 0, if any.
            this.slot = (Model.ClanShop.SlotType)dbObject.GetInt("slot", 0);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);
            if(this.shop != null) { this.shop.SerializeIntoStrDictionary(_dict, _prefix + "shop."); }
            // The enum is written as its integer text, for example "2", not as its member name.
            _dict.Add(_prefix + "slot", ((int)this.slot).ToString());
        }

        public static ClanShopActionBuy DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if(!_dict.ContainsKey(_prefix + "!")) { return null; }
            ClanShopActionBuy __item = new ClanShopActionBuy();
            __item.shop = ClanShop.DeserializeFromStrDictionary(_dict, _prefix + "shop.");
            // int.Parse reads back the integer text and throws FormatException if the text is not
            // a number.
            __item.slot = (Model.ClanShop.SlotType)int.Parse(_dict[_prefix + "slot"]);
            return __item;
        }

        public override bool Equals(object other)
        {
            ClanShopActionBuy value = other as ClanShopActionBuy;
            if(value == null) { return false; }
            return (this.shop == null || this.shop.Equals(value.shop))
                && (this.slot.Equals(value.slot)) 
                ? true : false;
        }

        public override int GetHashCode()
        {
            int __h = 13;
            unchecked
            {
            // A null shop contributes 0 to the running hash.
            __h = __h * 7 + (this.shop == null ? 0 : this.shop.GetHashCode());
            __h = __h * 7 + this.slot.GetHashCode();
            }
            return __h;
        }

        /// <summary>
        /// Same copy pattern as Clan.Copy, so a missing shop stays null in the copy.
        /// </summary>
        public ClanShopActionBuy Copy()
        {
            Message __tmpmessage = Message.Create("ClanShopActionBuy");
            this.Serialize(__tmpmessage);
            ClanShopActionBuy __tmpitem = new ClanShopActionBuy();
            uint __tmpoffset = 0;
            __tmpitem.ParseFromMessage(__tmpmessage, ref __tmpoffset);
            return __tmpitem;
        }
    }

    /// <summary>
    /// Holds currentWeek and the three strings slot_common, slot_rare and slot_epic. Each field
    /// takes one Message slot, so a ClanShop occupies four slots: currentWeek at its start offset
    /// and the strings in the next three.
    /// </summary>
    public class ClanShop : IMessage
    {
        public int currentWeek;
        public string slot_common = string.Empty;
        public string slot_rare = string.Empty;
        public string slot_epic = string.Empty;

        public ClanShop()
        {
        }

        /// <summary>
        /// The write order here must match ParseFromMessage, because nested use inside Clan and
        /// ClanShopActionBuy depends on exactly four slots.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(this.currentWeek);
            message.Add(this.slot_common);
            message.Add(this.slot_rare);
            message.Add(this.slot_epic);
        }

        public void ParseFromMessage(Message message)
        {
            uint _offset = 0;
            ParseFromMessage(message, ref _offset);
        }

        /// <summary>
        /// On return, offset has grown by exactly 4 from where it started.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.currentWeek = message.GetInt(offset++);
            this.slot_common = message.GetString(offset++);
            this.slot_rare = message.GetString(offset++);
            this.slot_epic = message.GetString(offset++);
        }

        public Persistence.DatabaseObject ToDatabaseObject()
        {
            Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
            dbObject.Set("currentWeek", this.currentWeek);
            dbObject.Set("slot_common", this.slot_common);
            dbObject.Set("slot_rare", this.slot_rare);
            dbObject.Set("slot_epic", this.slot_epic);
            return dbObject;
        }

        public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
        {
            // Missing keys fall back to 0 and string.Empty, the same values a new ClanShop starts
            // with.
            this.currentWeek = dbObject.GetInt("currentWeek", 0);
            this.slot_common = dbObject.GetString("slot_common", string.Empty);
            this.slot_rare = dbObject.GetString("slot_rare", string.Empty);
            this.slot_epic = dbObject.GetString("slot_epic", string.Empty);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);
            // currentWeek is written as decimal text, which DeserializeFromStrDictionary reads
            // back with int.Parse.
            _dict.Add(_prefix + "currentWeek", this.currentWeek.ToString());
            _dict.Add(_prefix + "slot_common", this.slot_common);
            _dict.Add(_prefix + "slot_rare", this.slot_rare);
            _dict.Add(_prefix + "slot_epic", this.slot_epic);
        }

        public static ClanShop DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // A missing "!" marker means no shop was written under this prefix, so null is
            // returned.
            if(!_dict.ContainsKey(_prefix + "!")) { return null; }
            ClanShop __item = new ClanShop();
            __item.currentWeek = int.Parse(_dict[_prefix + "currentWeek"]);
            __item.slot_common = _dict[_prefix + "slot_common"];
            __item.slot_rare = _dict[_prefix + "slot_rare"];
            __item.slot_epic = _dict[_prefix + "slot_epic"];
            return __item;
        }

        public override bool Equals(object other)
        {
            ClanShop value = other as ClanShop;
            if(value == null) { return false; }
            // The strings are compared with string.Equals, which is ordinal and case-sensitive.
            return (this.currentWeek.Equals(value.currentWeek))
                && (this.slot_common.Equals(value.slot_common))
                && (this.slot_rare.Equals(value.slot_rare))
                && (this.slot_epic.Equals(value.slot_epic)) 
                ? true : false;
        }

        public override int GetHashCode()
        {
            int __h = 13;
            unchecked
            {
            // Uses the same 13-and-7 fold as Clan, over the four fields in declaration order.
            __h = __h * 7 + this.currentWeek.GetHashCode();
            __h = __h * 7 + this.slot_common.GetHashCode();
            __h = __h * 7 + this.slot_rare.GetHashCode();
            __h = __h * 7 + this.slot_epic.GetHashCode();
            }
            return __h;
        }

        public ClanShop Copy()
        {
            // Four slots are written and read back into a new ClanShop.
            Message __tmpmessage = Message.Create("ClanShop");
            this.Serialize(__tmpmessage);
            ClanShop __tmpitem = new ClanShop();
            uint __tmpoffset = 0;
            __tmpitem.ParseFromMessage(__tmpmessage, ref __tmpoffset);
            return __tmpitem;
        }
    }

    /// <summary>
    /// Holds currentWeek and three integer counters, bought_common, bought_rare and bought_epic.
    /// Nothing in this class links them to ClanShop's slot strings.
    /// </summary>
    public class ClanShopping : IMessage
    {
        public int currentWeek;
        public int bought_common;
        public int bought_rare;
        public int bought_epic;

        public ClanShopping()
        {
        }

        /// <summary>
        /// Four int slots, written in the order ParseFromMessage reads them.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(this.currentWeek);
            message.Add(this.bought_common);
            message.Add(this.bought_rare);
            message.Add(this.bought_epic);
        }

        public void ParseFromMessage(Message message)
        {
            uint _offset = 0;
            ParseFromMessage(message, ref _offset);
        }

        /// <summary>
        /// On return, offset has grown by exactly 4.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.currentWeek = message.GetInt(offset++);
            this.bought_common = message.GetInt(offset++);
            this.bought_rare = message.GetInt(offset++);
            this.bought_epic = message.GetInt(offset++);
        }

        public Persistence.DatabaseObject ToDatabaseObject()
        {
            Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
            dbObject.Set("currentWeek", this.currentWeek);
            dbObject.Set("bought_common", this.bought_common);
            dbObject.Set("bought_rare", this.bought_rare);
            dbObject.Set("bought_epic", this.bought_epic);
            return dbObject;
        }

        public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
        {
            // Each missing key falls back to 0, matching the default value of an int field.
            this.currentWeek = dbObject.GetInt("currentWeek", 0);
            this.bought_common = dbObject.GetInt("bought_common", 0);
            this.bought_rare = dbObject.GetInt("bought_rare", 0);
            this.bought_epic = dbObject.GetInt("bought_epic", 0);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);
            // Each counter is written as decimal text under its own key below the prefix.
            _dict.Add(_prefix + "currentWeek", this.currentWeek.ToString());
            _dict.Add(_prefix + "bought_common", this.bought_common.ToString());
            _dict.Add(_prefix + "bought_rare", this.bought_rare.ToString());
            _dict.Add(_prefix + "bought_epic", this.bought_epic.ToString());
        }

        public static ClanShopping DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // A missing "!" marker returns null. Otherwise all four keys must exist and parse as
            // integers.
            if(!_dict.ContainsKey(_prefix + "!")) { return null; }
            ClanShopping __item = new ClanShopping();
            __item.currentWeek = int.Parse(_dict[_prefix + "currentWeek"]);
            __item.bought_common = int.Parse(_dict[_prefix + "bought_common"]);
            __item.bought_rare = int.Parse(_dict[_prefix + "bought_rare"]);
            __item.bought_epic = int.Parse(_dict[_prefix + "bought_epic"]);
            return __item;
        }

        public override bool Equals(object other)
        {
            ClanShopping value = other as ClanShopping;
            if(value == null) { return false; }
            return (this.currentWeek.Equals(value.currentWeek))
                && (this.bought_common.Equals(value.bought_common))
                && (this.bought_rare.Equals(value.bought_rare))
                && (this.bought_epic.Equals(value.bought_epic)) 
                ? true : false;
        }

        /// <summary>
        /// Int32.GetHashCode returns the value itself, so the fields add in directly. For a new
        /// ClanShopping with all zeros, the value goes 13, 91, 637, 4459, 31213. With currentWeek 1
        /// and the rest 0, it goes 13, 92, 644, 4508, 31556.
        /// </summary>
        public override int GetHashCode()
        {
            int __h = 13;
            unchecked
            {
            __h = __h * 7 + this.currentWeek.GetHashCode();
            __h = __h * 7 + this.bought_common.GetHashCode();
            __h = __h * 7 + this.bought_rare.GetHashCode();
            __h = __h * 7 + this.bought_epic.GetHashCode();
            }
            return __h;
        }

        public ClanShopping Copy()
        {
            // Four int slots are written and parsed back into a new ClanShopping.
            Message __tmpmessage = Message.Create("ClanShopping");
            this.Serialize(__tmpmessage);
            ClanShopping __tmpitem = new ClanShopping();
            uint __tmpoffset = 0;
            __tmpitem.ParseFromMessage(__tmpmessage, ref __tmpoffset);
            return __tmpitem;
        }
    }
}
