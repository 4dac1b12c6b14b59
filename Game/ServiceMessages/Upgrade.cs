/*
 * Describes one upgrade entry by id, unit_id, level and time, with two optional Bundles, cost and
 * powerup_cost. Every conversion handles the two Bundles the same way. In a Message, a presence
 * flag comes before the Bundle data. In a DatabaseObject, an '_is_null' marker sits beside the
 * nested object. In a string dictionary, nested keys go under 'cost.' or 'powerup_cost.'. The
 * field order in Serialize must match ParseFromMessage, and Copy depends on that match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
  /// <summary>
  /// The debugger shows id followed by unit_id in parentheses.
  /// </summary>
  [DebuggerDisplay("{id} ({unit_id})")]
  public class Upgrade : IMessage
  {
    public string id = string.Empty;
    public string unit_id = string.Empty;
    public int level;
    public Bundle cost;
    public int time;
    public Bundle powerup_cost;

    #region IMessage implementation

    public Upgrade() {}

    /// <summary>
    /// The order is id, unit_id, level, the cost flag and data, time, then the powerup_cost flag
    /// and data.
    /// </summary>
    public void
    Serialize(Message message)
    {
      message.Add(this.id);
      message.Add(this.unit_id);
      message.Add(this.level);
      // The flag lets the reader skip Bundle parsing for a null cost. Without it, the time value
      // that follows would be misread.
      if (this.cost != null) {
        message.Add(true);
        this.cost.Serialize(message);
      } else {
        message.Add(false);
      }
      message.Add(this.time);
      if (this.powerup_cost != null) {
        message.Add(true);
        this.powerup_cost.Serialize(message);
      } else {
        message.Add(false);
      }
    }

    public void
    ParseFromMessage(Message message)
    {
      UInt32 offset = 0;
      ParseFromMessage(message, ref offset);
    }

    /// <summary>
    /// Each Bundle reads its own values and moves the shared offset, so time is read right after
    /// whatever cost consumed. Example: with both Bundles null and offset 0, positions 0 to 5 are
    /// read and offset ends at 6.
    /// </summary>
    public void
    ParseFromMessage(Message message, ref UInt32 offset)
    {
      this.id = message.GetString(offset++);
      this.unit_id = message.GetString(offset++);
      this.level = message.GetInt(offset++);
      // A false flag leaves an existing cost as it is. A true flag reuses an existing Bundle if
      // there is one.
      if (message.GetBoolean(offset++)) {
        if (this.cost == null) {
          this.cost = new Bundle();
        }
        this.cost.ParseFromMessage(message, ref offset);
      }
      this.time = message.GetInt(offset++);
      if (message.GetBoolean(offset++)) {
        if (this.powerup_cost == null) {
          this.powerup_cost = new Bundle();
        }
        this.powerup_cost.ParseFromMessage(message, ref offset);
      }
    }

    #endregion

    #region IPersistable implementation

    public DatabaseObject
    ToDatabaseObject()
    {
      var result = new DatabaseObject();
      result.Set("id", this.id);
      result.Set("unit_id", this.unit_id);
      result.Set("level", this.level);
      // Null markers are written for both Bundles so that loading can tell a stored null apart
      // from a missing key.
      result.Set("cost_is_null", this.cost == null);
      if (this.cost != null) {
        result.Set("cost", this.cost.ToDatabaseObject());
      }
      result.Set("time", this.time);
      result.Set("powerup_cost_is_null", this.powerup_cost == null);
      if (this.powerup_cost != null) {
        result.Set("powerup_cost", this.powerup_cost.ToDatabaseObject());
      }
      return result;
    }

    public void
    FromDatabaseObject(DatabaseObject dbObject)
    {
      this.id = dbObject.GetString("id", string.Empty);
      this.unit_id = dbObject.GetString("unit_id", string.Empty);
      this.level = dbObject.GetInt("level", 0);
      // If the marker is true, the cost is cleared. Otherwise, a stored 'cost' object is loaded
      // into the current Bundle or a new one. With neither, the cost is left unchanged.
      if (dbObject.GetBool("cost_is_null") == true) {
        if (this.cost != null) {
          this.cost = null;
        }
      } else if (dbObject.Contains("cost")) {
        if (this.cost == null) {
          this.cost = new Bundle();
        }
        this.cost.FromDatabaseObject(dbObject.GetObject("cost"));
      }
      this.time = dbObject.GetInt("time", 0);
      if (dbObject.GetBool("powerup_cost_is_null") == true) {
        if (this.powerup_cost != null) {
          this.powerup_cost = null;
        }
      } else if (dbObject.Contains("powerup_cost")) {
        if (this.powerup_cost == null) {
          this.powerup_cost = new Bundle();
        }
        this.powerup_cost.FromDatabaseObject(dbObject.GetObject("powerup_cost"));
      }
    }
    
    #endregion
    
    #region SerializableStrings implementation

    public void
    SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "id", this.id);
      _dict.Add(_prefix + "unit_id", this.unit_id);
      _dict.Add(_prefix + "level", this.level.ToString());
      {
        // A null cost writes no keys. A present cost nests its keys, so prefix 'u.' gives
        // 'u.cost.!'.
        if (this.cost != null) {
          this.cost.SerializeIntoStrDictionary(_dict, _prefix + "cost.");
        }
      }
      _dict.Add(_prefix + "time", this.time.ToString());
      {
        if (this.powerup_cost != null) {
          this.powerup_cost.SerializeIntoStrDictionary(_dict, _prefix + "powerup_cost.");
        }
      }
    }

    public static Upgrade
    DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      // Returns null without the '!' marker. Otherwise 'level' and 'time' must parse as integers.
      if (!_dict.ContainsKey(_prefix + "!")){return null;}
      var v1 = new Upgrade();
      v1.id = _dict[_prefix + "id"];
      v1.unit_id = _dict[_prefix + "unit_id"];
      v1.level = int.Parse(_dict[_prefix + "level"]);
      // Each Bundle is read under its own prefix. When none was written, no keys exist there for
      // the Bundle reader to find.
      v1.cost = Bundle.DeserializeFromStrDictionary(_dict, _prefix + "cost.");
      v1.time = int.Parse(_dict[_prefix + "time"]);
      v1.powerup_cost = Bundle.DeserializeFromStrDictionary(_dict, _prefix + "powerup_cost.");
      return v1;
    }

    #endregion

    #region IEquatable implementation

    public override bool
    Equals(object other)
    {
      var obj = other as Upgrade;
      if (obj == null) {
        return false;
      }
      // A null cost on this side matches only a null cost on the other side, so Equals is symmetric
      // for null bundles.
      return this.id.Equals(obj.id) && this.unit_id.Equals(obj.unit_id) && this.level.Equals(obj.level) && object.Equals(this.cost, obj.cost) && this.time.Equals(obj.time) && object.Equals(this.powerup_cost, obj.powerup_cost) && true;
    }

    #endregion

    #region IHashable implementation

    public override int
    GetHashCode()
    {
      var hash = 13;
      {
        hash = (hash * 7) + this.id.GetHashCode();
        hash = (hash * 7) + this.unit_id.GetHashCode();
        hash = (hash * 7) + this.level.GetHashCode();
        // Null Bundles add 0, consistent with Equals treating two null Bundles as equal.
        hash = (hash * 7) + (this.cost == null ? 0 : this.cost.GetHashCode());
        hash = (hash * 7) + this.time.GetHashCode();
        hash = (hash * 7) + (this.powerup_cost == null ? 0 : this.powerup_cost.GetHashCode());
      }
      return hash;
    }

    #endregion

    #region IMessage implementation

    /// <summary>
    /// Makes a deep copy by Message round trip, so the copy gets its own Bundle objects wherever
    /// the source's are non-null.
    /// </summary>
    public Upgrade
    Copy()
    {
      var m = Message.Create("Upgrade");
      this.Serialize(m);
      var result = new Upgrade();
      UInt32 o = 0;
      result.ParseFromMessage(m, ref o);
      return result;
    }

    #endregion
  }
}
