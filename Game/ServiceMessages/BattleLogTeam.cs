/*
 * Holds one side of a battle log, namely its players in order, the stars earned and two outcome
 * flags, and offers the same four conversions as the other messages. The player list is stored as
 * a count followed by each player's own fields, so the message reader needs the count to know how
 * many nested players to parse before it reaches stars. In the string dictionary the count sits
 * under "players@n" and each player under "players@<index>.".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;
using InGame.Utils;

namespace ServiceMessages
{
  public class BattleLogTeam : IMessage
  {
    public List<BattleLogPlayer> players = new List<BattleLogPlayer>();
    public int stars = 0;
    public bool invokerDestroyed = false;
    public bool hasRetreated = false;

    public BattleLogTeam()
    {
    }

    public void Serialize(Message message)
    {
      // A null list is written as count 0, so it reads back as an empty list, not null.
      message.Add(players == null ? 0 : players.Count());
      if (players != null)
      {
        foreach (var o in players)
        {
          o.Serialize(message);
        }
      }
      message.Add(stars);
      message.Add(invokerDestroyed);
      message.Add(hasRetreated);
    }

    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }

    public void ParseFromMessage(Message message, ref uint offset)
    {
      var _players_size = message.GetInt(offset++);
      if (players == null)
      {
        players = new List<BattleLogPlayer>();
      }
      else
      {
        // Clearing empties the list, so in the loop below Count is never above i and every player
        // is created fresh and appended.
        players.Clear();
      }
      for (uint i = 0; i < _players_size; i++)
      {
        BattleLogPlayer v = null;
        if (players.Count > i)
        {
          v = players[(int)i];
        }
        else
        {
          v = new BattleLogPlayer();
          players.Add(v);
        }
        // Each player advances the shared offset by its own length, which varies with whether it
        // carries an army.
        v.ParseFromMessage(message, ref offset);
      }
      stars = message.GetInt(offset++);
      invokerDestroyed = message.GetBoolean(offset++);
      hasRetreated = message.GetBoolean(offset++);
    }

    public DatabaseObject ToDatabaseObject()
    {
      var dbObject = new DatabaseObject();
      var players = new DatabaseArray();
      this.players.ForEach(o => players.Add(o.ToDatabaseObject()));
      dbObject.Set("players", players);
      dbObject.Set("stars", stars);
      dbObject.Set("invokerDestroyed", invokerDestroyed);
      dbObject.Set("hasRetreated", hasRetreated);
      return dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject)
    {
      // Players read from the database are appended to the current list, which is not cleared
      // first; a missing array adds nothing.
      var players = dbObject.GetArray("players");
      if (players != null)
      {
        for (int i = 0; i < players.Count(); ++i)
        {
          var v = new BattleLogPlayer();
          v.FromDatabaseObject(players.GetObject(i));
          this.players.Add(v);
        }
      }
      stars = dbObject.GetInt("stars", 0);
      invokerDestroyed = dbObject.GetBool("invokerDestroyed", false);
      hasRetreated = dbObject.GetBool("hasRetreated", false);
    }

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      // The count includes null entries, which write no keys; on reading, such a slot has no
      // marker and comes back as null.
      _dict.Add(_prefix + "players@n", players.Count.ToString());
      for (int i = 0; i < players.Count; i++)
      {
        var _object = players[i];
        if (_object != null)
        {
          _object.SerializeIntoStrDictionary(_dict, _prefix + "players@" + i.ToString() + ".");
        }
      }
      _dict.Add(_prefix + "stars", stars.ToString());
      _dict.Add(_prefix + "invokerDestroyed", invokerDestroyed ? "1" : "0");
      _dict.Add(_prefix + "hasRetreated", hasRetreated ? "1" : "0");
    }

    public static BattleLogTeam DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      if (!_dict.ContainsKey(_prefix + "!"))
      {
        return null;
      }

      var _object = new BattleLogTeam();
      int playersCount = int.Parse(_dict[_prefix + "players@n"]);
      _object.players = new List<BattleLogPlayer>();
      for (int i = 0; i < playersCount; i++)
      {
        _object.players.Add(BattleLogPlayer.DeserializeFromStrDictionary(_dict, _prefix + "players@" + i.ToString() + "."));
      }
      _object.stars = int.Parse(_dict[_prefix + "stars"]);
      _object.invokerDestroyed = _dict[_prefix + "invokerDestroyed"] == "1";
      _object.hasRetreated = _dict[_prefix + "hasRetreated"] == "1";
      return _object;
    }

    /// <summary>
    /// Player lists are compared element by element in order, so the same players in a different
    /// order are not equal.
    /// </summary>
    public override bool Equals(object other)
    {
      var o = other as BattleLogTeam;
      if (o == null) { return false; }
      return
        players.SequenceEqual(o.players) &&
        stars.Equals(o.stars) &&
        invokerDestroyed.Equals(o.invokerDestroyed) &&
        hasRetreated.Equals(o.hasRetreated);
    }

    public override int GetHashCode()
    {
      var hash = 13;
      // Combines each player's hash in order, matching the content comparison in Equals.
      hash = hash * 7 + players.ItemsHash();
      hash = hash * 7 + stars.GetHashCode();
      hash = hash * 7 + invokerDestroyed.GetHashCode();
      hash = hash * 7 + hasRetreated.GetHashCode();
      return hash;
    }

    /// <summary>
    /// Every player in the copy is a new instance parsed from the message, not a shared reference.
    /// </summary>
    public BattleLogTeam Copy()
    {
      var m = Message.Create("BattleLogTeam");
      Serialize(m);
      var copy = new BattleLogTeam();
      uint offset = 0;
      copy.ParseFromMessage(m, ref offset);
      return copy;
    }
  }
}
