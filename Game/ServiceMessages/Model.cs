using System;
using System.Linq;
using System.Collections.Generic;
using InGame.Utils;

namespace ServiceMessages {
    /// <summary>
    /// A list of GiftStatus entries that round-trips through a network message, a database object
    /// and a flat string dictionary.
    /// </summary>
    public class GiftStatusList : IMessage
    {
        /// <summary>
        /// List of statuses of sent gifts
        /// </summary>
        public System.Collections.Generic.List<GiftStatus> giftStatus = new System.Collections.Generic.List<GiftStatus>();


        /// <summary>
        /// Constructor
        /// </summary>
        public GiftStatusList()
        {
        }

        /// <summary>
        /// Serialize the message to a ByteString
        /// </summary>
        /// <param name="message">Message in which to serialize</param>
        public void Serialize(Message message)
        {
            // A null list is written as a count of 0 with no elements after it. The reader then
            // gets an empty list back, not null.
            message.Add((giftStatus == null ? 0 : giftStatus.Count()));
            if (giftStatus != null)
            {
                foreach (var o in giftStatus)
                {
                    o.Serialize(message);
                }
            }
        }

        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }


        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            {
                // The first value is the element count, and each element then consumes its own run
                // of values. The offset is passed by ref so the caller continues right after the
                // last element.
                int count = message.GetInt(offset++);
                if (giftStatus == null)
                {
                    giftStatus = new System.Collections.Generic.List<GiftStatus>();
                }
                else
                {
                    giftStatus.Clear();
                }
                // The clear just above leaves the list empty, so every element is parsed into a
                // newly created GiftStatus.
                for (uint i = 0; i < count; ++i) {
                    GiftStatus inst = null;
                    if (giftStatus.Count > i) {
                        inst = giftStatus[(int)i];
                    }
                    else {
                        inst = new GiftStatus();
                        giftStatus.Add(inst);
                    }
                    inst.ParseFromMessage(message, ref offset);
                }
            }
        }

        /// <summary>
        /// Each element becomes a nested object inside a "giftStatus" database array, kept in list
        /// order.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject() {
            Persistence.DatabaseObject obj = new Persistence.DatabaseObject();
            Persistence.DatabaseArray sub_giftStatus = new Persistence.DatabaseArray();
            giftStatus.ForEach(o => sub_giftStatus.Add(o.ToDatabaseObject()));
            obj.Set("giftStatus", sub_giftStatus);
            return obj;
        }
        /// <summary>
        /// Loaded entries are added to whatever giftStatus already holds; the list is not cleared
        /// first. A record with no "giftStatus" array leaves the list unchanged.
        /// </summary>
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            Persistence.DatabaseArray _giftStatus = dbObject.GetArray("giftStatus");
            if (_giftStatus != null)
            {
                for (int i=0; i < _giftStatus.Count(); i++)
                {
                    GiftStatus _tmp = new GiftStatus();
                    _tmp.FromDatabaseObject(_giftStatus.GetObject(i));
                    giftStatus.Add(_tmp);
                }
            }
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            // The "!" key carries a null value and only marks that an object exists under this
            // prefix. DeserializeFromStrDictionary returns null when the key is absent.
            // Dictionary.Add throws if the same prefix is written twice into one dictionary.
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "giftStatus@n", giftStatus.Count.ToString());
            for (int i = 0; i < giftStatus.Count; i++)
            {
                GiftStatus _subObj = giftStatus[i];
                // Null entries write no keys, but the count still includes them. Reading back
                // produces null at that index, because the element's "!" marker is missing.
                if (_subObj != null)
                {
                    _subObj.SerializeIntoStrDictionary(_dict, _prefix + "giftStatus@" + i.ToString() + ".");
                }
            }
        }

        public static GiftStatusList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            GiftStatusList _ret = new GiftStatusList();
            // int.Parse throws if the "@n" key is missing or not numeric. The dictionary indexer
            // throws KeyNotFoundException if the key is absent.
            int subObjCount = int.Parse(_dict[_prefix + "giftStatus@n"]);
            _ret.giftStatus = new System.Collections.Generic.List<GiftStatus>();
            for (int i = 0; i < subObjCount; i++)
            {
                _ret.giftStatus.Add(GiftStatus.DeserializeFromStrDictionary(_dict, _prefix + "giftStatus@" + i.ToString() + "."));
            }
            return _ret;
        }

        /// <summary>
        /// Overrides Object.Equals
        /// </summary>
        /// <param name="other">object to compare too</param>
        /// <returns>Returns true if <pararef name="other"/> is equivalent to this instance.</returns>
        public override bool Equals(object other)
        {
            GiftStatusList o = other as GiftStatusList;
            if (o == null)
            {
                return false;
            }
            // SequenceEqual compares element by element in order, using each element's Equals, so
            // two lists holding the same gifts in a different order are not equal.
            return giftStatus.SequenceEqual(o.giftStatus);
        }

        /// <summary>
        /// Overrides Object.GetHashCode
        /// </summary>
        /// <returns>The hash code for this instance</returns>
        public override int GetHashCode()
        {
            // The hash starts at 13 and multiplies by 7 for each field. With one field the result
            // is 13*7 + the hash of the list's items, which is 91 + h.
            int hash = 13;
            hash = (hash * 7) + giftStatus.ItemsHash();
            return hash;
        }

        /// <summary>
        /// Serialize this instance, then create a new instance from the serialized instance
        /// </summary>
        /// <returns>New instance of this</returns>
        public GiftStatusList Copy()
        {
            // The copy is a deep copy made by writing every field into a fresh message and parsing
            // it back. Anything that Serialize does not write is therefore not copied.
            Message message = Message.Create("GiftStatusList");
            Serialize(message);
            GiftStatusList ret = new GiftStatusList();
            uint offset = 0;
            ret.ParseFromMessage(message, ref offset);
            return ret;
        }

    }

    /// <summary>
    /// Status of a sent gift
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{user_id}")]
    public class Gift : IMessage
    {
        /// <summary>
        /// User id of recipient
        /// </summary>
        public string user_id = string.Empty;

        /// <summary>
        /// Token of the gift
        /// </summary>
        public Token token = null;


        /// <summary>
        /// Constructor
        /// </summary>
        public Gift()
        {
        }

        /// <summary>
        /// Serialize the message to a ByteString
        /// </summary>
        /// <param name="message">Message in which to serialize</param>
        public void Serialize(Message message)
        {
            message.Add(user_id);
            // A boolean flag comes before the optional token so the reader knows whether token
            // values follow. Without the flag, the next value would be misread as token data.
            if (token != null)
            {
                message.Add(true);
                token.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
        }

        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }


        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            user_id = message.GetString(offset++);
            // When the flag is false, the existing token is left untouched rather than set to
            // null, so parsing into a reused instance can keep an earlier token.
            if (message.GetBoolean(offset++)) {
                if (token == null) {
                    token = new Token();
                }
                token.ParseFromMessage(message, ref offset);
            }
        }

        public Persistence.DatabaseObject ToDatabaseObject() {
            Persistence.DatabaseObject obj = new Persistence.DatabaseObject();
            obj.Set("user_id", user_id);
            // The explicit null flag lets FromDatabaseObject tell a stored null token apart from a
            // record that never had the field.
            obj.Set("token_is_null", token == null);
            if (token != null) {
                obj.Set("token", token.ToDatabaseObject());
            }            
            return obj;
        }
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            user_id = dbObject.GetString("user_id", string.Empty);
            // A true flag clears the token. A record with neither the flag nor a "token" object
            // leaves the current token as it is.
            if (dbObject.GetBool("token_is_null") == true)
            {
                if (token != null)
                {
                    token = null;
                }
            }
            else if (dbObject.Contains("token")) {
                if (token == null)
                {
                    token = new Token();
                }
                token.FromDatabaseObject(dbObject.GetObject("token"));                        
            }
        }

        /// <summary>
        /// With the prefix "g.", this writes "g.!", "g.user_id" and then the token's keys under
        /// "g.token.".
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "user_id", user_id);
            // A null token writes no keys. Deserializing then finds no "token.!" marker and yields
            // a null token.
            if (token != null)
            {
                token.SerializeIntoStrDictionary(_dict, _prefix + "token.");
            }
        }

        public static Gift DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            Gift _ret = new Gift();
            // The indexer throws KeyNotFoundException if "user_id" is absent for a prefix that
            // does have the "!" marker.
            _ret.user_id = _dict[_prefix + "user_id"];
            // Token.DeserializeFromStrDictionary returns null when no "token.!" marker exists
            // under this prefix. That is how a null token round-trips.
            _ret.token = Token.DeserializeFromStrDictionary(_dict, _prefix + "token.");
            return _ret;
        }

        /// <summary>
        /// Overrides Object.Equals
        /// </summary>
        /// <param name="other">object to compare too</param>
        /// <returns>Returns true if <pararef name="other"/> is equivalent to this instance.</returns>
        public override bool Equals(object other)
        {
            Gift o = other as Gift;
            if (o == null)
            {
                return false;
            }
            // user_id must not be null, or Equals throws. The field starts as string.Empty, and
            // FromDatabaseObject defaults it to empty.
            return user_id.Equals(o.user_id) && object.Equals(token, o.token);
        }

        /// <summary>
        /// Overrides Object.GetHashCode
        /// </summary>
        /// <returns>The hash code for this instance</returns>
        public override int GetHashCode()
        {
            // For example, a null token adds 0, giving (13*7 + user_id hash)*7 + 0.
            int hash = 13;
            hash = (hash * 7) + user_id.GetHashCode();
            hash = (hash * 7) + (token == null ? 0 : token.GetHashCode());
            return hash;
        }

        /// <summary>
        /// Serialize this instance, then create a new instance from the serialized instance
        /// </summary>
        /// <returns>New instance of this</returns>
        public Gift Copy()
        {
            // The copy is built by a serialize-then-parse round trip through a new message, so
            // nested token data is duplicated rather than shared.
            Message message = Message.Create("Gift");
            Serialize(message);
            Gift ret = new Gift();
            uint offset = 0;
            ret.ParseFromMessage(message, ref offset);
            return ret;
        }

    }

    /// <summary>
    /// Received gift
    /// </summary>
    public class GiftReceived : IMessage
    {
        /// <summary>
        /// Profile of the gift sender
        /// </summary>
        public PublicProfile profile = null;

        /// <summary>
        /// Token in the gift
        /// </summary>
        public Token token = null;


        /// <summary>
        /// Constructor
        /// </summary>
        public GiftReceived()
        {
        }

        /// <summary>
        /// Serialize the message to a ByteString
        /// </summary>
        /// <param name="message">Message in which to serialize</param>
        public void Serialize(Message message)
        {
            if (profile != null)
            {
                message.Add(true);
                profile.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (token != null)
            {
                message.Add(true);
                token.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
        }

        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }


        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // Each optional field is preceded by a presence flag. A false flag leaves the current
            // field value in place.
            if (message.GetBoolean(offset++)) {
                if (profile == null) {
                    profile = new PublicProfile();
                }
                profile.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++)) {
                if (token == null) {
                    token = new Token();
                }
                token.ParseFromMessage(message, ref offset);
            }
        }

        /// <summary>
        /// An "_is_null" flag is stored for each optional field so that a null can be restored
        /// exactly.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject() {
            Persistence.DatabaseObject obj = new Persistence.DatabaseObject();
            obj.Set("profile_is_null", profile == null);
            if (profile != null) {
                obj.Set("profile", profile.ToDatabaseObject());
            }
            obj.Set("token_is_null", token == null);
            if (token != null) {
                obj.Set("token", token.ToDatabaseObject());
            }            
            return obj;
        }
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            // For each optional field, a true "_is_null" flag sets it to null, a stored object is
            // loaded into it, and when neither is present the existing value is kept.
            if (dbObject.GetBool("profile_is_null") == true)
            {
                if (profile != null)
                {
                    profile = null;
                }
            }
            else if (dbObject.Contains("profile")) {
                if (profile == null)
                {
                    profile = new PublicProfile();
                }
                profile.FromDatabaseObject(dbObject.GetObject("profile"));                        
            }
            if (dbObject.GetBool("token_is_null") == true)
            {
                if (token != null)
                {
                    token = null;
                }
            }
            else if (dbObject.Contains("token")) {
                if (token == null)
                {
                    token = new Token();
                }
                token.FromDatabaseObject(dbObject.GetObject("token"));                        
            }
        }

        /// <summary>
        /// Only the "!" marker is always written. Nested objects add their keys only when they are
        /// non-null.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add(_prefix + "!", null);
            if (profile != null)
            {
                profile.SerializeIntoStrDictionary(_dict, _prefix + "profile.");
            }
            if (token != null)
            {
                token.SerializeIntoStrDictionary(_dict, _prefix + "token.");
            }
        }

        public static GiftReceived DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            GiftReceived _ret = new GiftReceived();
            // Each nested object comes back as null when its "!" marker under the sub-prefix is
            // missing.
            _ret.profile = PublicProfile.DeserializeFromStrDictionary(_dict, _prefix + "profile.");
            _ret.token = Token.DeserializeFromStrDictionary(_dict, _prefix + "token.");
            return _ret;
        }

        /// <summary>
        /// Overrides Object.Equals
        /// </summary>
        /// <param name="other">object to compare too</param>
        /// <returns>Returns true if <pararef name="other"/> is equivalent to this instance.</returns>
        public override bool Equals(object other)
        {
            GiftReceived o = other as GiftReceived;
            if (o == null)
            {
                return false;
            }
            return object.Equals(profile, o.profile) && object.Equals(token, o.token);
        }

        /// <summary>
        /// Overrides Object.GetHashCode
        /// </summary>
        /// <returns>The hash code for this instance</returns>
        public override int GetHashCode()
        {
            // Null nested objects add 0 at their step. Each field is folded in as hash*7 +
            // fieldHash, starting from 13.
            int hash = 13;
            hash = (hash * 7) + (profile == null ? 0 : profile.GetHashCode());
            hash = (hash * 7) + (token == null ? 0 : token.GetHashCode());
            return hash;
        }

        /// <summary>
        /// Serialize this instance, then create a new instance from the serialized instance
        /// </summary>
        /// <returns>New instance of this</returns>
        public GiftReceived Copy()
        {
            // The round trip through a message duplicates profile and token, so the copy shares no
            // nested objects with the original.
            Message message = Message.Create("GiftReceived");
            Serialize(message);
            GiftReceived ret = new GiftReceived();
            uint offset = 0;
            ret.ParseFromMessage(message, ref offset);
            return ret;
        }

    }

    /// <summary>
    /// A list of received gifts with the same network, database and string-dictionary round trips
    /// as the list above.
    /// </summary>
    public class GiftReceivedList : IMessage
    {
        public System.Collections.Generic.List<GiftReceived> gifts = new System.Collections.Generic.List<GiftReceived>();


        /// <summary>
        /// Constructor
        /// </summary>
        public GiftReceivedList()
        {
        }

        /// <summary>
        /// Serialize the message to a ByteString
        /// </summary>
        /// <param name="message">Message in which to serialize</param>
        public void Serialize(Message message)
        {
            // A null list is written as a count of 0, so it comes back from parsing as an empty
            // list.
            message.Add((gifts == null ? 0 : gifts.Count()));
            if (gifts != null)
            {
                foreach (var o in gifts)
                {
                    o.Serialize(message);
                }
            }
        }

        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }


        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            {
                // The first value is the element count, followed by each gift's values in order.
                // The shared offset leaves the caller positioned just past the last gift.
                int count = message.GetInt(offset++);
                if (gifts == null)
                {
                    gifts = new System.Collections.Generic.List<GiftReceived>();
                }
                else
                {
                    gifts.Clear();
                }
                // The clear just above leaves the list empty, so every element is parsed into a
                // newly created GiftReceived.
                for (uint i = 0; i < count; ++i) {
                    GiftReceived inst = null;
                    if (gifts.Count > i) {
                        inst = gifts[(int)i];
                    }
                    else {
                        inst = new GiftReceived();
                        gifts.Add(inst);
                    }
                    inst.ParseFromMessage(message, ref offset);
                }
            }
        }

        /// <summary>
        /// Each gift becomes a nested object in the "gifts" array, kept in list order.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject() {
            Persistence.DatabaseObject obj = new Persistence.DatabaseObject();
            Persistence.DatabaseArray sub_gifts = new Persistence.DatabaseArray();
            gifts.ForEach(o => sub_gifts.Add(o.ToDatabaseObject()));
            obj.Set("gifts", sub_gifts);
            return obj;
        }
        /// <summary>
        /// Loaded entries are appended to the current gifts list without clearing it. A record
        /// without a "gifts" array leaves the list as it was.
        /// </summary>
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            Persistence.DatabaseArray _gifts = dbObject.GetArray("gifts");
            if (_gifts != null)
            {
                for (int i=0; i < _gifts.Count(); i++)
                {
                    GiftReceived _tmp = new GiftReceived();
                    _tmp.FromDatabaseObject(_gifts.GetObject(i));
                    gifts.Add(_tmp);
                }
            }
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "gifts@n", gifts.Count.ToString());
            // Null entries are skipped, but they still count toward "gifts@n". They read back as
            // null, since the element has no "!" marker.
            for (int i = 0; i < gifts.Count; i++)
            {
                GiftReceived _subObj = gifts[i];
                if (_subObj != null)
                {
                    _subObj.SerializeIntoStrDictionary(_dict, _prefix + "gifts@" + i.ToString() + ".");
                }
            }
        }

        public static GiftReceivedList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            GiftReceivedList _ret = new GiftReceivedList();
            // int.Parse throws on a missing or non-numeric count. The indexer throws
            // KeyNotFoundException if the "gifts@n" key is absent.
            int subObjCount = int.Parse(_dict[_prefix + "gifts@n"]);
            _ret.gifts = new System.Collections.Generic.List<GiftReceived>();
            for (int i = 0; i < subObjCount; i++)
            {
                _ret.gifts.Add(GiftReceived.DeserializeFromStrDictionary(_dict, _prefix + "gifts@" + i.ToString() + "."));
            }
            return _ret;
        }

        /// <summary>
        /// Overrides Object.Equals
        /// </summary>
        /// <param name="other">object to compare too</param>
        /// <returns>Returns true if <pararef name="other"/> is equivalent to this instance.</returns>
        public override bool Equals(object other)
        {
            GiftReceivedList o = other as GiftReceivedList;
            if (o == null)
            {
                return false;
            }
            // Elements are compared pairwise in order using GiftReceived.Equals.
            return gifts.SequenceEqual(o.gifts);
        }

        /// <summary>
        /// Overrides Object.GetHashCode
        /// </summary>
        /// <returns>The hash code for this instance</returns>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + gifts.ItemsHash();
            return hash;
        }

        /// <summary>
        /// Serialize this instance, then create a new instance from the serialized instance
        /// </summary>
        /// <returns>New instance of this</returns>
        public GiftReceivedList Copy()
        {
            Message message = Message.Create("GiftReceivedList");
            Serialize(message);
            GiftReceivedList ret = new GiftReceivedList();
            uint offset = 0;
            ret.ParseFromMessage(message, ref offset);
            return ret;
        }

    }

    /// <summary>
    /// Account statistics as seen by other players
    /// </summary>
    public class AccountSummary : IMessage
    {
        /// <summary>
        /// Public portion of the account properties
        /// </summary>
        public PublicProfile pub = null;

        /// <summary>
        /// Gem count
        /// </summary>
        public int gems = 0;

        /// <summary>
        /// Time of the last change
        /// </summary>
        public System.DateTime timestamp = System.DateTime.UtcNow;


        /// <summary>
        /// Constructor
        /// </summary>
        public AccountSummary()
        {
        }

        /// <summary>
        /// Serialize the message to a ByteString
        /// </summary>
        /// <param name="message">Message in which to serialize</param>
        public void Serialize(Message message)
        {
            if (pub != null)
            {
                message.Add(true);
                pub.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            message.Add(gems);
            // The timestamp travels as a Common.StringDate string. It has to be parsed with the
            // matching Common.StringDate.DateTime call in ParseFromMessage.
            message.Add(Common.StringDate.String(timestamp));
        }

        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }


        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // A false flag leaves pub as it was. The offset still moves past the flag, so gems and
            // timestamp are read from the right positions.
            if (message.GetBoolean(offset++)) {
                if (pub == null) {
                    pub = new PublicProfile();
                }
                pub.ParseFromMessage(message, ref offset);
            }
            gems = message.GetInt(offset++);
            // This reads the string written by Common.StringDate.String in Serialize and turns it
            // back into a DateTime.
            timestamp = Common.StringDate.DateTime(message.GetString(offset++));
        }

        /// <summary>
        /// The timestamp is stored as a native database date here, while the message and the
        /// dictionary carry it as a string.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject() {
            Persistence.DatabaseObject obj = new Persistence.DatabaseObject();
            obj.Set("pub_is_null", pub == null);
            if (pub != null) {
                obj.Set("pub", pub.ToDatabaseObject());
            }
            obj.Set("gems", gems);
            obj.Set("timestamp", timestamp);
            return obj;
        }
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            // A true "pub_is_null" sets pub to null. If pub is neither flagged null nor stored,
            // the current value is kept.
            if (dbObject.GetBool("pub_is_null") == true)
            {
                if (pub != null)
                {
                    pub = null;
                }
            }
            else if (dbObject.Contains("pub")) {
                if (pub == null)
                {
                    pub = new PublicProfile();
                }
                pub.FromDatabaseObject(dbObject.GetObject("pub"));                        
            }
            // A missing "gems" field becomes 0, and a missing "timestamp" becomes the current UTC
            // time at load.
            gems = dbObject.GetInt("gems", 0);
            timestamp = dbObject.GetDateTime("timestamp", System.DateTime.UtcNow);
        }

        /// <summary>
        /// Dates use Common.StringDate here, the same text format as the network message.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add(_prefix + "!", null);
            if (pub != null)
            {
                pub.SerializeIntoStrDictionary(_dict, _prefix + "pub.");
            }
            _dict.Add(_prefix + "gems", gems.ToString());
            _dict.Add(_prefix + "timestamp", Common.StringDate.String(timestamp));
        }

        public static AccountSummary DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            AccountSummary _ret = new AccountSummary();
            // A missing "pub.!" marker yields a null pub.
            _ret.pub = PublicProfile.DeserializeFromStrDictionary(_dict, _prefix + "pub.");
            // int.Parse throws if the value is missing or not an integer.
            _ret.gems = int.Parse(_dict[_prefix + "gems"]);
            _ret.timestamp = Common.StringDate.DateTime(_dict[_prefix + "timestamp"]);
            return _ret;
        }

        /// <summary>
        /// Overrides Object.Equals
        /// </summary>
        /// <param name="other">object to compare too</param>
        /// <returns>Returns true if <pararef name="other"/> is equivalent to this instance.</returns>
        public override bool Equals(object other)
        {
            AccountSummary o = other as AccountSummary;
            if (o == null)
            {
                return false;
            }
            return object.Equals(pub, o.pub) && gems.Equals(o.gems) && timestamp.Equals(o.timestamp);
        }

        /// <summary>
        /// Overrides Object.GetHashCode
        /// </summary>
        /// <returns>The hash code for this instance</returns>
        public override int GetHashCode()
        {
            // The fields are folded in the same order as Equals compares them: pub, gems,
            // timestamp.
            int hash = 13;
            hash = (hash * 7) + (pub == null ? 0 : pub.GetHashCode());
            hash = (hash * 7) + gems.GetHashCode();
            hash = (hash * 7) + timestamp.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Serialize this instance, then create a new instance from the serialized instance
        /// </summary>
        /// <returns>New instance of this</returns>
        public AccountSummary Copy()
        {
            // The timestamp passes through its string form during the copy, so any precision the
            // string drops is lost in the copy.
            Message message = Message.Create("AccountSummary");
            Serialize(message);
            AccountSummary ret = new AccountSummary();
            uint offset = 0;
            ret.ParseFromMessage(message, ref offset);
            return ret;
        }

    }

    /// <summary>
    /// Account contribution to Hunter clan score
    /// </summary>
    public class AccumulatedScore : IMessage
    {
        /// <summary>
        /// Accumulated Score
        /// </summary>
        public int score = 0;

        /// <summary>
        /// Last open box
        /// </summary>
        public int last_box = 0;

        /// <summary>
        /// Start of the new period
        /// </summary>
        public System.DateTime started = System.DateTime.UtcNow;


        /// <summary>
        /// Constructor
        /// </summary>
        public AccumulatedScore()
        {
        }

        /// <summary>
        /// Serialize the message to a ByteString
        /// </summary>
        /// <param name="message">Message in which to serialize</param>
        public void Serialize(Message message)
        {
            message.Add(score);
            // The field order here is score, started, last_box, while the fields are declared as
            // score, last_box, started. ParseFromMessage must read in this same order, because
            // positions in the message are the only thing that identifies a field.
            message.Add(Common.StringDate.String(started));
            message.Add(last_box);
        }

        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }


        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            score = message.GetInt(offset++);
            started = Common.StringDate.DateTime(message.GetString(offset++));
            last_box = message.GetInt(offset++);
        }

        /// <summary>
        /// started is stored as a database date, while the message and string forms use the
        /// Common.StringDate text.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject() {
            Persistence.DatabaseObject obj = new Persistence.DatabaseObject();
            obj.Set("score", score);
            obj.Set("started", started);
            obj.Set("last_box", last_box);
            return obj;
        }
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            // Missing fields fall back to a score of 0, a last_box of 0 and a start time of the
            // current UTC time. A record with no "started" value therefore begins its period at
            // load time.
            score = dbObject.GetInt("score", 0);
            started = dbObject.GetDateTime("started", System.DateTime.UtcNow);
            last_box = dbObject.GetInt("last_box", 0);
        }

        /// <summary>
        /// Keys are the prefix plus the field name. Under the prefix "s.", score is stored at
        /// "s.score".
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "score", score.ToString());
            _dict.Add(_prefix + "started", Common.StringDate.String(started));
            _dict.Add(_prefix + "last_box", last_box.ToString());
        }

        public static AccumulatedScore DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            AccumulatedScore _ret = new AccumulatedScore();
            _ret.score = int.Parse(_dict[_prefix + "score"]);
            _ret.started = Common.StringDate.DateTime(_dict[_prefix + "started"]);
            _ret.last_box = int.Parse(_dict[_prefix + "last_box"]);
            return _ret;
        }

        /// <summary>
        /// Overrides Object.Equals
        /// </summary>
        /// <param name="other">object to compare too</param>
        /// <returns>Returns true if <pararef name="other"/> is equivalent to this instance.</returns>
        public override bool Equals(object other)
        {
            AccumulatedScore o = other as AccumulatedScore;
            if (o == null)
            {
                return false;
            }
            return score.Equals(o.score) && started.Equals(o.started) && last_box.Equals(o.last_box);
        }

        /// <summary>
        /// Overrides Object.GetHashCode
        /// </summary>
        /// <returns>The hash code for this instance</returns>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + score.GetHashCode();
            hash = (hash * 7) + started.GetHashCode();
            hash = (hash * 7) + last_box.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Serialize this instance, then create a new instance from the serialized instance
        /// </summary>
        /// <returns>New instance of this</returns>
        public AccumulatedScore Copy()
        {
            // The fields pass through Common.StringDate during the round trip, so the copied
            // started value is whatever that string conversion reproduces.
            Message message = Message.Create("AccumulatedScore ");
            Serialize(message);
            AccumulatedScore ret = new AccumulatedScore();
            uint offset = 0;
            ret.ParseFromMessage(message, ref offset);
            return ret;
        }

    }

    /// <summary>
    /// State of SKULL clan box
    /// </summary>
    public class SkullBox : IMessage
    {
        /// <summary>
        /// Count of collected skulls
        /// </summary>
        public int skulls = 0;

        /// <summary>
        /// Time of the expiration
        /// </summary>
        public System.DateTime expiration = System.DateTime.UtcNow;

        /// <summary>
        /// Skull box ID
        /// </summary>
        public int box_collected = 0;


        /// <summary>
        /// Constructor
        /// </summary>
        public SkullBox()
        {
        }

        /// <summary>
        /// Serialize the message to a ByteString
        /// </summary>
        /// <param name="message">Message in which to serialize</param>
        public void Serialize(Message message)
        {
            // The wire order is skulls, expiration, box_collected, and it must match
            // ParseFromMessage exactly. Dates travel as strings made by Common.StringDate, not as
            // native date values.
            message.Add(skulls);
            message.Add(Common.StringDate.String(expiration));
            message.Add(box_collected);
        }

        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }


        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            skulls = message.GetInt(offset++);
            expiration = Common.StringDate.DateTime(message.GetString(offset++));
            box_collected = message.GetInt(offset++);
        }

        /// <summary>
        /// expiration is stored as a database date, while the network message carries it as a
        /// string.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject() {
            Persistence.DatabaseObject obj = new Persistence.DatabaseObject();
            obj.Set("skulls", skulls);
            obj.Set("expiration", expiration);
            obj.Set("box_collected", box_collected);
            return obj;
        }
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            // A missing field falls back to 0 skulls, a box_collected of 0 and an expiration of
            // the current UTC time. A record without "expiration" therefore reads as expiring at
            // the moment it is loaded.
            skulls = dbObject.GetInt("skulls", 0);
            expiration = dbObject.GetDateTime("expiration", System.DateTime.UtcNow);
            box_collected = dbObject.GetInt("box_collected", 0);
        }

        /// <summary>
        /// Integers are written with ToString and read back with int.Parse, so both sides use the
        /// current culture's number format.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "skulls", skulls.ToString());
            _dict.Add(_prefix + "expiration", Common.StringDate.String(expiration));
            _dict.Add(_prefix + "box_collected", box_collected.ToString());
        }

        public static SkullBox DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            SkullBox _ret = new SkullBox();
            _ret.skulls = int.Parse(_dict[_prefix + "skulls"]);
            _ret.expiration = Common.StringDate.DateTime(_dict[_prefix + "expiration"]);
            _ret.box_collected = int.Parse(_dict[_prefix + "box_collected"]);
            return _ret;
        }

        /// <summary>
        /// Overrides Object.Equals
        /// </summary>
        /// <param name="other">object to compare too</param>
        /// <returns>Returns true if <pararef name="other"/> is equivalent to this instance.</returns>
        public override bool Equals(object other)
        {
            SkullBox o = other as SkullBox;
            if (o == null)
            {
                return false;
            }
            return skulls.Equals(o.skulls) && expiration.Equals(o.expiration) && box_collected.Equals(o.box_collected);
        }

        /// <summary>
        /// Overrides Object.GetHashCode
        /// </summary>
        /// <returns>The hash code for this instance</returns>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + skulls.GetHashCode();
            hash = (hash * 7) + expiration.GetHashCode();
            hash = (hash * 7) + box_collected.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Serialize this instance, then create a new instance from the serialized instance
        /// </summary>
        /// <returns>New instance of this</returns>
        public SkullBox Copy()
        {
            // The expiration round-trips through a Common.StringDate string, so the copy holds the
            // date as that string conversion restores it.
            Message message = Message.Create("SkullBox");
            Serialize(message);
            SkullBox ret = new SkullBox();
            uint offset = 0;
            ret.ParseFromMessage(message, ref offset);
            return ret;
        }

    }

    /// <summary>
    /// Chat message
    /// </summary>
    public class ChatMessage : IMessage
    {
        /// <summary>
        /// Chat Message type
        /// </summary>
        public Model.Clans.ChatMessageType type;

        /// <summary>
        /// Timestamp when the message was created
        /// </summary>
        public string timestamp = string.Empty;

        /// <summary>
        /// Id of the user who wrote this message
        /// </summary>
        public string userId = string.Empty;

        /// <summary>
        /// Name of the user who wrote this message
        /// </summary>
        public string username = string.Empty;

        /// <summary>
        /// Message text
        /// </summary>
        public string text = string.Empty;


        /// <summary>
        /// Constructor
        /// </summary>
        public ChatMessage()
        {
        }

        /// <summary>
        /// Serialize the message to a ByteString
        /// </summary>
        /// <param name="message">Message in which to serialize</param>
        public void Serialize(Message message)
        {
            message.Add(timestamp);
            message.Add(userId);
            message.Add(username);
            message.Add(text);
            // The type goes last on the wire even though it is declared first. It is sent as its
            // integer value, so renumbering the enum members changes what existing messages and
            // stored records decode to.
            message.Add((int)type);
        }

        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }


        /// <summary>
        /// Parse the message from the byte array
        /// </summary>
        /// <param name="message">The Byte Buffer</param>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            timestamp = message.GetString(offset++);
            userId = message.GetString(offset++);
            username = message.GetString(offset++);
            text = message.GetString(offset++);
            // Any integer is accepted and cast to the enum, so the result may be a value that no
            // named member has.
            type = (Model.Clans.ChatMessageType)message.GetInt(offset++);
        }

        /// <summary>
        /// The type is stored as its integer value, which ties saved records to the current enum
        /// numbering.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject() {
            Persistence.DatabaseObject obj = new Persistence.DatabaseObject();
            obj.Set("timestamp", timestamp);
            obj.Set("userId", userId);
            obj.Set("username", username);
            obj.Set("text", text);
            obj.Set("type", (int)type);
            return obj;
        }
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
            timestamp = dbObject.GetString("timestamp", string.Empty);
            userId = dbObject.GetString("userId", string.Empty);
            username = dbObject.GetString("username", string.Empty);
            text = dbObject.GetString("text", string.Empty);
            // A record without "type" decodes to enum value 0.
            type = (Model.Clans.ChatMessageType)dbObject.GetInt("type", 0);
        }

        /// <summary>
        /// The type is written as its integer string, for example "2" for an enum member whose
        /// value is 2.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "timestamp", timestamp);
            _dict.Add(_prefix + "userId", userId);
            _dict.Add(_prefix + "username", username);
            _dict.Add(_prefix + "text", text);
            _dict.Add(_prefix + "type", ((int)type).ToString());
        }

        public static ChatMessage DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            ChatMessage _ret = new ChatMessage();
            // All five keys must be present once the "!" marker exists, or the indexer throws.
            _ret.timestamp = _dict[_prefix + "timestamp"];
            _ret.userId = _dict[_prefix + "userId"];
            _ret.username = _dict[_prefix + "username"];
            _ret.text = _dict[_prefix + "text"];
            // The cast does not check the value, so a number with no matching enum member is kept
            // as is.
            _ret.type = (Model.Clans.ChatMessageType)int.Parse(_dict[_prefix + "type"]);
            return _ret;
        }

        /// <summary>
        /// Overrides Object.Equals
        /// </summary>
        /// <param name="other">object to compare too</param>
        /// <returns>Returns true if <pararef name="other"/> is equivalent to this instance.</returns>
        public override bool Equals(object other)
        {
            ChatMessage o = other as ChatMessage;
            if (o == null)
            {
                return false;
            }
            // Every string field must be non-null for this comparison. Each one starts as
            // string.Empty, and FromDatabaseObject defaults missing values to empty.
            return timestamp.Equals(o.timestamp) && userId.Equals(o.userId) && username.Equals(o.username) && text.Equals(o.text) && type.Equals(o.type);
        }

        /// <summary>
        /// Overrides Object.GetHashCode
        /// </summary>
        /// <returns>The hash code for this instance</returns>
        public override int GetHashCode()
        {
            // The result depends on field order, so swapping two fields' values changes the hash.
            int hash = 13;
            hash = (hash * 7) + timestamp.GetHashCode();
            hash = (hash * 7) + userId.GetHashCode();
            hash = (hash * 7) + username.GetHashCode();
            hash = (hash * 7) + text.GetHashCode();
            hash = (hash * 7) + type.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Serialize this instance, then create a new instance from the serialized instance
        /// </summary>
        /// <returns>New instance of this</returns>
        public ChatMessage Copy()
        {
            Message message = Message.Create("ChatMessage");
            Serialize(message);
            ChatMessage ret = new ChatMessage();
            uint offset = 0;
            ret.ParseFromMessage(message, ref offset);
            return ret;
        }

    }
}
