/*
 * Pairs a string id with an integer amount and converts the pair to and from a positional Message,
 * a DatabaseObject, a prefixed string dictionary and a Message-based copy, with equality and
 * hashing on both fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
  [DebuggerDisplay("{id}")]
  public class Prize : IMessage
  {
    public string id = string.Empty;
    public int amount;

    #region IMessage implementation

    public Prize() {}

    /// <summary>
    /// Writes exactly two positional values, id then amount. ParseFromMessage reads them in the
    /// same order.
    /// </summary>
    public void
    Serialize(Message message)
    {
      message.Add(this.id);
      message.Add(this.amount);
    }

    public void
    ParseFromMessage(Message message)
    {
      UInt32 offset = 0;
      ParseFromMessage(message, ref offset);
    }

    /// <summary>
    /// Consumes two values and leaves offset two positions further along.
    /// </summary>
    public void
    ParseFromMessage(Message message, ref UInt32 offset)
    {
      this.id = message.GetString(offset++);
      this.amount = message.GetInt(offset++);
    }

    #endregion

    #region IPersistable implementation

    public DatabaseObject
    ToDatabaseObject()
    {
      var result = new DatabaseObject();
      result.Set("id", this.id);
      result.Set("amount", this.amount);
      return result;
    }

    public void
    FromDatabaseObject(DatabaseObject dbObject)
    {
      // Absent keys give an empty id and an amount of 0.
      this.id = dbObject.GetString("id", string.Empty);
      this.amount = dbObject.GetInt("amount", 0);
    }
    
    #endregion
    
    #region SerializableStrings implementation

    public void
    SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "id", this.id);
      _dict.Add(_prefix + "amount", this.amount.ToString());
    }

    public static Prize
    DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      // Returns null without the '!' marker. Otherwise both keys must exist and 'amount' must
      // parse as an integer.
      if (!_dict.ContainsKey(_prefix + "!")){return null;}
      var v1 = new Prize();
      v1.id = _dict[_prefix + "id"];
      v1.amount = int.Parse(_dict[_prefix + "amount"]);
      return v1;
    }

    #endregion

    #region IEquatable implementation

    public override bool
    Equals(object other)
    {
      var obj = other as Prize;
      if (obj == null) {
        return false;
      }
      return this.id.Equals(obj.id) && this.amount.Equals(obj.amount) && true;
    }

    #endregion

    #region IHashable implementation

    public override int
    GetHashCode()
    {
      // Example: with amount 5 the result is (13 * 7 + id hash) * 7 + 5, since an int hashes to
      // its own value.
      var hash = 13;
      {
        hash = (hash * 7) + this.id.GetHashCode();
        hash = (hash * 7) + this.amount.GetHashCode();
      }
      return hash;
    }

    #endregion

    #region IMessage implementation

    public Prize
    Copy()
    {
      var m = Message.Create("Prize");
      this.Serialize(m);
      var result = new Prize();
      UInt32 o = 0;
      result.ParseFromMessage(m, ref o);
      return result;
    }

    #endregion
  }
}
