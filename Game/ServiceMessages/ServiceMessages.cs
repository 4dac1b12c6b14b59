/*
 * Six message types (friend and ranking profiles, lists of each, a list of public ids, and a
 * battle record) convert between three forms. One is a positional Message, one is a
 * Persistence.DatabaseObject keyed by field name, and one is a flat string dictionary whose keys
 * carry a prefix chosen by the caller. In the Message form, fields sit at consecutive slots that
 * are read back through a shared ref offset, so Serialize and ParseFromMessage must handle fields
 * in the same order. Lists write a count slot followed by each element. Nested types reuse the
 * same offset or extend the prefix with "name." or "name@i.", and Copy serializes into a fresh
 * Message and parses it into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;

namespace ServiceMessages
{
	/// <summary>
	/// A friend entry whose Message layout is id, username and is_online in three consecutive
	/// slots.
	/// </summary>
	public class FriendProfile : IMessage
	{
		public bool is_online;

		public string id = string.Empty;

		public string username = string.Empty;

		public FriendProfile()
		{
		}

		/// <summary>
		/// The slot order written here is the order ParseFromMessage reads, so a new field must be
		/// added at the same position in both methods.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add(this.id);
			message.Add(this.username);
			message.Add(this.is_online);
		}

		public void ParseFromMessage(Message message)
		{
			uint num = 0u;
			this.ParseFromMessage(message, ref num);
		}

		/// <summary>
		/// Reads three slots starting at offset and leaves offset just past them, so a list parser
		/// can continue with the next element. Starting at offset 1, it reads slots 1, 2 and 3 and
		/// leaves offset at 4.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);
			this.username = message.GetString(offset++);
			this.is_online = message.GetBoolean(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			Persistence.DatabaseObject databaseObject = new Persistence.DatabaseObject();
			databaseObject.Set("id", this.id);
			databaseObject.Set("username", this.username);
			databaseObject.Set("is_online", this.is_online);
			return databaseObject;
		}
		/// <summary>
		/// Missing keys fall back to empty strings and false, so a partial record still yields a
		/// profile with non-null strings.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			this.id = dbObject.GetString("id", string.Empty);
			this.username = dbObject.GetString("username", string.Empty);
			this.is_online = dbObject.GetBool("is_online", false);
		}

		/// <summary>
		/// The "!" key, with a null value, marks that an object exists at this prefix, and
		/// DeserializeFromStrDictionary returns null without it. Dictionary.Add throws if a key is
		/// already present, so sibling objects written into one dictionary need distinct prefixes.
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "username", this.username);
			// Booleans are stored as "1" for true and "0" for false, and the reader treats only
			// "1" as true.
			_dict.Add(_prefix + "is_online", (!this.is_online) ? "0" : "1");
		}
		/// <summary>
		/// Returns null when the marker key is absent. Once the marker is present, each field key
		/// must exist or the indexer throws KeyNotFoundException.
		/// </summary>
		public static FriendProfile DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey(_prefix + "!"))
			{
				return null;
			}
			return new FriendProfile
			{
				id = _dict[_prefix + "id"],
				username = _dict[_prefix + "username"],
				is_online = (_dict[_prefix + "is_online"] == "1")
			};
		}

		/// <summary>
		/// Compares all three fields by value. Equals is called on this instance's id and username,
		/// so they must be non-null here.
		/// </summary>
		public override bool Equals(object other)
		{
			FriendProfile friendProfile = other as FriendProfile;
			return friendProfile != null && this.id.Equals(friendProfile.id) && this.username.Equals(friendProfile.username) && this.is_online.Equals(friendProfile.is_online);
		}

		/// <summary>
		/// Starts at 13 and, for each field Equals compares, multiplies by 7 and adds that field's
		/// hash, so equal profiles produce equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			int num = 13;
			num = num * 7 + this.id.GetHashCode();
			num = num * 7 + this.username.GetHashCode();
			return num * 7 + this.is_online.GetHashCode();
		}

		/// <summary>
		/// Makes a copy by round trip: Serialize fills a new Message, which is read back from
		/// offset 0 into a new instance with the same field values.
		/// </summary>
		public FriendProfile Copy()
		{
			Message message = Message.Create("FriendProfile", new object[0]);
			this.Serialize(message);
			FriendProfile friendProfile = new FriendProfile();
			uint offset = 0u;
			friendProfile.ParseFromMessage(message, ref offset);
			return friendProfile;
		}
	}

	public class FriendProfileList : IMessage
	{
		public List<FriendProfile> profiles = new List<FriendProfile>();

		public FriendProfileList()
		{
		}

		/// <summary>
		/// Writes the element count into one slot, then each profile's three slots in list order,
		/// and a null list is written as count 0. For two profiles, slot 0 holds 2, slots 1–3 hold
		/// the first profile and slots 4–6 hold the second.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add((this.profiles != null) ? this.profiles.Count<FriendProfile>() : 0);
			if (this.profiles != null)
			{
				foreach (FriendProfile current in this.profiles)
				{
					current.Serialize(message);
				}
			}
		}

		public void ParseFromMessage(Message message)
		{
			uint num = 0u;
			this.ParseFromMessage(message, ref num);
		}

		/// <summary>
		/// Reads the count, then rebuilds the list from the following slots, passing the same ref
		/// offset to each profile so that each reads the next run of three. With the two-profile
		/// layout above and a start at 0, offset ends at 7.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			int count = message.GetInt(offset++);
			if (this.profiles == null)
			{
				this.profiles = new List<FriendProfile>();
			}
			else
			{
				// Clearing first means the result holds only parsed entries, while the existing
				// list instance is kept rather than replaced.
				this.profiles.Clear();
			}
			for (uint num = 0u; (long)num < count; num += 1u)
			{
				FriendProfile friendProfile = null;
				if (this.profiles.Count > (long)num)
				{
					friendProfile = this.profiles[(int)num];
				}
				else
				{
					friendProfile = new FriendProfile();
					this.profiles.Add(friendProfile);
				}
				friendProfile.ParseFromMessage(message, ref offset);
			}
		}
		/// <summary>
		/// Each profile becomes its own nested DatabaseObject inside a DatabaseArray stored under
		/// "profiles".
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			Persistence.DatabaseObject databaseObject = new Persistence.DatabaseObject();
			Persistence.DatabaseArray databaseArray = new Persistence.DatabaseArray();
			this.profiles.ForEach(delegate(FriendProfile o)
			{
				databaseArray.Add(o.ToDatabaseObject());
			});
			databaseObject.Set("profiles", databaseArray);
			return databaseObject;
		}
		/// <summary>
		/// Appends the stored profiles, in array order, to whatever the list already holds, and a
		/// missing "profiles" array leaves the list unchanged.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			Persistence.DatabaseArray array = dbObject.GetArray("profiles");
			if (array != null)
			{
				for (int i = 0; i < array.Count(); i++)
				{
					FriendProfile friendProfile = new FriendProfile();
					friendProfile.FromDatabaseObject(array.GetObject(i));
					this.profiles.Add(friendProfile);
				}
			}
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "profiles@n", this.profiles.Count.ToString());
			for (int i = 0; i < this.profiles.Count; i++)
			{
				FriendProfile friendProfile = this.profiles[i];
				if (friendProfile != null)
				{
					friendProfile.SerializeIntoStrDictionary(_dict, _prefix + "profiles@" + i.ToString() + ".");
				}
			}
		}
		/// <summary>
		/// Rebuilds exactly as many entries as "profiles@n" states. An index whose marker key is
		/// missing comes back as a null element, so a null written by SerializeIntoStrDictionary
		/// reads back as null at the same index.
		/// </summary>
		public static FriendProfileList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey(_prefix + "!"))
			{
				return null;
			}
			FriendProfileList friendProfileList = new FriendProfileList();
			// int.Parse throws FormatException if the count key does not hold a plain integer.
			int num = int.Parse(_dict[_prefix + "profiles@n"]);
			friendProfileList.profiles = new List<FriendProfile>();
			for (int i = 0; i < num; i++)
			{
				friendProfileList.profiles.Add(FriendProfile.DeserializeFromStrDictionary(_dict, _prefix + "profiles@" + i.ToString() + "."));
			}
			return friendProfileList;
		}

		public override bool Equals(object other)
		{
			FriendProfileList friendProfileList = other as FriendProfileList;
			// SequenceEqual compares elements pairwise with FriendProfile.Equals, so two lists
			// with the same profiles in a different order are not equal.
			return friendProfileList != null && this.profiles.SequenceEqual(friendProfileList.profiles);
		}

		public override int GetHashCode()
		{
			int num = 13;
			return num * 7 + this.profiles.GetHashCode();
		}

		/// <summary>
		/// Uses the same round trip as FriendProfile.Copy, so each profile in the result is a new
		/// instance parsed from the Message.
		/// </summary>
		public FriendProfileList Copy()
		{
			Message message = Message.Create("FriendProfileList", new object[0]);
			this.Serialize(message);
			FriendProfileList friendProfileList = new FriendProfileList();
			uint offset = 0u;
			friendProfileList.ParseFromMessage(message, ref offset);
			return friendProfileList;
		}
	}

	/// <summary>
	/// Holds plain string ids, and in the Message form each id takes one slot after the count.
	/// </summary>
	public class PublicIdList : IMessage
	{
		public List<string> ids = new List<string>();

		public PublicIdList()
		{
		}

		/// <summary>
		/// For the ids "a" and "b", the slots are 2, "a" and "b".
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add((this.ids != null) ? this.ids.Count<string>() : 0);
			if (this.ids != null)
			{
				foreach (string current in this.ids)
				{
					message.Add(current);
				}
			}
		}

		public void ParseFromMessage(Message message)
		{
			uint num = 0u;
			this.ParseFromMessage(message, ref num);
		}

		/// <summary>
		/// Reads the count and then that many string slots in order, replacing the list's contents
		/// while keeping the list instance.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			int count = message.GetInt(offset++);
			if (this.ids == null)
			{
				this.ids = new List<string>();
			}
			else
			{
				this.ids.Clear();
			}
			for (uint num = 0u; (long)num < count; num += 1u)
			{
				if (this.ids.Count > (long)num)
				{
					this.ids[(int)num] = message.GetString(offset++);
				}
				else
				{
					this.ids.Add(message.GetString(offset++));
				}
			}
		}
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			Persistence.DatabaseObject databaseObject = new Persistence.DatabaseObject();
			Persistence.DatabaseArray databaseArray = new Persistence.DatabaseArray();
			this.ids.ForEach(delegate(string o)
			{
				databaseArray.Add(o);
			});
			databaseObject.Set("ids", databaseArray);
			return databaseObject;
		}
		/// <summary>
		/// Appends the stored strings after any ids already in the list.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			Persistence.DatabaseArray array = dbObject.GetArray("ids");
			if (array != null)
			{
				for (int i = 0; i < array.Count(); i++)
				{
					this.ids.Add(array.GetString(i));
				}
			}
		}

		/// <summary>
		/// Ids are stored directly as values under "ids@0", "ids@1" and so on, with no per-element
		/// marker, because each element is a string rather than a nested object.
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "ids@n", this.ids.Count.ToString());
			for (int i = 0; i < this.ids.Count; i++)
			{
				_dict.Add(_prefix + "ids@" + i.ToString(), this.ids[i]);
			}
		}
		/// <summary>
		/// Reads "ids@n" and then each indexed key, and a missing index key throws
		/// KeyNotFoundException.
		/// </summary>
		public static PublicIdList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey(_prefix + "!"))
			{
				return null;
			}
			PublicIdList publicIdList = new PublicIdList();
			int num = int.Parse(_dict[_prefix + "ids@n"]);
			publicIdList.ids = new List<string>();
			for (int i = 0; i < num; i++)
			{
				publicIdList.ids.Add(_dict[_prefix + "ids@" + i.ToString()]);
			}
			return publicIdList;
		}

		public override bool Equals(object other)
		{
			PublicIdList publicIdList = other as PublicIdList;
			return publicIdList != null && this.ids.SequenceEqual(publicIdList.ids);
		}

		public override int GetHashCode()
		{
			int num = 13;
			return num * 7 + this.ids.GetHashCode();
		}

		public PublicIdList Copy()
		{
			Message message = Message.Create("PublicIdList", new object[0]);
			this.Serialize(message);
			PublicIdList publicIdList = new PublicIdList();
			uint offset = 0u;
			publicIdList.ParseFromMessage(message, ref offset);
			return publicIdList;
		}
	}

	/// <summary>
	/// Describes a ranking entry whose Message layout is id, username, avatar and rank, with rank
	/// in the last slot even though it is declared first.
	/// </summary>
	public class RankingProfile : IMessage
	{
		public int rank;

		public string id = string.Empty;

		public string username = string.Empty;

		public string avatar = string.Empty;

		public RankingProfile()
		{
		}

		public void Serialize(Message message)
		{
			message.Add(this.id);
			message.Add(this.username);
			message.Add(this.avatar);
			message.Add(this.rank);
		}

		public void ParseFromMessage(Message message)
		{
			uint num = 0u;
			this.ParseFromMessage(message, ref num);
		}

		/// <summary>
		/// Consumes four slots, and their order must match Serialize.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);
			this.username = message.GetString(offset++);
			this.avatar = message.GetString(offset++);
			this.rank = message.GetInt(offset++);
		}
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			Persistence.DatabaseObject databaseObject = new Persistence.DatabaseObject();
			databaseObject.Set("id", this.id);
			databaseObject.Set("username", this.username);
			databaseObject.Set("avatar", this.avatar);
			databaseObject.Set("rank", this.rank);
			return databaseObject;
		}
		/// <summary>
		/// rank defaults to 0 when the key is missing.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			this.id = dbObject.GetString("id", string.Empty);
			this.username = dbObject.GetString("username", string.Empty);
			this.avatar = dbObject.GetString("avatar", string.Empty);
			this.rank = dbObject.GetInt("rank", 0);
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "username", this.username);
			_dict.Add(_prefix + "avatar", this.avatar);
			// Rank is written as decimal text and read back with int.Parse.
			_dict.Add(_prefix + "rank", this.rank.ToString());
		}
		public static RankingProfile DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey(_prefix + "!"))
			{
				return null;
			}
			return new RankingProfile
			{
				id = _dict[_prefix + "id"],
				username = _dict[_prefix + "username"],
				avatar = _dict[_prefix + "avatar"],
				rank = int.Parse(_dict[_prefix + "rank"])
			};
		}

		public override bool Equals(object other)
		{
			RankingProfile rankingProfile = other as RankingProfile;
			return rankingProfile != null && this.id.Equals(rankingProfile.id) && this.username.Equals(rankingProfile.username) && this.avatar.Equals(rankingProfile.avatar) && this.rank.Equals(rankingProfile.rank);
		}

		public override int GetHashCode()
		{
			int num = 13;
			num = num * 7 + this.id.GetHashCode();
			num = num * 7 + this.username.GetHashCode();
			num = num * 7 + this.avatar.GetHashCode();
			return num * 7 + this.rank.GetHashCode();
		}

		public RankingProfile Copy()
		{
			Message message = Message.Create("RankingProfile", new object[0]);
			this.Serialize(message);
			RankingProfile rankingProfile = new RankingProfile();
			uint offset = 0u;
			rankingProfile.ParseFromMessage(message, ref offset);
			return rankingProfile;
		}
	}

	public class RankingProfileList : IMessage
	{
		public List<RankingProfile> profiles = new List<RankingProfile>();

		public RankingProfileList()
		{
		}

		/// <summary>
		/// Uses the same count-then-elements layout as FriendProfileList, but with four slots per
		/// element.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add((this.profiles != null) ? this.profiles.Count<RankingProfile>() : 0);
			if (this.profiles != null)
			{
				foreach (RankingProfile current in this.profiles)
				{
					current.Serialize(message);
				}
			}
		}

		public void ParseFromMessage(Message message)
		{
			uint num = 0u;
			this.ParseFromMessage(message, ref num);
		}

		/// <summary>
		/// For three profiles, the count slot is followed by 12 slots, so offset ends 13 slots past
		/// where it started.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			int count = message.GetInt(offset++);
			if (this.profiles == null)
			{
				this.profiles = new List<RankingProfile>();
			}
			else
			{
				this.profiles.Clear();
			}
			for (uint num = 0u; (long)num < count; num += 1u)
			{
				RankingProfile rankingProfile = null;
				if (this.profiles.Count > (long)num)
				{
					rankingProfile = this.profiles[(int)num];
				}
				else
				{
					rankingProfile = new RankingProfile();
					this.profiles.Add(rankingProfile);
				}
				rankingProfile.ParseFromMessage(message, ref offset);
			}
		}
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			Persistence.DatabaseObject databaseObject = new Persistence.DatabaseObject();
			Persistence.DatabaseArray databaseArray = new Persistence.DatabaseArray();
			this.profiles.ForEach(delegate(RankingProfile o)
			{
				databaseArray.Add(o.ToDatabaseObject());
			});
			databaseObject.Set("profiles", databaseArray);
			return databaseObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			Persistence.DatabaseArray array = dbObject.GetArray("profiles");
			if (array != null)
			{
				for (int i = 0; i < array.Count(); i++)
				{
					RankingProfile rankingProfile = new RankingProfile();
					rankingProfile.FromDatabaseObject(array.GetObject(i));
					this.profiles.Add(rankingProfile);
				}
			}
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "profiles@n", this.profiles.Count.ToString());
			for (int i = 0; i < this.profiles.Count; i++)
			{
				RankingProfile rankingProfile = this.profiles[i];
				if (rankingProfile != null)
				{
					rankingProfile.SerializeIntoStrDictionary(_dict, _prefix + "profiles@" + i.ToString() + ".");
				}
			}
		}
		/// <summary>
		/// As with FriendProfileList, an index without a marker key yields a null element, and a
		/// non-numeric count makes int.Parse throw.
		/// </summary>
		public static RankingProfileList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey(_prefix + "!"))
			{
				return null;
			}
			RankingProfileList rankingProfileList = new RankingProfileList();
			int num = int.Parse(_dict[_prefix + "profiles@n"]);
			rankingProfileList.profiles = new List<RankingProfile>();
			for (int i = 0; i < num; i++)
			{
				rankingProfileList.profiles.Add(RankingProfile.DeserializeFromStrDictionary(_dict, _prefix + "profiles@" + i.ToString() + "."));
			}
			return rankingProfileList;
		}

		public override bool Equals(object other)
		{
			RankingProfileList rankingProfileList = other as RankingProfileList;
			return rankingProfileList != null && this.profiles.SequenceEqual(rankingProfileList.profiles);
		}

		public override int GetHashCode()
		{
			int num = 13;
			return num * 7 + this.profiles.GetHashCode();
		}

		public RankingProfileList Copy()
		{
			Message message = Message.Create("RankingProfileList", new object[0]);
			this.Serialize(message);
			RankingProfileList rankingProfileList = new RankingProfileList();
			uint offset = 0u;
			rankingProfileList.ParseFromMessage(message, ref offset);
			return rankingProfileList;
		}
	}

	/// <summary>
	/// Records when a battle started, together with an optional matchmaking response.
	/// </summary>
	public class CurrentBattle : IMessage
	{
		/// <summary>
		/// Optional, and its absence is encoded in each form: a false flag slot in the Message, an
		/// "_is_null" key in the database object, or a missing marker in the string dictionary.
		/// </summary>
		public Messages.MatchMakingResponse matchmakingResponse;

		/// <summary>
		/// Defaults to the construction time in UTC, which is also the value FromDatabaseObject
		/// uses when "battleStart" is missing.
		/// </summary>
		public DateTime battleStart = DateTime.UtcNow;

		public CurrentBattle()
		{
		}

		/// <summary>
		/// Writes the date as a string through Common.StringDate, then a boolean presence slot,
		/// then the response's own slots only when the response is present. The reader converts the
		/// date back with the matching Common.StringDate method.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add(Common.StringDate.String(this.battleStart));
			if (this.matchmakingResponse != null)
			{
				message.Add(true);
				this.matchmakingResponse.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
		}

		public void ParseFromMessage(Message message)
		{
			uint num = 0u;
			this.ParseFromMessage(message, ref num);
		}

		/// <summary>
		/// When the presence flag is false, no response slots are read and an existing
		/// matchmakingResponse is left as it was. When the flag is true, an existing instance is
		/// reused and filled in place.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.battleStart = Common.StringDate.DateTime(message.GetString(offset++));
			if (message.GetBoolean(offset++))
			{
				if (this.matchmakingResponse == null)
				{
					this.matchmakingResponse = new Messages.MatchMakingResponse();
				}
				this.matchmakingResponse.ParseFromMessage(message, ref offset);
			}
		}
		/// <summary>
		/// Stores an explicit null flag alongside the nested object, so a reader can tell a
		/// recorded absence apart from a missing key.
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			Persistence.DatabaseObject databaseObject = new Persistence.DatabaseObject();
			databaseObject.Set("battleStart", this.battleStart);
			databaseObject.Set("matchmakingResponse_is_null", this.matchmakingResponse == null);
			if (this.matchmakingResponse != null)
			{
				databaseObject.Set("matchmakingResponse", this.matchmakingResponse.ToDatabaseObject());
			}
			return databaseObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			this.battleStart = dbObject.GetDateTime("battleStart", DateTime.UtcNow);
			// GetBool without a default yields a nullable bool. Only an explicit true clears the
			// response, while false or a missing flag falls through to the check for the
			// "matchmakingResponse" key.
			bool? isNull = dbObject.GetBool("matchmakingResponse_is_null");
			if (isNull == true)
			{
				if (this.matchmakingResponse != null)
				{
					this.matchmakingResponse = null;
				}
			}
			else if (dbObject.Contains("matchmakingResponse"))
			{
				if (this.matchmakingResponse == null)
				{
					this.matchmakingResponse = new Messages.MatchMakingResponse();
				}
				this.matchmakingResponse.FromDatabaseObject(dbObject.GetObject("matchmakingResponse"));
			}
		}

		/// <summary>
		/// The response is written under the prefix "matchmakingResponse.". When it is null nothing
		/// is written, and deserialization reads the missing marker key as null.
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "battleStart", Common.StringDate.String(this.battleStart));
			if (this.matchmakingResponse != null)
			{
				this.matchmakingResponse.SerializeIntoStrDictionary(_dict, _prefix + "matchmakingResponse.");
			}
		}
		/// <summary>
		/// Once the marker is present, the "battleStart" key must exist, and the nested response is
		/// null when its own marker is absent.
		/// </summary>
		public static CurrentBattle DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey(_prefix + "!"))
			{
				return null;
			}
			return new CurrentBattle
			{
				battleStart = Common.StringDate.DateTime(_dict[_prefix + "battleStart"]),
				matchmakingResponse = Messages.MatchMakingResponse.DeserializeFromStrDictionary(_dict, _prefix + "matchmakingResponse.")
			};
		}

		public override bool Equals(object other)
		{
			CurrentBattle currentBattle = other as CurrentBattle;
			// object.Equals returns true when both responses are null and false when exactly one
			// is, and otherwise calls MatchMakingResponse.Equals.
			return currentBattle != null && this.battleStart.Equals(currentBattle.battleStart) && object.Equals(this.matchmakingResponse, currentBattle.matchmakingResponse);
		}

		public override int GetHashCode()
		{
			int num = 13;
			num = num * 7 + this.battleStart.GetHashCode();
			// A null response contributes 0 to the hash.
			return num * 7 + ((this.matchmakingResponse == null) ? 0 : this.matchmakingResponse.GetHashCode());
		}

		/// <summary>
		/// The presence flag travels through the Message round trip, and a new instance starts with
		/// a null response, so a null response stays null in the copy.
		/// </summary>
		public CurrentBattle Copy()
		{
			Message message = Message.Create("CurrentBattle", new object[0]);
			this.Serialize(message);
			CurrentBattle currentBattle = new CurrentBattle();
			uint offset = 0u;
			currentBattle.ParseFromMessage(message, ref offset);
			return currentBattle;
		}
	}
}
