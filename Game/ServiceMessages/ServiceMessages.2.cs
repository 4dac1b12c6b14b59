/*
 * Defines message types for a clan box with per-user contributions, an incremental update to that
 * box, a campaign battle outcome, and ranking entries with their lists and live in-battle flags.
 * Each type has three parallel encodings that must stay in step with its fields. The first is a
 * positional Message: Serialize appends values, and ParseFromMessage reads them back in the same
 * order through a shared offset. The second is a Persistence.DatabaseObject keyed by field name,
 * and the third is a flat string dictionary whose keys carry a prefix path. Container types pass
 * the same offset or a longer prefix down to nested types, so a nested object's fields sit inline
 * inside its parent's encoding, and Copy makes a deep copy by running Serialize and
 * ParseFromMessage back to back.
 */
using System;
using Common;
using Model;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace ServiceMessages
{
  /// <summary>
  /// Holds a skull total, three timestamps and the list of per-user contributions; the timestamps
  /// default to DateTime.MinValue, which FromDatabaseObject also uses when a key is absent.
  /// </summary>
  public class ClanBox : IMessage
  {   public int  skulls;   public System.DateTime  started = System.DateTime.MinValue;   public System.DateTime  finished = System.DateTime.MinValue;   public System.DateTime  lastUpdated = System.DateTime.MinValue;   public List<ServiceMessages.ClanBoxContribution> contribution = new List<ServiceMessages.ClanBoxContribution>();   
    public ClanBox()  {    }
    
    /// <summary>
    /// Writes one Message slot per scalar, each DateTime first turned into text by
    /// StringDate.String, then the contribution count, then each contribution's own slots inline;
    /// ParseFromMessage must read in exactly this order.
    /// </summary>
    public void Serialize(Message message)
    {   message.Add(skulls);   message.Add(StringDate.String(started));   message.Add(StringDate.String(finished));   message.Add(StringDate.String(lastUpdated));    
       // A null list is written as a count of 0, so it parses back as an empty list rather than
       // null.
       message.Add(contribution == null ? 0 : contribution.Count());
      if (contribution != null)
      {
        foreach (ClanBoxContribution val_parseobj in contribution)
        {
          val_parseobj.Serialize(message);
        }
      }
    }
    
    /// <summary>
    /// Starts reading at slot 0, for a message that holds only this object.
    /// </summary>
    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }
    
    /// <summary>
    /// Reads one slot per field and moves offset past everything it consumed, nested contributions
    /// included, so a caller parsing a larger message can continue right after this object.
    /// </summary>
    public void ParseFromMessage(Message message, ref uint offset)
    {   skulls	 = message.GetInt(offset++);   started	 = StringDate.DateTime(message.GetString(offset++));   finished	 = StringDate.DateTime(message.GetString(offset++));   lastUpdated	 = StringDate.DateTime(message.GetString(offset++));    
       // Example: a box with two contributions takes 4 + 1 + 2×2 = 9 slots, with the count at
       // offset+4 from where this object starts.
       int contribution_n = message.GetInt(offset++);
      // The list is emptied before reading, so parsed contributions replace earlier ones instead
      // of being added to them.
      if (contribution == null)
        contribution = new List<ServiceMessages.ClanBoxContribution>();
      else
        contribution.Clear();
      // The count is an int and i a uint, so C# compares them as long; a negative count gives no
      // iterations rather than a huge loop.
      for (uint i = 0; i < contribution_n; i++)
      {
        ClanBoxContribution val_parseobj = null;
        if (contribution.Count > i)
          val_parseobj = contribution[(int)i];
        else
        {
          val_parseobj = new ClanBoxContribution();
          contribution.Add(val_parseobj);
        }
        // Passing offset by ref lets each contribution use its two slots and leaves offset at the
        // next one.
        val_parseobj.ParseFromMessage(message, ref offset);
      }
    }
    
    /// <summary>
    /// Stores the DateTime values directly, not as StringDate strings, and stores the contributions
    /// as a DatabaseArray of nested objects under "contribution".
    /// </summary>
    public Persistence.DatabaseObject ToDatabaseObject()
    {
      Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
      dbObject.Set("skulls", skulls);
      dbObject.Set("started", started);
      dbObject.Set("finished", finished);
      dbObject.Set("lastUpdated", lastUpdated);
      Persistence.DatabaseArray contribution   = new Persistence.DatabaseArray();
      // The local array shadows the field, so this.contribution names the list being read; the
      // field must not be null here or ForEach throws.
      this.contribution.ForEach(o => (contribution).Add(o.ToDatabaseObject()));
      dbObject.Set("contribution", contribution);
      return dbObject;
    }
    
    /// <summary>
    /// Missing scalar keys fall back to 0 and DateTime.MinValue, and a missing "contribution" array
    /// leaves the list untouched.
    /// </summary>
    public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
    { skulls = dbObject.GetInt("skulls", 0);
      started = dbObject.GetDateTime("started", System.DateTime.MinValue);
      finished = dbObject.GetDateTime("finished", System.DateTime.MinValue);
      lastUpdated = dbObject.GetDateTime("lastUpdated", System.DateTime.MinValue);
      // Each stored element becomes a new ClanBoxContribution appended to the current list, which
      // is not cleared first, so loading into a fresh ClanBox gives exactly the stored entries.
      Persistence.DatabaseArray contributionarray = dbObject.GetArray("contribution");
      if (contributionarray != null) {
        for (int i = 0; i < contributionarray.Count(); i++) {
          var db_contribution = new ClanBoxContribution();
          db_contribution.FromDatabaseObject(contributionarray.GetObject(i));
          contribution.Add(db_contribution);
        }
      }
    }
    /// <summary>
    /// Flattens the box into string keys under _prefix; Dictionary.Add throws on a duplicate key,
    /// so one dictionary can hold only one object per prefix.
    /// </summary>
    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
        // The "!" key with a null value marks that an object exists at this prefix;
        // DeserializeFromStrDictionary returns null when it is absent.
        _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "skulls" , skulls.ToString());
      _dict.Add(_prefix + "started" , StringDate.String(started));
      _dict.Add(_prefix + "finished" , StringDate.String(finished));
      _dict.Add(_prefix + "lastUpdated" , StringDate.String(lastUpdated));
      _dict.Add(_prefix + "contribution@n" , contribution.Count.ToString());
      for (int i = 0; i < contribution.Count; i++) {
        var val_contribution = contribution[i];
        // A null element writes no keys but is still counted, so on reading, that index finds no
        // "!" marker and comes back as null in the same position.
        if (val_contribution != null)
          val_contribution.SerializeIntoStrDictionary(_dict, _prefix + "contribution@" + i.ToString() + ".");
      }
    }
    /// <summary>
    /// Builds a new box from the keys that SerializeIntoStrDictionary wrote with the same prefix; a
    /// missing field key throws KeyNotFoundException, and a non-numeric count or skulls value
    /// throws from int.Parse.
    /// </summary>
    public static ClanBox DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
      if (!_dict.ContainsKey(_prefix + "!")) return null;
      var val_new = new ClanBox();
      val_new.skulls = int.Parse(_dict[_prefix + "skulls"]);
      val_new.started = StringDate.DateTime(_dict[_prefix + "started"]);
      val_new.finished = StringDate.DateTime(_dict[_prefix + "finished"]);
      val_new.lastUpdated = StringDate.DateTime(_dict[_prefix + "lastUpdated"]);
      // The element count comes from "contribution@n", not from scanning keys, so indexed keys
      // beyond it are ignored.
      int val_new_contribution_num = int.Parse(_dict[_prefix + "contribution@n"]);
      val_new.contribution = new List<ClanBoxContribution>();
      for (int i = 0; i < val_new_contribution_num; i++) {
        val_new.contribution.Add(ClanBoxContribution.DeserializeFromStrDictionary(_dict, _prefix + "contribution@" + i.ToString() + "."));
      }
      return val_new;
    }

    
    /// <summary>
    /// Compares every field; contributions must be equal element by element and in the same order,
    /// using ClanBoxContribution.Equals.
    /// </summary>
    public override bool Equals(object other)
    {
			var o = other as ClanBox;
			if (o==null) return false;
			return skulls.Equals(o.skulls) &&started.Equals(o.started) &&finished.Equals(o.finished) &&lastUpdated.Equals(o.lastUpdated) &&
			contribution.SequenceEqual(o.contribution) &&
			true;
    }
    public override int GetHashCode()
    {
      unchecked
      {
        // Starts from 13 and folds in each field as hash*7 + fieldHash, and unchecked lets the sum
        // wrap on overflow instead of throwing. Example: skulls = 5 gives 13*7 + 5 = 96 before the
        // first timestamp is mixed in, since an int hashes to its own value.
        int hash = 13;
		hash = hash * 7 +skulls.GetHashCode();
		hash = hash * 7 +started.GetHashCode();
		hash = hash * 7 +finished.GetHashCode();
		hash = hash * 7 +lastUpdated.GetHashCode();
		hash = hash * 7 +contribution.GetHashCode();
		return hash;
      }
    }
    
	/// <summary>
	/// Deep copy by round trip: ParseFromMessage creates new nested contributions, so later edits
	/// to the copy do not reach this instance.
	/// </summary>
	public ClanBox Copy()
	{
		Message message = Message.Create("ClanBox");
		Serialize(message);
		ClanBox obj = new ClanBox();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
    

    
  }
  
  /// <summary>
  /// One user's share of a clan box: a user id string and an integer amount, taking two Message
  /// slots in that order.
  /// </summary>
  public class ClanBoxContribution : IMessage
  {   public string  userId = string.Empty;   public int  contribution;   
    public ClanBoxContribution()  {    }
    
    public void Serialize(Message message)
    {   message.Add(userId);   message.Add(contribution);    
       }
    
    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }
    
    /// <summary>
    /// Reads userId then contribution and advances offset by two, leaving the rest of the message
    /// alone.
    /// </summary>
    public void ParseFromMessage(Message message, ref uint offset)
    {   userId	 = message.GetString(offset++);   contribution	 = message.GetInt(offset++);    
    }
    
    public Persistence.DatabaseObject ToDatabaseObject()
    {
      Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
      dbObject.Set("userId", userId);
      dbObject.Set("contribution", contribution);
      return dbObject;
    }
    
    /// <summary>
    /// A missing userId falls back to an empty string and a missing amount to 0.
    /// </summary>
    public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
    { userId = dbObject.GetString("userId", string.Empty);
      contribution = dbObject.GetInt("contribution", 0);
    }
    /// <summary>
    /// The user id is stored as the raw string and the amount as its ToString text, which
    /// DeserializeFromStrDictionary reads back with int.Parse.
    /// </summary>
    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
        _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "userId" , userId);
      _dict.Add(_prefix + "contribution" , contribution.ToString());
    }
    public static ClanBoxContribution DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
      if (!_dict.ContainsKey(_prefix + "!")) return null;
      var val_new = new ClanBoxContribution();
      val_new.userId = _dict[_prefix + "userId"];
      val_new.contribution = int.Parse(_dict[_prefix + "contribution"]);
      return val_new;
    }

    
    /// <summary>
    /// Equal when both the user id and the amount match; userId.Equals is called on this instance's
    /// id, so it must not be null.
    /// </summary>
    public override bool Equals(object other)
    {
			var o = other as ClanBoxContribution;
			if (o==null) return false;
			return userId.Equals(o.userId) &&contribution.Equals(o.contribution) &&
			true;
    }
    /// <summary>
    /// Example: an amount of 3 gives hash = h*7 + 3, where h is 13*7 plus the id's string hash.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 13;
		hash = hash * 7 +userId.GetHashCode();
		hash = hash * 7 +contribution.GetHashCode();
		return hash;
      }
    }
    
    
	/// <summary>
	/// Deep copy through a two-slot Message round trip.
	/// </summary>
	public ClanBoxContribution Copy()
	{
		Message message = Message.Create("ClanBoxContribution");
		Serialize(message);
		ClanBoxContribution obj = new ClanBoxContribution();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
    

    
  }
  
  /// <summary>
  /// An incremental change to a clan box: a skull amount, an optional single contribution, and a
  /// timestamp that defaults to the UTC time of construction.
  /// </summary>
  public class ClanBoxUpdate : IMessage
  {   public int  skulls;   public ServiceMessages.ClanBoxContribution  contribution;   public System.DateTime  lastUpdated = System.DateTime.UtcNow;   
    public ClanBoxUpdate()  {    }
    
    /// <summary>
    /// Writes skulls and the timestamp, then a boolean presence flag, and the contribution's own
    /// slots only when the flag is true. Example: with no contribution this takes 3 slots, with one
    /// it takes 5.
    /// </summary>
    public void Serialize(Message message)
    {   message.Add(skulls);   message.Add(StringDate.String(lastUpdated));    
        if (contribution != null) {
      message.Add(true);
      contribution.Serialize(message);
      } else {
        message.Add(false);
      }
    }
    
    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }
    
    /// <summary>
    /// The boolean in the third slot decides whether a nested contribution follows; reading must
    /// consume it even when false, or every later slot would be misread.
    /// </summary>
    public void ParseFromMessage(Message message, ref uint offset)
    {   skulls	 = message.GetInt(offset++);   lastUpdated	 = StringDate.DateTime(message.GetString(offset++));    
        // A false flag leaves the current contribution as it was rather than setting it to null; a
        // true flag reuses an existing instance and overwrites it.
        if (message.GetBoolean(offset++)) {
        if (contribution == null)   contribution = new ClanBoxContribution();
        contribution.ParseFromMessage(message, ref offset);
      }
    }
    
    /// <summary>
    /// Writes an explicit "contribution_is_null" flag next to the optional nested object, so
    /// reading can tell a stored null from a key that is simply absent.
    /// </summary>
    public Persistence.DatabaseObject ToDatabaseObject()
    {
      Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
      dbObject.Set("skulls", skulls);
      dbObject.Set("lastUpdated", lastUpdated);
            dbObject.Set("contribution_is_null", contribution == null);
      if (contribution != null)
        dbObject.Set("contribution", contribution.ToDatabaseObject());
      return dbObject;
    }
    
    public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
    { skulls = dbObject.GetInt("skulls", 0);
      // A missing timestamp falls back to the current UTC time, matching the field initializer.
      lastUpdated = dbObject.GetDateTime("lastUpdated", System.DateTime.UtcNow);
      // There are three outcomes: a true null flag clears the field, a present "contribution" key
      // loads into the existing or a new instance, and if neither is present the field keeps its
      // value; a missing or null flag counts as false.
      if (dbObject.GetBool("contribution_is_null") ?? false) { 
        if (contribution != null) contribution = null;
      } else if (dbObject.Contains("contribution")) {
        if (contribution == null) contribution = new ClanBoxContribution();
        contribution.FromDatabaseObject(dbObject.GetObject("contribution"));
      }
    }
    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
        _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "skulls" , skulls.ToString());
      _dict.Add(_prefix + "lastUpdated" , StringDate.String(lastUpdated));
      // A null contribution writes no keys at all; the reader then finds no "contribution.!"
      // marker and gives null.
      if (contribution != null)
        contribution.SerializeIntoStrDictionary(_dict, _prefix + "contribution" + ".");
    }
    public static ClanBoxUpdate DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
      if (!_dict.ContainsKey(_prefix + "!")) return null;
      var val_new = new ClanBoxUpdate();
      val_new.skulls = int.Parse(_dict[_prefix + "skulls"]);
      val_new.lastUpdated = StringDate.DateTime(_dict[_prefix + "lastUpdated"]);
      // Returns null when the nested "!" marker is missing, which restores a contribution that was
      // null when written.
      val_new.contribution = ClanBoxContribution.DeserializeFromStrDictionary(_dict, _prefix + "contribution" + ".");
      return val_new;
    }

    
    /// <summary>
    /// A null contribution on this instance skips that comparison; a non-null one is compared with
    /// ClanBoxContribution.Equals, which returns false for a null argument.
    /// </summary>
    public override bool Equals(object other)
    {
			var o = other as ClanBoxUpdate;
			if (o==null) return false;
			return skulls.Equals(o.skulls) &&lastUpdated.Equals(o.lastUpdated) &&
			(contribution == null || contribution.Equals(o.contribution)) &&
			true;
    }
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 13;
		hash = hash * 7 +skulls.GetHashCode();
		hash = hash * 7 +lastUpdated.GetHashCode();
		// A null contribution adds 0, so the hash is defined whether or not the optional object is
		// present.
		hash = hash * 7 + (contribution == null ? 0 : contribution.GetHashCode());
		return hash;
      }
    }
    
	public ClanBoxUpdate Copy()
	{
		Message message = Message.Create("ClanBoxUpdate");
		Serialize(message);
		ClanBoxUpdate obj = new ClanBoxUpdate();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
    

    
  }
  
  /// <summary>
  /// Records a campaign battle's outcome as a Model.Campaign.Status plus the time it ended, which
  /// defaults to the UTC time of construction.
  /// </summary>
  public class CampaignBattle : IMessage
  {   public Model.Campaign.Status  status;   public System.DateTime  ended = System.DateTime.UtcNow;   
    public CampaignBattle()  {    }
    
    /// <summary>
    /// The enum travels as its underlying int, so the numeric values of Model.Campaign.Status must
    /// stay stable for messages written earlier to parse correctly.
    /// </summary>
    public void Serialize(Message message)
    {   message.Add((int)status);   message.Add(StringDate.String(ended));    
       }
    
    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }
    
    /// <summary>
    /// Casting the int back to the enum accepts any number, including one with no named member; no
    /// range check is made here.
    /// </summary>
    public void ParseFromMessage(Message message, ref uint offset)
    {   status	 = (Model.Campaign.Status)message.GetInt(offset++);   ended	 = StringDate.DateTime(message.GetString(offset++));    
    }
    
    public Persistence.DatabaseObject ToDatabaseObject()
    {
      Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
      dbObject.Set("status", (int)status);
      dbObject.Set("ended", ended);
      return dbObject;
    }
    
    /// <summary>
    /// A missing status becomes the enum value 0 and a missing end time the current UTC time.
    /// </summary>
    public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
    { status = (Model.Campaign.Status)dbObject.GetInt("status", 0);
      ended = dbObject.GetDateTime("ended", System.DateTime.UtcNow);
    }
    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
        _dict.Add(_prefix + "!", null);
      // The dictionary also holds the number, not the member name, e.g. "status" = "2" for the
      // member whose value is 2.
      _dict.Add(_prefix + "status" , ((int)status).ToString());
      _dict.Add(_prefix + "ended" , StringDate.String(ended));
    }
    public static CampaignBattle DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
      if (!_dict.ContainsKey(_prefix + "!")) return null;
      var val_new = new CampaignBattle();
      // int.Parse throws if the stored text is not a number; the cast itself never fails.
      val_new.status = (Model.Campaign.Status)int.Parse(_dict[_prefix + "status"]);
      val_new.ended = StringDate.DateTime(_dict[_prefix + "ended"]);
      return val_new;
    }

    
    public override bool Equals(object other)
    {
			var o = other as CampaignBattle;
			if (o==null) return false;
			return status.Equals(o.status) &&ended.Equals(o.ended) &&
			true;
    }
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 13;
		hash = hash * 7 +status.GetHashCode();
		hash = hash * 7 +ended.GetHashCode();
		return hash;
      }
    }
    
	public CampaignBattle Copy()
	{
		Message message = Message.Create("CampaignBattle");
		Serialize(message);
		CampaignBattle obj = new CampaignBattle();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
    

    
  }
  
  /// <summary>
  /// One player's place in a ranking, with the previous season's place, an optional public profile
  /// and whether the player is in a battle; the attribute only changes how an instance appears in
  /// the debugger.
  /// </summary>
  [System.Diagnostics.DebuggerDisplayAttribute("{ranking} pub[{pub.id} ({pub.username} UID:{pub.usercode})]")]
  public class RankingEntry : IMessage
  {   public long  last_season_ranking;   public long  ranking;   public ServiceMessages.PublicProfile  pub;   public bool  inBattle;   
    public RankingEntry()  {    }
    
    /// <summary>
    /// Slot order is last_season_ranking, ranking, presence flag, the profile's slots when present,
    /// then inBattle; because the profile sits inline, inBattle's position depends on how many
    /// slots PublicProfile writes.
    /// </summary>
    public void Serialize(Message message)
    {   message.Add(last_season_ranking);   message.Add(ranking);    
        if (pub != null) {
      message.Add(true);
      pub.Serialize(message);
      } else {
        message.Add(false);
      }   message.Add(inBattle);    
    }
    
    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }
    
    /// <summary>
    /// Mirrors Serialize: the flag must be read before the profile and inBattle after it, with the
    /// shared offset carried across the nested call.
    /// </summary>
    public void ParseFromMessage(Message message, ref uint offset)
    {   last_season_ranking	 = message.GetLong(offset++);   ranking	 = message.GetLong(offset++);    
        // A false flag leaves any existing pub untouched, and a true flag reuses an existing
        // instance.
        if (message.GetBoolean(offset++)) {
        if (pub == null)   pub = new PublicProfile();
        pub.ParseFromMessage(message, ref offset);
      }   inBattle	 = message.GetBoolean(offset++);    
    }
    
    public Persistence.DatabaseObject ToDatabaseObject()
    {
      Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
      dbObject.Set("last_season_ranking", last_season_ranking);
      dbObject.Set("ranking", ranking);
            dbObject.Set("pub_is_null", pub == null);
      if (pub != null)
        dbObject.Set("pub", pub.ToDatabaseObject());
      dbObject.Set("inBattle", inBattle);
      return dbObject;
    }
    
    /// <summary>
    /// Missing rankings fall back to 0L; pub follows the same null-flag rules as the other optional
    /// nested objects in this file.
    /// </summary>
    public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
    { last_season_ranking = dbObject.GetLong("last_season_ranking", 0L);
      ranking = dbObject.GetLong("ranking", 0L);
      if (dbObject.GetBool("pub_is_null") ?? false) { 
        if (pub != null) pub = null;
      } else if (dbObject.Contains("pub")) {
        if (pub == null) pub = new PublicProfile();
        pub.FromDatabaseObject(dbObject.GetObject("pub"));
      }
      // A missing inBattle key falls back to false.
      inBattle = dbObject.GetBool("inBattle", false);
    }
    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
        _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "last_season_ranking" , last_season_ranking.ToString());
      _dict.Add(_prefix + "ranking" , ranking.ToString());
      if (pub != null)
        pub.SerializeIntoStrDictionary(_dict, _prefix + "pub" + ".");
      // The bool is stored as "1" or "0"; the reader treats only "1" as true, so any other text
      // reads as false.
      _dict.Add(_prefix + "inBattle" , inBattle ? "1" : "0");
    }
    public static RankingEntry DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
      if (!_dict.ContainsKey(_prefix + "!")) return null;
      var val_new = new RankingEntry();
      val_new.last_season_ranking = long.Parse(_dict[_prefix + "last_season_ranking"]);
      val_new.ranking = long.Parse(_dict[_prefix + "ranking"]);
      val_new.pub = PublicProfile.DeserializeFromStrDictionary(_dict, _prefix + "pub" + ".");
      // A missing "inBattle" key throws KeyNotFoundException here instead of defaulting to false.
      val_new.inBattle = _dict[_prefix + "inBattle"] == "1";
      return val_new;
    }

    
    /// <summary>
    /// pub is compared through PublicProfile.Equals unless it is null on this side, in which case
    /// it is not compared.
    /// </summary>
    public override bool Equals(object other)
    {
			var o = other as RankingEntry;
			if (o==null) return false;
			return last_season_ranking.Equals(o.last_season_ranking) &&ranking.Equals(o.ranking) &&
			(pub == null || pub.Equals(o.pub)) &&inBattle.Equals(o.inBattle) &&
			true;
    }
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 13;
		hash = hash * 7 +last_season_ranking.GetHashCode();
		hash = hash * 7 +ranking.GetHashCode();
		hash = hash * 7 + (pub == null ? 0 : pub.GetHashCode());
		hash = hash * 7 +inBattle.GetHashCode();
		return hash;
      }
    }
    
	public RankingEntry Copy()
	{
		Message message = Message.Create("RankingEntry");
		Serialize(message);
		RankingEntry obj = new RankingEntry();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
    

    
  }
  
  /// <summary>
  /// A ranking table: an ordered list of entries whose order is kept through every encoding.
  /// </summary>
  public class RankingList : IMessage
  {   public List<ServiceMessages.RankingEntry> entries = new List<ServiceMessages.RankingEntry>();   
    public RankingList()  {    }
    
    /// <summary>
    /// Writes the entry count, then each entry's full slot run back to back; entries vary in length
    /// with their optional profile, so the list can only be read in sequence.
    /// </summary>
    public void Serialize(Message message)
    {    
       message.Add(entries == null ? 0 : entries.Count());
      if (entries != null)
      {
        foreach (RankingEntry val_parseobj in entries)
        {
          val_parseobj.Serialize(message);
        }
      }
    }
    
    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }
    
    /// <summary>
    /// Replaces the list contents with the parsed entries, each moving the shared offset by however
    /// many slots it used.
    /// </summary>
    public void ParseFromMessage(Message message, ref uint offset)
    {    
       int entries_n = message.GetInt(offset++);
      if (entries == null)
        entries = new List<ServiceMessages.RankingEntry>();
      else
        entries.Clear();
      // A zero or negative count leaves the list empty.
      for (uint i = 0; i < entries_n; i++)
      {
        RankingEntry val_parseobj = null;
        if (entries.Count > i)
          val_parseobj = entries[(int)i];
        else
        {
          val_parseobj = new RankingEntry();
          entries.Add(val_parseobj);
        }
        val_parseobj.ParseFromMessage(message, ref offset);
      }
    }
    
    /// <summary>
    /// Each entry becomes a nested object in a DatabaseArray under "entries"; the field must not be
    /// null.
    /// </summary>
    public Persistence.DatabaseObject ToDatabaseObject()
    {
      Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
      Persistence.DatabaseArray entries   = new Persistence.DatabaseArray();
      this.entries.ForEach(o => (entries).Add(o.ToDatabaseObject()));
      dbObject.Set("entries", entries);
      return dbObject;
    }
    
    /// <summary>
    /// Stored entries are appended after any already in the list, and a missing "entries" array
    /// leaves the list unchanged.
    /// </summary>
    public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
    { Persistence.DatabaseArray entriesarray = dbObject.GetArray("entries");
      if (entriesarray != null) {
        for (int i = 0; i < entriesarray.Count(); i++) {
          var db_entries = new RankingEntry();
          db_entries.FromDatabaseObject(entriesarray.GetObject(i));
          entries.Add(db_entries);
        }
      }
    }
    /// <summary>
    /// Example: with prefix "r." and one entry this writes "r.!", "r.entries@n" = "1", and the
    /// entry's keys under "r.entries@0.".
    /// </summary>
    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
        _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "entries@n" , entries.Count.ToString());
      for (int i = 0; i < entries.Count; i++) {
        var val_entries = entries[i];
        if (val_entries != null)
          val_entries.SerializeIntoStrDictionary(_dict, _prefix + "entries@" + i.ToString() + ".");
      }
    }
    /// <summary>
    /// Entries are read back by index up to the stored count; any index whose "!" marker is missing
    /// becomes a null entry.
    /// </summary>
    public static RankingList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
      if (!_dict.ContainsKey(_prefix + "!")) return null;
      var val_new = new RankingList();
      int val_new_entries_num = int.Parse(_dict[_prefix + "entries@n"]);
      val_new.entries = new List<RankingEntry>();
      for (int i = 0; i < val_new_entries_num; i++) {
        val_new.entries.Add(RankingEntry.DeserializeFromStrDictionary(_dict, _prefix + "entries@" + i.ToString() + "."));
      }
      return val_new;
    }

    
    /// <summary>
    /// Equal when both lists hold equal entries in the same order.
    /// </summary>
    public override bool Equals(object other)
    {
			var o = other as RankingList;
			if (o==null) return false;
			return entries.SequenceEqual(o.entries) &&
			true;
    }
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 13;
		hash = hash * 7 +entries.GetHashCode();
		return hash;
      }
    }
    
	public RankingList Copy()
	{
		Message message = Message.Create("RankingList");
		Serialize(message);
		RankingList obj = new RankingList();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
    

    
  }
  
  /// <summary>
  /// A minimal live status for a ranking entry: an id and whether that player is in a battle.
  /// </summary>
  public class RankingLive : IMessage
  {   public bool  inBattle;   public string  id = string.Empty;   
    public RankingLive()  {    }
    
    /// <summary>
    /// The id is written before inBattle, though the fields are declared the other way round;
    /// ParseFromMessage must keep this slot order.
    /// </summary>
    public void Serialize(Message message)
    {   message.Add(id);   message.Add(inBattle);    
       }
    
    public void ParseFromMessage(Message message)
    {
      uint offset = 0;
      ParseFromMessage(message, ref offset);
    }
    
    /// <summary>
    /// Reads id then inBattle, two slots in all.
    /// </summary>
    public void ParseFromMessage(Message message, ref uint offset)
    {   id	 = message.GetString(offset++);   inBattle	 = message.GetBoolean(offset++);    
    }
    
    public Persistence.DatabaseObject ToDatabaseObject()
    {
      Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
      dbObject.Set("id", id);
      dbObject.Set("inBattle", inBattle);
      return dbObject;
    }
    
    public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
    { id = dbObject.GetString("id", string.Empty);
      inBattle = dbObject.GetBool("inBattle", false);
    }
    /// <summary>
    /// Uses the same "1"/"0" text for inBattle as RankingEntry.
    /// </summary>
    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
        _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "id" , id);
      _dict.Add(_prefix + "inBattle" , inBattle ? "1" : "0");
    }
    public static RankingLive DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
      if (!_dict.ContainsKey(_prefix + "!")) return null;
      var val_new = new RankingLive();
      val_new.id = _dict[_prefix + "id"];
      val_new.inBattle = _dict[_prefix + "inBattle"] == "1";
      return val_new;
    }

    
    /// <summary>
    /// id.Equals is called on this instance's id, so it must not be null.
    /// </summary>
    public override bool Equals(object other)
    {
			var o = other as RankingLive;
			if (o==null) return false;
			return id.Equals(o.id) &&inBattle.Equals(o.inBattle) &&
			true;
    }
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 13;
		hash = hash * 7 +id.GetHashCode();
		hash = hash * 7 +inBattle.GetHashCode();
		return hash;
      }
    }
    
	public RankingLive Copy()
	{
		Message message = Message.Create("RankingLive");
		Serialize(message);
		RankingLive obj = new RankingLive();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
    

    
  }
  
  /// <summary>
  /// Wraps a list of live statuses with the same count-then-items layout as RankingList.
  /// </summary>
  public class RankingLiveList : IMessage
  {   public List<ServiceMessages.RankingLive> items = new List<ServiceMessages.RankingLive>();   
    public RankingLiveList()  {    }
    
    /// <summary>
    /// Each item takes exactly two slots, so n items take 1 + 2n slots; example: three items use 7.
    /// </summary>
    public void Serialize(Message message)
    {    
       message.Add(items == null ? 0 : items.Count());
      if (items != null)
      {
        foreach (RankingLive val_parseobj in items)
        {
          val_parseobj.Serialize(message);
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
       // The count is read first and decides how many two-slot items follow.
       int items_n = message.GetInt(offset++);
      if (items == null)
        items = new List<ServiceMessages.RankingLive>();
      else
        items.Clear();
      for (uint i = 0; i < items_n; i++)
      {
        RankingLive val_parseobj = null;
        if (items.Count > i)
          val_parseobj = items[(int)i];
        else
        {
          val_parseobj = new RankingLive();
          items.Add(val_parseobj);
        }
        val_parseobj.ParseFromMessage(message, ref offset);
      }
    }
    
    public Persistence.DatabaseObject ToDatabaseObject()
    {
      Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
      Persistence.DatabaseArray items   = new Persistence.DatabaseArray();
      this.items.ForEach(o => (items).Add(o.ToDatabaseObject()));
      dbObject.Set("items", items);
      return dbObject;
    }
    
    /// <summary>
    /// Loaded items are appended after existing ones; a missing "items" array changes nothing.
    /// </summary>
    public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
    { Persistence.DatabaseArray itemsarray = dbObject.GetArray("items");
      if (itemsarray != null) {
        for (int i = 0; i < itemsarray.Count(); i++) {
          var db_items = new RankingLive();
          db_items.FromDatabaseObject(itemsarray.GetObject(i));
          items.Add(db_items);
        }
      }
    }
    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
        _dict.Add(_prefix + "!", null);
      _dict.Add(_prefix + "items@n" , items.Count.ToString());
      for (int i = 0; i < items.Count; i++) {
        var val_items = items[i];
        if (val_items != null)
          val_items.SerializeIntoStrDictionary(_dict, _prefix + "items@" + i.ToString() + ".");
      }
    }
    public static RankingLiveList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix="") {
      if (!_dict.ContainsKey(_prefix + "!")) return null;
      var val_new = new RankingLiveList();
      // Items whose "!" marker is missing come back as null elements at their index.
      int val_new_items_num = int.Parse(_dict[_prefix + "items@n"]);
      val_new.items = new List<RankingLive>();
      for (int i = 0; i < val_new_items_num; i++) {
        val_new.items.Add(RankingLive.DeserializeFromStrDictionary(_dict, _prefix + "items@" + i.ToString() + "."));
      }
      return val_new;
    }

    
    /// <summary>
    /// Equal when both lists hold equal items in the same order, using RankingLive.Equals.
    /// </summary>
    public override bool Equals(object other)
    {
			var o = other as RankingLiveList;
			if (o==null) return false;
			return items.SequenceEqual(o.items) &&
			true;
    }
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 13;
		hash = hash * 7 +items.GetHashCode();
		return hash;
      }
    }
    
	/// <summary>
	/// Deep copy: each RankingLive is rebuilt from the message, so the copy shares no item with
	/// this list.
	/// </summary>
	public RankingLiveList Copy()
	{
		Message message = Message.Create("RankingLiveList");
		Serialize(message);
		RankingLiveList obj = new RankingLiveList();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
    

    
  }
}
