/*
 * Describes one player entry in a battle log, including an optional army, and converts it between
 * a positional Message, a DatabaseObject, a prefixed string dictionary and a deep copy. The army
 * is nested in each form: in the message it follows a presence flag, in the database it has an
 * "army_is_null" key, and in the string dictionary it sits under the "army." prefix with its own
 * marker key. Serialize and ParseFromMessage must keep the same field order, because every value
 * after the army is read from the offset that Army.ParseFromMessage leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;
using static Model.Season;

namespace ServiceMessages
{
  public class BattleLogPlayer : IMessage
  {
    public string uid = string.Empty;
    public string name = string.Empty;
    public string avatar = string.Empty;
    /// <summary>
    /// The enum is written as its integer value in every form and cast back without a range check,
    /// so any stored number loads.
    /// </summary>
    public AvatarBorder avatar_border = 0;
    public int rank = 0;
    public string flag = string.Empty;
    public string clan_banner = string.Empty;
    public Army army;
    public string gameMode = string.Empty;

    public BattleLogPlayer()
    {
    }

    public void Serialize(Message message)
    {
      message.Add(uid);
      message.Add(name);
      message.Add(avatar);
      message.Add((int)avatar_border);
      message.Add(rank);
      message.Add(flag);
      message.Add(clan_banner);
      // The boolean before the army tells the reader whether Army fields follow; without it the
      // reader could not know how many slots to consume before gameMode.
      if (army != null)
      {
        message.Add(true);
        army.Serialize(message);
      }
      else
      {
        message.Add(false);
      }
      message.Add(gameMode);
    }

    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }

    public void ParseFromMessage(Message message, ref uint offset)
    {
      uid = message.GetString(offset++);
      name = message.GetString(offset++);
      avatar = message.GetString(offset++);
      avatar_border = (AvatarBorder)message.GetInt(offset++);
      rank = message.GetInt(offset++);
      flag = message.GetString(offset++);
      clan_banner = message.GetString(offset++);
      // When the flag is false, the army field keeps whatever value it held before parsing and is
      // not reset.
      if (message.GetBoolean(offset++))
      {
        if (army == null)
        {
          army = new Army();
        }
        // The army reads its own fields and advances the shared offset, so gameMode is read from
        // the slot right after the army.
        army.ParseFromMessage(message, ref offset);
      }
      gameMode = message.GetString(offset++);
    }

    public DatabaseObject ToDatabaseObject()
    {
      var dbObject = new DatabaseObject();
      dbObject.Set("uid", uid);
      dbObject.Set("name", name);
      dbObject.Set("avatar", avatar);
      dbObject.Set("avatar_border", (int)avatar_border);
      dbObject.Set("rank", rank);
      dbObject.Set("flag", flag);
      dbObject.Set("clan_banner", clan_banner);
      // Written for every record, so FromDatabaseObject can clear an army that was stored as null.
      dbObject.Set("army_is_null", army == null);
      if (army != null)
      {
        dbObject.Set("army", army.ToDatabaseObject());
      }
      dbObject.Set("gameMode", gameMode);
      return dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject)
    {
      uid = dbObject.GetString("uid", string.Empty);
      name = dbObject.GetString("name", string.Empty);
      avatar = dbObject.GetString("avatar", string.Empty);
      avatar_border = (AvatarBorder)dbObject.GetInt("avatar_border", (int)(AvatarBorder)0);
      rank = dbObject.GetInt("rank", 0);
      flag = dbObject.GetString("flag", string.Empty);
      clan_banner = dbObject.GetString("clan_banner", string.Empty);
      bool? isArmyNull;
      // There are three outcomes: a true flag clears army; otherwise an "army" entry is parsed
      // into the existing or a new Army; with neither key, army is left unchanged.
      if ((isArmyNull = dbObject.GetBool("army_is_null")) == true && isArmyNull.HasValue)
      {
        if (army != null)
        {
          army = null;
        }
      }
      else if (dbObject.Contains("army"))
      {
        if (army == null)
        {
          army = new Army();
        }
        army.FromDatabaseObject(dbObject.GetObject("army"));
      }
      gameMode = dbObject.GetString("gameMode", string.Empty);
    }

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "uid", uid);
      _dict.Add(_prefix + "name", name);
      _dict.Add(_prefix + "avatar", avatar);
      _dict.Add(_prefix + "avatar_border", ((int)avatar_border).ToString());
      _dict.Add(_prefix + "rank", rank.ToString());
      _dict.Add(_prefix + "flag", flag);
      _dict.Add(_prefix + "clan_banner", clan_banner);
      if (army != null)
      {
        // Nested keys get the "army." prefix, so a player stored under prefix "p." has its army
        // marker at "p.army.!".
        army.SerializeIntoStrDictionary(_dict, _prefix + "army" + ".");
      }
      _dict.Add(_prefix + "gameMode", gameMode);
    }

    public static BattleLogPlayer DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      if (!_dict.ContainsKey(_prefix + "!"))
      {
        return null;
      }

      var _object = new BattleLogPlayer();
      _object.uid = _dict[_prefix + "uid"];
      _object.name = _dict[_prefix + "name"];
      _object.avatar = _dict[_prefix + "avatar"];
      _object.avatar_border = (AvatarBorder)int.Parse(_dict[_prefix + "avatar_border"]);
      _object.rank = int.Parse(_dict[_prefix + "rank"]);
      _object.flag = _dict[_prefix + "flag"];
      _object.clan_banner = _dict[_prefix + "clan_banner"];
      // Returns null when no army marker was written, which is how a null army survives the round
      // trip.
      _object.army = Army.DeserializeFromStrDictionary(_dict, _prefix + "army" + ".");
      _object.gameMode = _dict[_prefix + "gameMode"];
      return _object;
    }

    /// <summary>
    /// object.Equals on the army treats two null armies as equal and never calls Equals on a null
    /// reference.
    /// </summary>
    public override bool Equals(object other)
    {
      var o = other as BattleLogPlayer;
      if (o == null) { return false; }
      return
        uid.Equals(o.uid) &&
        name.Equals(o.name) &&
        avatar.Equals(o.avatar) &&
        avatar_border.Equals(o.avatar_border) &&
        rank.Equals(o.rank) &&
        flag.Equals(o.flag) &&
        clan_banner.Equals(o.clan_banner) &&
        object.Equals(army, o.army) &&
        gameMode.Equals(o.gameMode);
    }

    public override int GetHashCode()
    {
      var hash = 13;
      hash = hash * 7 + uid.GetHashCode();
      hash = hash * 7 + name.GetHashCode();
      hash = hash * 7 + avatar.GetHashCode();
      hash = hash * 7 + avatar_border.GetHashCode();
      hash = hash * 7 + rank.GetHashCode();
      hash = hash * 7 + flag.GetHashCode();
      hash = hash * 7 + clan_banner.GetHashCode();
      // A null army adds 0, which matches Equals treating two null armies as equal.
      hash = hash * 7 + (army == null ? 0 : army.GetHashCode());
      hash = hash * 7 + gameMode.GetHashCode();
      return hash;
    }

    /// <summary>
    /// Every nested object in the copy, the army included, is a new instance parsed from the
    /// message.
    /// </summary>
    public BattleLogPlayer Copy()
    {
      var m = Message.Create("BattleLogPlayer");
      Serialize(m);
      var copy = new BattleLogPlayer();
      uint offset = 0;
      copy.ParseFromMessage(m, ref offset);
      return copy;
    }
  }
}
