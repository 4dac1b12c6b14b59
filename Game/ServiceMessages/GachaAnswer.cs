/*
 * Carries a list of reward Bundles and converts it to and from a Message, a DatabaseObject, a
 * prefixed string dictionary and a copy, handing each element to Bundle's own methods. The Message
 * form is a count followed by each Bundle's values. The dictionary form is a 'rewards@n' count
 * plus one prefixed block per index. The database form is an array stored under 'rewards'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;

namespace ServiceMessages
{
  public class GachaAnswer : IMessage
  {
    public List<Bundle> rewards = new List<Bundle>();

    #region IMessage implementation

    public GachaAnswer() {}

    public void
    Serialize(Message message)
    {
      // A null list is written as a count of 0.
      message.Add(this.rewards == null ? 0 : this.rewards.Count());
      if (this.rewards != null) {
        foreach (var v1 in this.rewards) {v1.Serialize(message);}
      }
    }

    public void
    ParseFromMessage(Message message)
    {
      UInt32 offset = 0;
      ParseFromMessage(message, ref offset);
    }

    public void
    ParseFromMessage(Message message, ref UInt32 offset)
    {
      // The count comes first. Each Bundle then reads its own values and moves the shared offset,
      // so a reward list embedded in a larger message leaves offset at the next value after it.
      var count = message.GetInt(offset++);
      if (this.rewards == null) {
        this.rewards = new List<Bundle>();
      } else {
        this.rewards.Clear();
      }
      for (var i1 = 0; i1 < count; i1++) {
        Bundle v1 = null;
        if (this.rewards.Count > i1) {
          v1 = this.rewards[i1];
        } else {
          v1 = new Bundle();
          this.rewards.Add(v1);
        }
        v1.ParseFromMessage(message, ref offset);
      }
    }

    #endregion

    #region IPersistable implementation

    public DatabaseObject
    ToDatabaseObject()
    {
      var result = new DatabaseObject();
      var rewards = new DatabaseArray();
      this.rewards.ForEach(o => { rewards.Add(o.ToDatabaseObject()); });
      result.Set("rewards", rewards);
      return result;
    }

    public void
    FromDatabaseObject(DatabaseObject dbObject)
    {
      // Bundles are appended to the current list. With no stored array, nothing changes.
      var rewards = dbObject.GetArray("rewards");
      if (rewards != null) {
        for (var i1 = 0; i1 < rewards.Count(); i1++) {
          var v1 = new Bundle();
          v1.FromDatabaseObject(rewards.GetObject(i1));
          this.rewards.Add(v1);
        }
      }
    }

    #endregion
    
    #region SerializableStrings implementation

    public void
    SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      // Example: two rewards under prefix 'answer.' give 'answer.rewards@n' = '2', then blocks
      // whose keys start with 'answer.rewards@0.' and 'answer.rewards@1.'.
      _dict.Add(_prefix + "rewards@n", this.rewards.Count.ToString());
      for (var i1 = 0; i1 < this.rewards.Count; i1++) {
        var v1 = this.rewards[i1];
        if (v1 != null) {
          v1.SerializeIntoStrDictionary(_dict, _prefix + "rewards@" + i1.ToString() + ".");
        }
      }
    }

    public static GachaAnswer
    DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      // A missing '!' marker means no object was stored under this prefix, and null is returned
      // instead of an empty answer.
      if (!_dict.ContainsKey(_prefix + "!")){return null;}
      var v1 = new GachaAnswer();
      var _rewards_n = int.Parse(_dict[_prefix + "rewards@n"]);
      v1.rewards = new List<Bundle>();
      for (var i1 = 0; i1 < _rewards_n; i1++) {
        v1.rewards.Add(Bundle.DeserializeFromStrDictionary(_dict, _prefix + "rewards@" + i1.ToString() + "."));
      }
      return v1;
    }

    #endregion

    #region IEquatable implementation

    public override bool
    Equals(object other)
    {
      var obj = other as GachaAnswer;
      if (obj == null) {
        return false;
      }
      // Compares the lists element by element, in order, using each Bundle's Equals.
      return this.rewards.SequenceEqual(obj.rewards) && true;
    }

    #endregion

    #region IHashable implementation

    public override int
    GetHashCode()
    {
      var hash = 13;
      {
        hash = (hash * 7) + this.rewards.GetHashCode();
      }
      return hash;
    }

    #endregion

    #region IMessage implementation

    /// <summary>
    /// Makes a deep copy by round trip through a new Message, so the result holds new Bundle
    /// objects.
    /// </summary>
    public GachaAnswer
    Copy()
    {
      var m = Message.Create("GachaAnswer");
      this.Serialize(m);
      var result = new GachaAnswer();
      UInt32 o = 0;
      result.ParseFromMessage(m, ref o);
      return result;
    }

    #endregion
  }
}
