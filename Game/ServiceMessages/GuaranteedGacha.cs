/*
 * Tracks a guaranteed gacha by its start time, tier, id and image, and converts it between a
 * positional Message, a DatabaseObject, a flat string dictionary and a deep copy. The start time
 * is stored as a DateTime in the database but as text in the message and in the string dictionary,
 * where Common.StringDate converts it in both directions.
 */
using System;
using System.Collections.Generic;
using Persistence;
using Common;

namespace ServiceMessages
{
  public class GuaranteedGacha : IMessage
  {
    /// <summary>
    /// A new instance starts at the current UTC time, so an object whose start is never assigned
    /// still carries the moment it was created.
    /// </summary>
    public DateTime started = DateTime.UtcNow;
    public int tier;
    public int id;
    public int image;

    public GuaranteedGacha()
    {
    }

    public void Serialize(Message message)
    {
      // Written as text and read back with StringDate.DateTime, so the writer and the reader must
      // use the same StringDate format.
      message.Add(Common.StringDate.String(started));
      message.Add(tier);
      message.Add(id);
      message.Add(image);
    }

    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }

    public void ParseFromMessage(Message message, ref uint offset)
    {
      started = Common.StringDate.DateTime(message.GetString(offset++));
      tier = message.GetInt(offset++);
      id = message.GetInt(offset++);
      image = message.GetInt(offset++);
    }

    public DatabaseObject ToDatabaseObject()
    {
      var dbObject = new DatabaseObject();
      dbObject.Set("started", started);
      dbObject.Set("tier", tier);
      dbObject.Set("id", id);
      dbObject.Set("image", image);
      return dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject)
    {
      // A record without "started" loads the current UTC time, not a fixed default.
      started = dbObject.GetDateTime("started", DateTime.UtcNow);
      tier = dbObject.GetInt("tier", 0);
      id = dbObject.GetInt("id", 0);
      image = dbObject.GetInt("image", 0);
    }

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "started", Common.StringDate.String(started));
      _dict.Add(_prefix + "tier", tier.ToString());
      _dict.Add(_prefix + "id", id.ToString());
      _dict.Add(_prefix + "image", image.ToString());
    }

    public static GuaranteedGacha DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      if (!_dict.ContainsKey(_prefix + "!"))
      {
        return null;
      }

      var _object = new GuaranteedGacha();
      _object.started = Common.StringDate.DateTime(_dict[_prefix + "started"]);
      _object.tier = int.Parse(_dict[_prefix + "tier"]);
      _object.id = int.Parse(_dict[_prefix + "id"]);
      _object.image = int.Parse(_dict[_prefix + "image"]);
      return _object;
    }

    public override bool Equals(object other)
    {
      var o = other as GuaranteedGacha;
      if (o == null) { return false; }
      // started is compared exactly, so any difference in ticks makes two objects unequal.
      return
        started.Equals(o.started) &&
        tier.Equals(o.tier) &&
        id.Equals(o.id) &&
        image.Equals(o.image);
    }

    public override int GetHashCode()
    {
      var hash = 13;
      hash = hash * 7 + started.GetHashCode();
      hash = hash * 7 + tier.GetHashCode();
      hash = hash * 7 + id.GetHashCode();
      hash = hash * 7 + image.GetHashCode();
      return hash;
    }

    /// <summary>
    /// The copy's start time passes through the StringDate text form on its way through the
    /// message.
    /// </summary>
    public GuaranteedGacha Copy()
    {
      var m = Message.Create("GuaranteedGacha");
      Serialize(m);
      var copy = new GuaranteedGacha();
      uint offset = 0;
      copy.ParseFromMessage(m, ref offset);
      return copy;
    }
  }
}
