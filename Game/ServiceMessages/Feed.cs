/*
 * Holds one feed entry (text fields, icon, image, links, a date window, ordering values and an
 * optional reward Bundle) and converts it to and from four forms: a positional Message, a
 * DatabaseObject keyed by field name, a flat string dictionary keyed by prefixed names, and a
 * copy. Serialize and ParseFromMessage walk the thirteen fields in one fixed order. A boolean flag
 * comes before the optional reward so the reader knows whether Bundle data follows. Equals and
 * GetHashCode cover every field and treat a null reward separately. Copy reuses the Message path,
 * so any change to field order must be made in Serialize and ParseFromMessage together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
  /// <summary>
  /// The debugger shows an instance by its id alone.
  /// </summary>
  [DebuggerDisplay("{id}")]
  public class Feed : IMessage
  {
    public string id = string.Empty;
    public string icon = string.Empty;
    public string title = string.Empty;
    public string body = string.Empty;
    public int order;
    public int type;
    public bool once;
    public Bundle reward;
    public string image_url = string.Empty;
    public string link = string.Empty;
    /// <summary>
    /// Both dates default to the UTC time at construction, so a Feed that was never loaded has
    /// dates tied to when it was created.
    /// </summary>
    public DateTime start_date = DateTime.UtcNow;
    public DateTime end_date = DateTime.UtcNow;
    public string link_alt = string.Empty;

    #region IMessage implementation

    public Feed() {}

    /// <summary>
    /// Writes one positional value per field. The reader knows fields only by position, so this
    /// sequence and the one in ParseFromMessage must stay identical.
    /// </summary>
    public void
    Serialize(Message message)
    {
      message.Add(this.id);
      message.Add(this.icon);
      message.Add(this.title);
      message.Add(this.body);
      message.Add(this.order);
      message.Add(this.type);
      message.Add(this.once);
      // Without this flag, a null reward and a present one could not be told apart, and the reader
      // would misread the values after it.
      if (this.reward != null) {
        message.Add(true);
        this.reward.Serialize(message);
      } else {
        message.Add(false);
      }
      message.Add(this.image_url);
      message.Add(this.link);
      // Dates travel as strings produced by Common.StringDate and are turned back into DateTime by
      // its DateTime method when parsed.
      message.Add(Common.StringDate.String(this.start_date));
      message.Add(Common.StringDate.String(this.end_date));
      message.Add(this.link_alt);
    }

    public void
    ParseFromMessage(Message message)
    {
      // Starts at the first value of the message. Use the ref overload when this Feed is embedded
      // after other values.
      UInt32 offset = 0;
      ParseFromMessage(message, ref offset);
    }

    /// <summary>
    /// Reads one value per field and advances offset past everything consumed, including the
    /// reward's own values, so a caller parsing several Feeds from one message continues right
    /// after this one. Example: a Feed at offset 10 with no reward reads positions 10 through 22
    /// and leaves offset at 23.
    /// </summary>
    public void
    ParseFromMessage(Message message, ref UInt32 offset)
    {
      this.id = message.GetString(offset++);
      this.icon = message.GetString(offset++);
      this.title = message.GetString(offset++);
      this.body = message.GetString(offset++);
      this.order = message.GetInt(offset++);
      this.type = message.GetInt(offset++);
      this.once = message.GetBoolean(offset++);
      // When the flag is false, the current reward is left as it was. When it is true, an existing
      // Bundle is reused and overwritten in place.
      if (message.GetBoolean(offset++)) {
        if (this.reward == null) {
          this.reward = new Bundle();
        }
        this.reward.ParseFromMessage(message, ref offset);
      }
      this.image_url = message.GetString(offset++);
      this.link = message.GetString(offset++);
      this.start_date = Common.StringDate.DateTime(message.GetString(offset++));
      this.end_date = Common.StringDate.DateTime(message.GetString(offset++));
      this.link_alt = message.GetString(offset++);
    }

    #endregion

    #region IPersistable implementation

    public DatabaseObject
    ToDatabaseObject()
    {
      var result = new DatabaseObject();
      result.Set("id", this.id);
      result.Set("icon", this.icon);
      result.Set("title", this.title);
      result.Set("body", this.body);
      result.Set("order", this.order);
      result.Set("type", this.type);
      result.Set("once", this.once);
      // The explicit null marker lets FromDatabaseObject tell a stored null reward apart from a
      // record that simply lacks the key.
      result.Set("reward_is_null", this.reward == null);
      if (this.reward != null) {
        result.Set("reward", this.reward.ToDatabaseObject());
      }
      result.Set("image_url", this.image_url);
      result.Set("link", this.link);
      result.Set("start_date", this.start_date);
      result.Set("end_date", this.end_date);
      result.Set("link_alt", this.link_alt);
      return result;
    }

    public void
    FromDatabaseObject(DatabaseObject dbObject)
    {
      this.id = dbObject.GetString("id", string.Empty);
      this.icon = dbObject.GetString("icon", string.Empty);
      this.title = dbObject.GetString("title", string.Empty);
      this.body = dbObject.GetString("body", string.Empty);
      this.order = dbObject.GetInt("order", 0);
      this.type = dbObject.GetInt("type", 0);
      this.once = dbObject.GetBool("once", false);
      // If the marker is true, the reward is cleared. Otherwise, if a reward object is stored, it
      // is loaded into the current Bundle or a new one. With neither, the reward is left
      // untouched.
      if (dbObject.GetBool("reward_is_null") == true) {
        if (this.reward != null) {
          this.reward = null;
        }
      } else if (dbObject.Contains("reward")) {
        if (this.reward == null) {
          this.reward = new Bundle();
        }
        this.reward.FromDatabaseObject(dbObject.GetObject("reward"));
      }
      this.image_url = dbObject.GetString("image_url", string.Empty);
      this.link = dbObject.GetString("link", string.Empty);
      // Missing dates fall back to the current UTC time rather than a fixed value.
      this.start_date = dbObject.GetDateTime("start_date", DateTime.UtcNow);
      this.end_date = dbObject.GetDateTime("end_date", DateTime.UtcNow);
      this.link_alt = dbObject.GetString("link_alt", string.Empty);
    }
    
    #endregion
    
    #region SerializableStrings implementation

    /// <summary>
    /// Keys are the prefix plus the field name. The '!' key with a null value only marks that an
    /// object exists under this prefix. Dictionary.Add throws on a repeated key, so each object
    /// needs its own prefix within one dictionary.
    /// </summary>
    public void
    SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "id", this.id);
      _dict.Add(_prefix + "icon", this.icon);
      _dict.Add(_prefix + "title", this.title);
      _dict.Add(_prefix + "body", this.body);
      _dict.Add(_prefix + "order", this.order.ToString());
      _dict.Add(_prefix + "type", this.type.ToString());
      // Booleans are stored as '1' or '0'.
      _dict.Add(_prefix + "once", this.once == false ? "0" : "1");
      {
        if (this.reward != null) {
          this.reward.SerializeIntoStrDictionary(_dict, _prefix + "reward.");
        }
      }
      _dict.Add(_prefix + "image_url", this.image_url);
      _dict.Add(_prefix + "link", this.link);
      _dict.Add(_prefix + "start_date", Common.StringDate.String(this.start_date));
      _dict.Add(_prefix + "end_date", Common.StringDate.String(this.end_date));
      _dict.Add(_prefix + "link_alt", this.link_alt);
    }

    /// <summary>
    /// Returns null when the '!' marker for the prefix is absent. Otherwise every field key must be
    /// present and the numeric fields must parse as integers, or the dictionary indexer or
    /// int.Parse throws.
    /// </summary>
    public static Feed
    DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      if (!_dict.ContainsKey(_prefix + "!")){return null;}
      var v1 = new Feed();
      v1.id = _dict[_prefix + "id"];
      v1.icon = _dict[_prefix + "icon"];
      v1.title = _dict[_prefix + "title"];
      v1.body = _dict[_prefix + "body"];
      v1.order = int.Parse(_dict[_prefix + "order"]);
      v1.type = int.Parse(_dict[_prefix + "type"]);
      // Any value other than '1' reads as false.
      v1.once = _dict[_prefix + "once"] == "1";
      v1.reward = Bundle.DeserializeFromStrDictionary(_dict, _prefix + "reward.");
      v1.image_url = _dict[_prefix + "image_url"];
      v1.link = _dict[_prefix + "link"];
      v1.start_date = Common.StringDate.DateTime(_dict[_prefix + "start_date"]);
      v1.end_date = Common.StringDate.DateTime(_dict[_prefix + "end_date"]);
      v1.link_alt = _dict[_prefix + "link_alt"];
      return v1;
    }

    #endregion

    #region IEquatable implementation

    public override bool
    Equals(object other)
    {
      var obj = other as Feed;
      if (obj == null) {
        return false;
      }
      // A null reward here matches only a null reward on the other object.
      return this.id.Equals(obj.id) && this.icon.Equals(obj.icon) && this.title.Equals(obj.title) && this.body.Equals(obj.body) && this.order.Equals(obj.order) && this.type.Equals(obj.type) && this.once.Equals(obj.once) && object.Equals(this.reward, obj.reward) && this.image_url.Equals(obj.image_url) && this.link.Equals(obj.link) && this.start_date.Equals(obj.start_date) && this.end_date.Equals(obj.end_date) && this.link_alt.Equals(obj.link_alt) && true;
    }

    #endregion

    #region IHashable implementation

    public override int
    GetHashCode()
    {
      // Each step multiplies the running value by 7 and adds the next field's hash. Int arithmetic
      // wraps on overflow in the default unchecked context. For example, the first step turns the
      // seed 13 into 91 plus the id's hash.
      var hash = 13;
      {
        hash = (hash * 7) + this.id.GetHashCode();
        hash = (hash * 7) + this.icon.GetHashCode();
        hash = (hash * 7) + this.title.GetHashCode();
        hash = (hash * 7) + this.body.GetHashCode();
        hash = (hash * 7) + this.order.GetHashCode();
        hash = (hash * 7) + this.type.GetHashCode();
        hash = (hash * 7) + this.once.GetHashCode();
        // A null reward contributes 0, consistent with Equals treating two null rewards as equal.
        hash = (hash * 7) + (this.reward == null ? 0 : this.reward.GetHashCode());
        hash = (hash * 7) + this.image_url.GetHashCode();
        hash = (hash * 7) + this.link.GetHashCode();
        hash = (hash * 7) + this.start_date.GetHashCode();
        hash = (hash * 7) + this.end_date.GetHashCode();
        hash = (hash * 7) + this.link_alt.GetHashCode();
      }
      return hash;
    }

    #endregion

    #region IMessage implementation

    /// <summary>
    /// Produces a separate object by writing this Feed into a fresh Message and parsing it back, so
    /// the copy holds exactly the fields Serialize writes.
    /// </summary>
    public Feed
    Copy()
    {
      var m = Message.Create("Feed");
      this.Serialize(m);
      var result = new Feed();
      UInt32 o = 0;
      result.ParseFromMessage(m, ref o);
      return result;
    }

    #endregion
  }
}
