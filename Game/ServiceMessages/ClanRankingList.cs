/*
 * Wraps an ordered list of clan ranking entries and converts it between a positional Message, a
 * DatabaseObject array, a prefixed string dictionary and a deep copy. The message form is a count
 * followed by each entry's fields back to back. Because an entry's length depends on whether it
 * holds a clan, the entries can only be read in sequence through a shared offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;

namespace ServiceMessages
{
  public class ClanRankingList : IMessage
  {
    public List<ClanRankingEntry> entries = new List<ClanRankingEntry>();

    public ClanRankingList()
    {
    }

    public void Serialize(Message message)
    {
      // A null list is written as count 0 and reads back as an empty list.
      message.Add(entries == null ? 0 : entries.Count());
      if (entries != null)
      {
        foreach (var o in entries)
        {
          o.Serialize(message);
        }
      }
    }

    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }

    public void ParseFromMessage(Message message, ref uint offset)
    {
      var _entries_size = message.GetInt(offset++);
      if (entries == null)
      {
        entries = new List<ClanRankingEntry>();
      }
      else
      {
        // After Clear, the loop always takes the else branch, so each entry is a new instance.
        entries.Clear();
      }
      for (uint i = 0; i < _entries_size; i++)
      {
        ClanRankingEntry v = null;
        if (entries.Count > i)
        {
          v = entries[(int)i];
        }
        else
        {
          v = new ClanRankingEntry();
          entries.Add(v);
        }
        v.ParseFromMessage(message, ref offset);
      }
    }

    public DatabaseObject ToDatabaseObject()
    {
      var dbObject = new DatabaseObject();
      var entries = new DatabaseArray();
      this.entries.ForEach(o => entries.Add(o.ToDatabaseObject()));
      dbObject.Set("entries", entries);
      return dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject)
    {
      // A missing "entries" array leaves the list unchanged; otherwise entries are appended to it
      // without clearing it first.
      var entries = dbObject.GetArray("entries");
      if (entries != null)
      {
        for (int i = 0; i < entries.Count(); ++i)
        {
          var v = new ClanRankingEntry();
          v.FromDatabaseObject(entries.GetObject(i));
          this.entries.Add(v);
        }
      }
    }

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      // Example: three entries give "entries@n" = "3" and the entry prefixes "entries@0." to
      // "entries@2."; a null entry is counted but writes no keys, so it reads back as null.
      _dict.Add(_prefix + "entries@n", entries.Count.ToString());
      for (int i = 0; i < entries.Count; i++)
      {
        var _object = entries[i];
        if (_object != null)
        {
          _object.SerializeIntoStrDictionary(_dict, _prefix + "entries@" + i.ToString() + ".");
        }
      }
    }

    public static ClanRankingList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      if (!_dict.ContainsKey(_prefix + "!"))
      {
        return null;
      }

      var _object = new ClanRankingList();
      int entriesCount = int.Parse(_dict[_prefix + "entries@n"]);
      _object.entries = new List<ClanRankingEntry>();
      for (int i = 0; i < entriesCount; i++)
      {
        _object.entries.Add(ClanRankingEntry.DeserializeFromStrDictionary(_dict, _prefix + "entries@" + i.ToString() + "."));
      }
      return _object;
    }

    public override bool Equals(object other)
    {
      var o = other as ClanRankingList;
      if (o == null) { return false; }
      // Order matters: lists holding the same entries in another order are not equal.
      return entries.SequenceEqual(o.entries);
    }

    public override int GetHashCode()
    {
      var hash = 13;
      hash = hash * 7 + entries.GetHashCode();
      return hash;
    }

    public ClanRankingList Copy()
    {
      var m = Message.Create("ClanRankingList");
      Serialize(m);
      var copy = new ClanRankingList();
      uint offset = 0;
      copy.ParseFromMessage(m, ref offset);
      return copy;
    }
  }
}
