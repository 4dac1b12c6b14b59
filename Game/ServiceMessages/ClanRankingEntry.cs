/*
 * Pairs a clan's ranking with its previous season's ranking and an optional ClanInfo, and converts
 * them between a positional Message, a DatabaseObject, a prefixed string dictionary and a deep
 * copy. Both rankings travel as 64-bit values in every form. The clan uses the same
 * optional-object scheme as the other messages: a presence flag in the message, a "clan_is_null"
 * key in the database, and a "clan." prefix with its own marker in the string dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;

namespace ServiceMessages
{
  public class ClanRankingEntry : IMessage
  {
    public long last_season_ranking;
    public long ranking;
    public ClanInfo clan;

    public ClanRankingEntry()
    {
    }

    public void Serialize(Message message)
    {
      message.Add(last_season_ranking);
      message.Add(ranking);
      if (clan != null)
      {
        message.Add(true);
        clan.Serialize(message);
      }
      else
      {
        message.Add(false);
      }
    }

    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }

    public void ParseFromMessage(Message message, ref uint offset)
    {
      last_season_ranking = message.GetLong(offset++);
      ranking = message.GetLong(offset++);
      // If the flag is false, clan keeps any value it had before this call.
      if (message.GetBoolean(offset++))
      {
        if (clan == null)
        {
          clan = new ClanInfo();
        }
        clan.ParseFromMessage(message, ref offset);
      }
    }

    public DatabaseObject ToDatabaseObject()
    {
      var dbObject = new DatabaseObject();
      dbObject.Set("last_season_ranking", last_season_ranking);
      dbObject.Set("ranking", ranking);
      dbObject.Set("clan_is_null", clan == null);
      if (clan != null)
      {
        dbObject.Set("clan", clan.ToDatabaseObject());
      }
      return dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject)
    {
      last_season_ranking = dbObject.GetLong("last_season_ranking", 0);
      ranking = dbObject.GetLong("ranking", 0);
      bool? isClanNull;
      // A true "clan_is_null" clears the clan; otherwise a "clan" entry is loaded into the
      // existing or a new ClanInfo, and with neither key the clan stays as it was.
      if ((isClanNull = dbObject.GetBool("clan_is_null")) == true && isClanNull.HasValue)
      {
        if (clan != null)
        {
          clan = null;
        }
      }
      else if (dbObject.Contains("clan"))
      {
        if (clan == null)
        {
          clan = new ClanInfo();
        }
        clan.FromDatabaseObject(dbObject.GetObject("clan"));
      }
    }

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "last_season_ranking", last_season_ranking.ToString());
      _dict.Add(_prefix + "ranking", ranking.ToString());
      if (clan != null)
      {
        clan.SerializeIntoStrDictionary(_dict, _prefix + "clan" + ".");
      }
    }

    public static ClanRankingEntry DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
      if (!_dict.ContainsKey(_prefix + "!"))
      {
        return null;
      }

      var _object = new ClanRankingEntry();
      // A missing key throws on lookup and non-numeric text makes long.Parse throw, so a marker
      // without its fields fails instead of loading defaults.
      _object.last_season_ranking = long.Parse(_dict[_prefix + "last_season_ranking"]);
      _object.ranking = long.Parse(_dict[_prefix + "ranking"]);
      _object.clan = ClanInfo.DeserializeFromStrDictionary(_dict, _prefix + "clan" + ".");
      return _object;
    }

    public override bool Equals(object other)
    {
      var o = other as ClanRankingEntry;
      if (o == null) { return false; }
      return
        last_season_ranking.Equals(o.last_season_ranking) &&
        ranking.Equals(o.ranking) &&
        object.Equals(clan, o.clan);
    }

    public override int GetHashCode()
    {
      var hash = 13;
      hash = hash * 7 + last_season_ranking.GetHashCode();
      hash = hash * 7 + ranking.GetHashCode();
      // Example: with last_season_ranking 2, ranking 3 and no clan, the hash is 13*7+2=93, then
      // 93*7+3=654, then 654*7+0=4578.
      hash = hash * 7 + (clan == null ? 0 : clan.GetHashCode());
      return hash;
    }

    public ClanRankingEntry Copy()
    {
      var m = Message.Create("ClanRankingEntry");
      Serialize(m);
      var copy = new ClanRankingEntry();
      uint offset = 0;
      copy.ParseFromMessage(m, ref offset);
      return copy;
    }
  }
}
