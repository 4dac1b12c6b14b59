/*
 * Holds one achievement's progress flags and converts it between four forms: a positional Message,
 * a DatabaseObject keyed by field name, a flat string dictionary, and a deep copy. Serialize and
 * ParseFromMessage must list the fields in the same order, because the message is read back by
 * position with a shared offset and not by name. The string dictionary form first writes a "!"
 * marker key, and its reader returns null when that marker is missing, so an absent object can be
 * told apart from one with empty fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
  [DebuggerDisplay("{id}")]
  public class Achievement : IMessage
  {
    public string id = string.Empty;
    public int value;
    public bool claimed;
    public bool completed;
    public bool seen;

    public Achievement()
    {
    }

    public void Serialize(Message message)
    {
      message.Add(id);
      message.Add(value);
      message.Add(claimed);
      message.Add(completed);
      message.Add(seen);
    }

    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }

    /// <summary>
    /// Reads five consecutive slots starting at offset and leaves offset just past them, so a
    /// containing object can keep reading after this one.
    /// </summary>
    public void ParseFromMessage(Message message, ref uint offset)
    {
      id = message.GetString(offset++);
      value = message.GetInt(offset++);
      claimed = message.GetBoolean(offset++);
      completed = message.GetBoolean(offset++);
      seen = message.GetBoolean(offset++);
    }

    public DatabaseObject ToDatabaseObject()
    {
      var dbObject = new DatabaseObject();
      dbObject.Set("id", id);
      dbObject.Set("value", value);
      dbObject.Set("claimed", claimed);
      dbObject.Set("completed", completed);
      dbObject.Set("seen", seen);
      return dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject)
    {
      // Missing keys fall back to an empty string, zero and false, so a record that lacks some
      // fields still loads.
      id = dbObject.GetString("id", string.Empty);
      value = dbObject.GetInt("value", 0);
      claimed = dbObject.GetBool("claimed", false);
      completed = dbObject.GetBool("completed", false);
      seen = dbObject.GetBool("seen", false);
    }

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "id", id);
      _dict.Add(_prefix + "value", value.ToString());
      // Booleans are stored as "1" or "0"; the reader treats any other text as false.
      _dict.Add(_prefix + "claimed", claimed ? "1" : "0");
      _dict.Add(_prefix + "completed", completed ? "1" : "0");
      _dict.Add(_prefix + "seen", seen ? "1" : "0");
    }

    public static Achievement DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      if (!_dict.ContainsKey(_prefix + "!"))
      {
        return null;
      }

      var _object = new Achievement();
      _object.id = _dict[_prefix + "id"];
      _object.value = int.Parse(_dict[_prefix + "value"]);
      _object.claimed = _dict[_prefix + "claimed"] == "1";
      _object.completed = _dict[_prefix + "completed"] == "1";
      _object.seen = _dict[_prefix + "seen"] == "1";
      return _object;
    }

    public override bool Equals(object other)
    {
      var o = other as Achievement;
      if (o == null) { return false; }
      return
        id.Equals(o.id) &&
        value.Equals(o.value) &&
        claimed.Equals(o.claimed) &&
        completed.Equals(o.completed) &&
        seen.Equals(o.seen);
    }

    public override int GetHashCode()
    {
      var hash = 13;
      hash = hash * 7 + id.GetHashCode();
      hash = hash * 7 + value.GetHashCode();
      hash = hash * 7 + claimed.GetHashCode();
      hash = hash * 7 + completed.GetHashCode();
      hash = hash * 7 + seen.GetHashCode();
      return hash;
    }

    /// <summary>
    /// Builds an independent instance by serializing into a fresh message and parsing it back from
    /// offset zero.
    /// </summary>
    public Achievement Copy()
    {
      var m = Message.Create("Achievement");
      Serialize(m);
      var copy = new Achievement();
      uint offset = 0;
      copy.ParseFromMessage(m, ref offset);
      return copy;
    }
  }
}
