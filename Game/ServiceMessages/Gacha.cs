/*
 * Records a gacha type together with a guaranteed id and tier, and converts it between a
 * positional Message, a DatabaseObject, a flat string dictionary and a deep copy. The message
 * holds exactly three slots in the order type, guaranteed_id, guaranteed_tier, and
 * ParseFromMessage reads them back in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
  [DebuggerDisplay("{type}")]
  public class Gacha : IMessage
  {
    public string type = string.Empty;
    public int guaranteed_id;
    public int guaranteed_tier;

    public Gacha()
    {
    }

    public void Serialize(Message message)
    {
      message.Add(type);
      message.Add(guaranteed_id);
      message.Add(guaranteed_tier);
    }

    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }

    /// <summary>
    /// Advances offset by three, so a containing message can keep reading after this object.
    /// </summary>
    public void ParseFromMessage(Message message, ref uint offset)
    {
      type = message.GetString(offset++);
      guaranteed_id = message.GetInt(offset++);
      guaranteed_tier = message.GetInt(offset++);
    }

    public DatabaseObject ToDatabaseObject()
    {
      var dbObject = new DatabaseObject();
      dbObject.Set("type", type);
      dbObject.Set("guaranteed_id", guaranteed_id);
      dbObject.Set("guaranteed_tier", guaranteed_tier);
      return dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject)
    {
      // Missing keys load as an empty type and zero for both numbers.
      type = dbObject.GetString("type", string.Empty);
      guaranteed_id = dbObject.GetInt("guaranteed_id", 0);
      guaranteed_tier = dbObject.GetInt("guaranteed_tier", 0);
    }

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      // The "!" key with a null value marks the object as present; DeserializeFromStrDictionary
      // returns null without it.
      _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "type", type);
      _dict.Add(_prefix + "guaranteed_id", guaranteed_id.ToString());
      _dict.Add(_prefix + "guaranteed_tier", guaranteed_tier.ToString());
    }

    public static Gacha DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      if (!_dict.ContainsKey(_prefix + "!"))
      {
        return null;
      }

      var _object = new Gacha();
      _object.type = _dict[_prefix + "type"];
      // int.Parse throws on non-numeric text, and a missing key throws on lookup.
      _object.guaranteed_id = int.Parse(_dict[_prefix + "guaranteed_id"]);
      _object.guaranteed_tier = int.Parse(_dict[_prefix + "guaranteed_tier"]);
      return _object;
    }

    public override bool Equals(object other)
    {
      var o = other as Gacha;
      if (o == null) { return false; }
      // string.Equals compares type ordinally, so values that differ only in letter case are not
      // equal.
      return
        type.Equals(o.type) &&
        guaranteed_id.Equals(o.guaranteed_id) &&
        guaranteed_tier.Equals(o.guaranteed_tier);
    }

    public override int GetHashCode()
    {
      var hash = 13;
      hash = hash * 7 + type.GetHashCode();
      hash = hash * 7 + guaranteed_id.GetHashCode();
      hash = hash * 7 + guaranteed_tier.GetHashCode();
      return hash;
    }

    /// <summary>
    /// Serializes into a fresh message and parses a new instance from offset zero.
    /// </summary>
    public Gacha Copy()
    {
      var m = Message.Create("Gacha");
      Serialize(m);
      var copy = new Gacha();
      uint offset = 0;
      copy.ParseFromMessage(m, ref offset);
      return copy;
    }
  }
}
