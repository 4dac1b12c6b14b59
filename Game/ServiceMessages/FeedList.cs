/*
 * Wraps an ordered list of Feed entries and converts it through the same four forms as a single
 * Feed, handing each element to Feed's own methods. On a Message the list is a count followed by
 * each Feed's values back to back. In a string dictionary it is a count key plus one prefixed
 * block per index. In the database it is an array of Feed objects under 'feeds'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;

namespace ServiceMessages
{
  public class FeedList : IMessage
  {
    public List<Feed> feeds = new List<Feed>();

    #region IMessage implementation

    public FeedList() {}

    public void
    Serialize(Message message)
    {
      // A null list is written as a count of 0, which reads back as an empty list rather than
      // null.
      message.Add(this.feeds == null ? 0 : this.feeds.Count());
      if (this.feeds != null) {
        foreach (var v1 in this.feeds) {v1.Serialize(message);}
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
      // The list is emptied first, so each Feed is created fresh. Each one moves the shared offset
      // past its own values, so the next Feed starts where the last ended.
      var count = message.GetInt(offset++);
      if (this.feeds == null) {
        this.feeds = new List<Feed>();
      } else {
        this.feeds.Clear();
      }
      for (var i1 = 0; i1 < count; i1++) {
        Feed v1 = null;
        if (this.feeds.Count > i1) {
          v1 = this.feeds[i1];
        } else {
          v1 = new Feed();
          this.feeds.Add(v1);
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
      var feeds = new DatabaseArray();
      this.feeds.ForEach(o => { feeds.Add(o.ToDatabaseObject()); });
      result.Set("feeds", feeds);
      return result;
    }

    public void
    FromDatabaseObject(DatabaseObject dbObject)
    {
      // Loaded entries are added after any already in the list. A missing array leaves the list
      // unchanged.
      var feeds = dbObject.GetArray("feeds");
      if (feeds != null) {
        for (var i1 = 0; i1 < feeds.Count(); i1++) {
          var v1 = new Feed();
          v1.FromDatabaseObject(feeds.GetObject(i1));
          this.feeds.Add(v1);
        }
      }
    }

    #endregion
    
    #region SerializableStrings implementation

    public void
    SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "feeds@n", this.feeds.Count.ToString());
      for (var i1 = 0; i1 < this.feeds.Count; i1++) {
        var v1 = this.feeds[i1];
        if (v1 != null) {
          v1.SerializeIntoStrDictionary(_dict, _prefix + "feeds@" + i1.ToString() + ".");
        }
      }
    }

    public static FeedList
    DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      if (!_dict.ContainsKey(_prefix + "!")){return null;}
      var v1 = new FeedList();
      var _feeds_n = int.Parse(_dict[_prefix + "feeds@n"]);
      v1.feeds = new List<Feed>();
      // Each index is read under its own prefix. An index whose block has no '!' marker comes back
      // as a null entry.
      for (var i1 = 0; i1 < _feeds_n; i1++) {
        v1.feeds.Add(Feed.DeserializeFromStrDictionary(_dict, _prefix + "feeds@" + i1.ToString() + "."));
      }
      return v1;
    }

    #endregion

    #region IEquatable implementation

    public override bool
    Equals(object other)
    {
      var obj = other as FeedList;
      if (obj == null) {
        return false;
      }
      // The lists are equal when they have the same length and each pair of Feeds at the same
      // position is equal by Feed.Equals.
      return this.feeds.SequenceEqual(obj.feeds) && true;
    }

    #endregion

    #region IHashable implementation

    public override int
    GetHashCode()
    {
      var hash = 13;
      {
        hash = (hash * 7) + this.feeds.GetHashCode();
      }
      return hash;
    }

    #endregion

    #region IMessage implementation

    public FeedList
    Copy()
    {
      var m = Message.Create("FeedList");
      this.Serialize(m);
      var result = new FeedList();
      UInt32 o = 0;
      result.ParseFromMessage(m, ref o);
      return result;
    }

    #endregion
  }
}
