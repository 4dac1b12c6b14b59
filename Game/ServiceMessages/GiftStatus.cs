/*
 * Holds five values, user_id, gift_request, two integer counts and a last_gift_request time, and
 * converts them through a positional Message, a DatabaseObject, a prefixed string dictionary and a
 * Message-based copy. The Message and dictionary forms carry the date as a string from
 * Common.StringDate, while the DatabaseObject stores it as a DateTime. Equality and hashing use
 * all five fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
  /// <summary>
  /// The debugger shows user_id and gift_request.
  /// </summary>
  [DebuggerDisplay("{user_id}, {gift_request}")]
  public class GiftStatus : IMessage
  {
    public string user_id = string.Empty;
    public string gift_request = string.Empty;
    public int gift_request_total;
    public int gift_request_received;
    /// <summary>
    /// Defaults to the UTC time at construction.
    /// </summary>
    public DateTime last_gift_request = DateTime.UtcNow;

    #region IMessage implementation

    public GiftStatus() {}

    /// <summary>
    /// Writes five positional values in fixed order. ParseFromMessage must read them in this same
    /// order.
    /// </summary>
    public void
    Serialize(Message message)
    {
      message.Add(this.user_id);
      message.Add(this.gift_request);
      message.Add(this.gift_request_total);
      message.Add(this.gift_request_received);
      message.Add(Common.StringDate.String(this.last_gift_request));
    }

    public void
    ParseFromMessage(Message message)
    {
      UInt32 offset = 0;
      ParseFromMessage(message, ref offset);
    }

    /// <summary>
    /// Reads five values starting at offset and leaves offset five positions later, so 4 becomes 9,
    /// letting a caller continue parsing right after this object.
    /// </summary>
    public void
    ParseFromMessage(Message message, ref UInt32 offset)
    {
      this.user_id = message.GetString(offset++);
      this.gift_request = message.GetString(offset++);
      this.gift_request_total = message.GetInt(offset++);
      this.gift_request_received = message.GetInt(offset++);
      this.last_gift_request = Common.StringDate.DateTime(message.GetString(offset++));
    }

    #endregion

    #region IPersistable implementation

    public DatabaseObject
    ToDatabaseObject()
    {
      var result = new DatabaseObject();
      result.Set("user_id", this.user_id);
      result.Set("gift_request", this.gift_request);
      result.Set("gift_request_total", this.gift_request_total);
      result.Set("gift_request_received", this.gift_request_received);
      // Stored as a DateTime here, unlike the Message and dictionary forms, which use a string.
      result.Set("last_gift_request", this.last_gift_request);
      return result;
    }

    public void
    FromDatabaseObject(DatabaseObject dbObject)
    {
      // Missing keys take defaults: empty strings, zero counts, and the current UTC time for the
      // date.
      this.user_id = dbObject.GetString("user_id", string.Empty);
      this.gift_request = dbObject.GetString("gift_request", string.Empty);
      this.gift_request_total = dbObject.GetInt("gift_request_total", 0);
      this.gift_request_received = dbObject.GetInt("gift_request_received", 0);
      this.last_gift_request = dbObject.GetDateTime("last_gift_request", DateTime.UtcNow);
    }
    
    #endregion
    
    #region SerializableStrings implementation

    public void
    SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      // The '!' key with a null value marks that a GiftStatus exists under this prefix.
      // Dictionary.Add throws on a repeated key, so two objects written into one dictionary need
      // different prefixes.
      _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "user_id", this.user_id);
      _dict.Add(_prefix + "gift_request", this.gift_request);
      _dict.Add(_prefix + "gift_request_total", this.gift_request_total.ToString());
      _dict.Add(_prefix + "gift_request_received", this.gift_request_received.ToString());
      _dict.Add(_prefix + "last_gift_request", Common.StringDate.String(this.last_gift_request));
    }

    public static GiftStatus
    DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      // Returns null when the marker is missing. With the marker present, all five keys must exist
      // and both counts must parse as integers, or an exception is thrown.
      if (!_dict.ContainsKey(_prefix + "!")){return null;}
      var v1 = new GiftStatus();
      v1.user_id = _dict[_prefix + "user_id"];
      v1.gift_request = _dict[_prefix + "gift_request"];
      v1.gift_request_total = int.Parse(_dict[_prefix + "gift_request_total"]);
      v1.gift_request_received = int.Parse(_dict[_prefix + "gift_request_received"]);
      v1.last_gift_request = Common.StringDate.DateTime(_dict[_prefix + "last_gift_request"]);
      return v1;
    }

    #endregion

    #region IEquatable implementation

    public override bool
    Equals(object other)
    {
      var obj = other as GiftStatus;
      if (obj == null) {
        return false;
      }
      // All five fields must match. DateTime equality compares ticks only.
      return this.user_id.Equals(obj.user_id) && this.gift_request.Equals(obj.gift_request) && this.gift_request_total.Equals(obj.gift_request_total) && this.gift_request_received.Equals(obj.gift_request_received) && this.last_gift_request.Equals(obj.last_gift_request) && true;
    }

    #endregion

    #region IHashable implementation

    public override int
    GetHashCode()
    {
      // Folds the five field hashes with multiplier 7 from a seed of 13, so objects equal by
      // Equals get equal hashes.
      var hash = 13;
      {
        hash = (hash * 7) + this.user_id.GetHashCode();
        hash = (hash * 7) + this.gift_request.GetHashCode();
        hash = (hash * 7) + this.gift_request_total.GetHashCode();
        hash = (hash * 7) + this.gift_request_received.GetHashCode();
        hash = (hash * 7) + this.last_gift_request.GetHashCode();
      }
      return hash;
    }

    #endregion

    #region IMessage implementation

    /// <summary>
    /// Copies the object by serializing it into a new Message and parsing it back into a fresh
    /// GiftStatus.
    /// </summary>
    public GiftStatus
    Copy()
    {
      var m = Message.Create("GiftStatus");
      this.Serialize(m);
      var result = new GiftStatus();
      UInt32 o = 0;
      result.ParseFromMessage(m, ref o);
      return result;
    }

    #endregion
  }
}
