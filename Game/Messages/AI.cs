/*
 * Defines six small state records that each carry the same fields through four forms: a positional
 * Message, a keyed Persistence.DatabaseObject, a flat string dictionary with prefixed keys, and
 * value equality with a matching hash. Serialize writes fields in one fixed order and
 * ParseFromMessage reads them back in that same order. ParseFromMessage advances a shared offset,
 * so nested records such as the StatModifier entries in SummonerComponentState read from the same
 * running position. Copy builds a fresh instance by serializing into a new Message and parsing it
 * back from slot 0. In the string dictionary form, a '!' key under each record's prefix marks that
 * the record is present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ServiceMessages;

namespace Messages
{
/// <summary>
/// Holds one tier's tuning values. The seven fields move in the same order through every method
/// below, so adding a field means updating each method in step.
/// </summary>
public class Tier : IMessage
{
	///<summary>
	/// list schema
	///</summary>
	public int time;
	/// <summary>
	/// Starts as an empty string so that Equals and GetHashCode, which call methods on this field,
	/// work on a freshly constructed instance.
	/// </summary>
	public string spawnModifier = string.Empty;
	public float manaReloadMultiplier;
	public float spawnMinionAutoCooldown;
	public float spawnMinionPoolCooldown;
	public int spawnMinionPoolSize;
	public int spawnMinionPoolStep;

	public Tier()
	{
	}

	/// <summary>
	/// Appends the seven fields as consecutive Message slots, time first. Slots carry no names, so
	/// this order is what ParseFromMessage depends on.
	/// </summary>
	public void Serialize(Message message)
	{
		//INFO: patsched musi byt takove pole ako je v db schemae pre daný message

		///<summary>
		/// list schema
		///</summary>
		message.Add(this.time);
		message.Add(this.spawnModifier);
		message.Add(this.manaReloadMultiplier);
		message.Add(this.spawnMinionAutoCooldown);
		message.Add(this.spawnMinionPoolCooldown);
		message.Add(this.spawnMinionPoolSize);
		message.Add(this.spawnMinionPoolStep);
	}

	/// <summary>
	/// Reads a record that starts at slot 0, for a Message that holds only this record.
	/// </summary>
	public void ParseFromMessage(Message message)
	{
		uint offset = 0;
		ParseFromMessage(message, ref offset);
	}

	/// <summary>
	/// Reads seven slots starting at offset and leaves offset just past them, so a caller can parse
	/// the next record from there; offset 3 in gives fields from slots 3 to 9 and offset 10 out.
	/// </summary>
	public void ParseFromMessage(Message message, ref uint offset)
	{
		///<summary>
		/// list schema
		///</summary>
		this.time = message.GetInt(offset++);
		this.spawnModifier = message.GetString(offset++);
		this.manaReloadMultiplier = message.GetFloat(offset++);
		this.spawnMinionAutoCooldown = message.GetFloat(offset++);
		this.spawnMinionPoolCooldown = message.GetFloat(offset++);
		this.spawnMinionPoolSize = message.GetInt(offset++);
		this.spawnMinionPoolStep = message.GetInt(offset++);
	}

	/// <summary>
	/// Builds a keyed object in which fields are found by name, so their order here does not
	/// matter, but each key string must match the one FromDatabaseObject reads.
	/// </summary>
	public Persistence.DatabaseObject ToDatabaseObject()
	{
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();

		///<summary>
		/// list schema
		///</summary>
		dbObject.Set("time", this.time);
		dbObject.Set("spawnModifier", this.spawnModifier);
		dbObject.Set("manaReloadMultiplier", this.manaReloadMultiplier);
		dbObject.Set("spawnMinionAutoCooldown", this.spawnMinionAutoCooldown);
		dbObject.Set("spawnMinionPoolCooldown", this.spawnMinionPoolCooldown);
		dbObject.Set("spawnMinionPoolSize", this.spawnMinionPoolSize);
		dbObject.Set("spawnMinionPoolStep", this.spawnMinionPoolStep);

		return dbObject;
	}

	/// <summary>
	/// Any key the object lacks falls back to 0, 0f or an empty string, so a partial object still
	/// loads.
	/// </summary>
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
	{
		///<summary>
		/// list schema
		///</summary>
		this.time = dbObject.GetInt("time", 0);
		this.spawnModifier = dbObject.GetString("spawnModifier", string.Empty);
		this.manaReloadMultiplier = dbObject.GetFloat("manaReloadMultiplier", 0f);
		this.spawnMinionAutoCooldown = dbObject.GetFloat("spawnMinionAutoCooldown", 0f);
		this.spawnMinionPoolCooldown = dbObject.GetFloat("spawnMinionPoolCooldown", 0f);
		this.spawnMinionPoolSize = dbObject.GetInt("spawnMinionPoolSize", 0);
		this.spawnMinionPoolStep = dbObject.GetInt("spawnMinionPoolStep", 0);
	}

	/// <summary>
	/// Writes one entry per field under _prefix, plus a '!' entry with a null value that only marks
	/// the record as present. Dictionary.Add throws if a key already exists, so writing two records
	/// under the same prefix into one dictionary fails.
	/// </summary>
	public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		_dict.Add(_prefix + "!", null);

		///<summary>
		/// list schema
		///</summary>
		_dict.Add(_prefix + "time", this.time.ToString());
		_dict.Add(_prefix + "spawnModifier", this.spawnModifier);
		// Floats use the round-trip "R" format with the invariant culture, so the text parses back
		// to the same value whatever the machine's decimal separator is.
		_dict.Add(_prefix + "manaReloadMultiplier", this.manaReloadMultiplier.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "spawnMinionAutoCooldown", this.spawnMinionAutoCooldown.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "spawnMinionPoolCooldown", this.spawnMinionPoolCooldown.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "spawnMinionPoolSize", this.spawnMinionPoolSize.ToString());
		_dict.Add(_prefix + "spawnMinionPoolStep", this.spawnMinionPoolStep.ToString());
	}

	/// <summary>
	/// Returns null when the '!' marker for _prefix is missing. Otherwise every field key must be
	/// present, because the indexer throws KeyNotFoundException for a missing key and Parse throws
	/// on malformed text.
	/// </summary>
	public static Tier DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		if (!_dict.ContainsKey(_prefix + "!"))
			return null;

		Tier message = new Tier();

		///<summary>
		/// list schema
		///</summary>
		message.time = int.Parse(_dict[_prefix + "time"]);
		message.spawnModifier = _dict[_prefix + "spawnModifier"];
		message.manaReloadMultiplier = float.Parse(_dict[_prefix + "manaReloadMultiplier"], CultureInfo.InvariantCulture);
		message.spawnMinionAutoCooldown = float.Parse(_dict[_prefix + "spawnMinionAutoCooldown"], CultureInfo.InvariantCulture);
		message.spawnMinionPoolCooldown = float.Parse(_dict[_prefix + "spawnMinionPoolCooldown"], CultureInfo.InvariantCulture);
		message.spawnMinionPoolSize = int.Parse(_dict[_prefix + "spawnMinionPoolSize"]);
		message.spawnMinionPoolStep = int.Parse(_dict[_prefix + "spawnMinionPoolStep"]);

		return message;
	}

	/// <summary>
	/// Returns false for null or for an object that is not a Tier, and true only when every field
	/// matches. float.Equals treats NaN as equal to NaN.
	/// </summary>
	public override bool Equals(object other)
	{
		var message = other as Tier;
		if (message == null)
			return false;

		///<summary>
		/// list schema
		///</summary>
		if (!this.time.Equals(message.time))
			return false;
		if (!this.spawnModifier.Equals(message.spawnModifier))
			return false;
		if (!this.manaReloadMultiplier.Equals(message.manaReloadMultiplier))
			return false;
		if (!this.spawnMinionAutoCooldown.Equals(message.spawnMinionAutoCooldown))
			return false;
		if (!this.spawnMinionPoolCooldown.Equals(message.spawnMinionPoolCooldown))
			return false;
		if (!this.spawnMinionPoolSize.Equals(message.spawnMinionPoolSize))
			return false;
		if (!this.spawnMinionPoolStep.Equals(message.spawnMinionPoolStep))
			return false;
		return true;
	}

	/// <summary>
	/// Combines field hashes as hash * 7 + fieldHash, seeded with 13, in unchecked arithmetic so
	/// overflow wraps instead of throwing. Every field that Equals compares feeds the hash, so
	/// equal Tiers hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			int hashCode = 13;

			///<summary>
			/// list schema
			///</summary>
			hashCode = (hashCode * 7) + time.GetHashCode();
			hashCode = (hashCode * 7) + spawnModifier.GetHashCode();
			hashCode = (hashCode * 7) + manaReloadMultiplier.GetHashCode();
			hashCode = (hashCode * 7) + spawnMinionAutoCooldown.GetHashCode();
			hashCode = (hashCode * 7) + spawnMinionPoolCooldown.GetHashCode();
			hashCode = (hashCode * 7) + spawnMinionPoolSize.GetHashCode();
			hashCode = (hashCode * 7) + spawnMinionPoolStep.GetHashCode();

			return hashCode;
		}
	}
	/// <summary>
	/// Serializes into a new Message, then parses that Message from slot 0 into a fresh Tier, which
	/// yields a separate object with the same field values.
	/// </summary>
	public Tier Copy()
	{
		Message message = Message.Create("Tier");
		Serialize(message);
		Tier obj = new Tier();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
}
/// <summary>
/// Single-field state holding lastTier. It follows the same per-form pattern as Tier, with one slot
/// or one key.
/// </summary>
public class TierComponentState : IMessage
{
	///<summary>
	/// list schema
	///</summary>
	public int lastTier;

	public TierComponentState()
	{
	}

	/// <summary>
	/// Writes lastTier as the only slot.
	/// </summary>
	public void Serialize(Message message)
	{
		//INFO: patsched musi byt takove pole ako je v db schemae pre daný message

		///<summary>
		/// list schema
		///</summary>
		message.Add(this.lastTier);
	}

	public void ParseFromMessage(Message message)
	{
		uint offset = 0;
		ParseFromMessage(message, ref offset);
	}

	/// <summary>
	/// Reads one slot and advances offset by one.
	/// </summary>
	public void ParseFromMessage(Message message, ref uint offset)
	{
		///<summary>
		/// list schema
		///</summary>
		this.lastTier = message.GetInt(offset++);
	}

	public Persistence.DatabaseObject ToDatabaseObject()
	{
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();

		///<summary>
		/// list schema
		///</summary>
		dbObject.Set("lastTier", this.lastTier);

		return dbObject;
	}

	/// <summary>
	/// lastTier becomes 0 when the key is missing.
	/// </summary>
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
	{
		///<summary>
		/// list schema
		///</summary>
		this.lastTier = dbObject.GetInt("lastTier", 0);
	}

	/// <summary>
	/// The '!' entry is the presence marker that DeserializeFromStrDictionary checks before it
	/// reads lastTier.
	/// </summary>
	public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		_dict.Add(_prefix + "!", null);

		///<summary>
		/// list schema
		///</summary>
		_dict.Add(_prefix + "lastTier", this.lastTier.ToString());
	}

	/// <summary>
	/// Returns null when the marker is missing, so a caller can tell an absent record from one
	/// whose lastTier is 0.
	/// </summary>
	public static TierComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		if (!_dict.ContainsKey(_prefix + "!"))
			return null;

		TierComponentState message = new TierComponentState();

		///<summary>
		/// list schema
		///</summary>
		message.lastTier = int.Parse(_dict[_prefix + "lastTier"]);

		return message;
	}

	/// <summary>
	/// Returns false for null or another type, and otherwise compares the single int.
	/// </summary>
	public override bool Equals(object other)
	{
		var message = other as TierComponentState;
		if (message == null)
			return false;

		///<summary>
		/// list schema
		///</summary>
		if (!this.lastTier.Equals(message.lastTier))
			return false;
		return true;
	}

	/// <summary>
	/// With one field the hash is 13 * 7 + lastTier; for example, lastTier 5 gives 96.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			int hashCode = 13;

			///<summary>
			/// list schema
			///</summary>
			hashCode = (hashCode * 7) + lastTier.GetHashCode();

			return hashCode;
		}
	}
	/// <summary>
	/// The copy is read back from a new Message, one slot long.
	/// </summary>
	public TierComponentState Copy()
	{
		Message message = Message.Create("TierComponentState");
		Serialize(message);
		TierComponentState obj = new TierComponentState();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
}
/// <summary>
/// Attack state made of two floats, an enum state and an int enemyID.
/// </summary>
public class AttackComponentState : IMessage
{
	///<summary>
	/// list schema
	///</summary>
	public float cooldown;
	public float attackRate;
	/// <summary>
	/// Stored as its underlying int in every form and cast back on read, so renumbering or
	/// reordering the enum's members changes what stored numbers mean.
	/// </summary>
	public Common.AttackComponent.State state;
	public int enemyID;

	public AttackComponentState()
	{
	}

	/// <summary>
	/// Slot order is cooldown, attackRate, state, enemyID, which ParseFromMessage mirrors.
	/// </summary>
	public void Serialize(Message message)
	{
		//INFO: patsched musi byt takove pole ako je v db schemae pre daný message

		///<summary>
		/// list schema
		///</summary>
		message.Add(this.cooldown);
		message.Add(this.attackRate);
		// The enum goes in as an int slot so that ParseFromMessage can read it with GetInt at the
		// same position.
		message.Add((int)this.state);
		message.Add(this.enemyID);
	}

	public void ParseFromMessage(Message message)
	{
		uint offset = 0;
		ParseFromMessage(message, ref offset);
	}

	public void ParseFromMessage(Message message, ref uint offset)
	{
		///<summary>
		/// list schema
		///</summary>
		this.cooldown = message.GetFloat(offset++);
		this.attackRate = message.GetFloat(offset++);
		// Casts the int back to the enum. C# does not check that the number matches a declared
		// member.
		this.state = (Common.AttackComponent.State)message.GetInt(offset++);
		this.enemyID = message.GetInt(offset++);
	}

	public Persistence.DatabaseObject ToDatabaseObject()
	{
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();

		///<summary>
		/// list schema
		///</summary>
		dbObject.Set("cooldown", this.cooldown);
		dbObject.Set("attackRate", this.attackRate);
		// Saved as an int under "state", matching the GetInt read in FromDatabaseObject.
		dbObject.Set("state", (int)this.state);
		dbObject.Set("enemyID", this.enemyID);

		return dbObject;
	}

	public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
	{
		///<summary>
		/// list schema
		///</summary>
		this.cooldown = dbObject.GetFloat("cooldown", 0f);
		this.attackRate = dbObject.GetFloat("attackRate", 0f);
		// A missing state key gives 0, which is the member whose value is zero if the enum
		// declares one.
		this.state = (Common.AttackComponent.State)dbObject.GetInt("state", 0);
		this.enemyID = dbObject.GetInt("enemyID", 0);
	}

	public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		_dict.Add(_prefix + "!", null);

		///<summary>
		/// list schema
		///</summary>
		_dict.Add(_prefix + "cooldown", this.cooldown.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "attackRate", this.attackRate.ToString("R", CultureInfo.InvariantCulture));
		// The enum is written as its int text, which DeserializeFromStrDictionary parses back with
		// int.Parse before casting.
		_dict.Add(_prefix + "state", ((int)this.state).ToString());
		_dict.Add(_prefix + "enemyID", this.enemyID.ToString());
	}

	public static AttackComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		if (!_dict.ContainsKey(_prefix + "!"))
			return null;

		AttackComponentState message = new AttackComponentState();

		///<summary>
		/// list schema
		///</summary>
		message.cooldown = float.Parse(_dict[_prefix + "cooldown"], CultureInfo.InvariantCulture);
		message.attackRate = float.Parse(_dict[_prefix + "attackRate"], CultureInfo.InvariantCulture);
		// Same cast as in ParseFromMessage, applied to the parsed dictionary text.
		message.state = (Common.AttackComponent.State)int.Parse(_dict[_prefix + "state"]);
		message.enemyID = int.Parse(_dict[_prefix + "enemyID"]);

		return message;
	}

	/// <summary>
	/// Returns false for null or another type. The floats are compared with float.Equals and the
	/// enum by value.
	/// </summary>
	public override bool Equals(object other)
	{
		var message = other as AttackComponentState;
		if (message == null)
			return false;

		///<summary>
		/// list schema
		///</summary>
		if (!this.cooldown.Equals(message.cooldown))
			return false;
		if (!this.attackRate.Equals(message.attackRate))
			return false;
		if (!this.state.Equals(message.state))
			return false;
		if (!this.enemyID.Equals(message.enemyID))
			return false;
		return true;
	}

	/// <summary>
	/// The four field hashes are folded in the same order Equals compares them.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			int hashCode = 13;

			///<summary>
			/// list schema
			///</summary>
			hashCode = (hashCode * 7) + cooldown.GetHashCode();
			hashCode = (hashCode * 7) + attackRate.GetHashCode();
			hashCode = (hashCode * 7) + state.GetHashCode();
			hashCode = (hashCode * 7) + enemyID.GetHashCode();

			return hashCode;
		}
	}
	/// <summary>
	/// Copies by writing four slots into a new Message and reading them back.
	/// </summary>
	public AttackComponentState Copy()
	{
		Message message = Message.Create("AttackComponentState");
		Serialize(message);
		AttackComponentState obj = new AttackComponentState();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
}
/// <summary>
/// Single-field state holding an int score, with the same pattern as TierComponentState.
/// </summary>
public class ScoreComponentState : IMessage
{
	///<summary>
	/// list schema
	///</summary>
	public int score;

	public ScoreComponentState()
	{
	}

	public void Serialize(Message message)
	{
		//INFO: patsched musi byt takove pole ako je v db schemae pre daný message

		///<summary>
		/// list schema
		///</summary>
		message.Add(this.score);
	}

	/// <summary>
	/// Reads from slot 0.
	/// </summary>
	public void ParseFromMessage(Message message)
	{
		uint offset = 0;
		ParseFromMessage(message, ref offset);
	}

	public void ParseFromMessage(Message message, ref uint offset)
	{
		///<summary>
		/// list schema
		///</summary>
		this.score = message.GetInt(offset++);
	}

	/// <summary>
	/// Stores score under the key "score".
	/// </summary>
	public Persistence.DatabaseObject ToDatabaseObject()
	{
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();

		///<summary>
		/// list schema
		///</summary>
		dbObject.Set("score", this.score);

		return dbObject;
	}

	/// <summary>
	/// score becomes 0 when the key is missing.
	/// </summary>
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
	{
		///<summary>
		/// list schema
		///</summary>
		this.score = dbObject.GetInt("score", 0);
	}

	public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		_dict.Add(_prefix + "!", null);

		///<summary>
		/// list schema
		///</summary>
		_dict.Add(_prefix + "score", this.score.ToString());
	}

	/// <summary>
	/// Returns null when the marker is missing; otherwise "score" must exist and parse as an int.
	/// </summary>
	public static ScoreComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		if (!_dict.ContainsKey(_prefix + "!"))
			return null;

		ScoreComponentState message = new ScoreComponentState();

		///<summary>
		/// list schema
		///</summary>
		message.score = int.Parse(_dict[_prefix + "score"]);

		return message;
	}

	public override bool Equals(object other)
	{
		var message = other as ScoreComponentState;
		if (message == null)
			return false;

		///<summary>
		/// list schema
		///</summary>
		if (!this.score.Equals(message.score))
			return false;
		return true;
	}

	/// <summary>
	/// As with lastTier, the hash equals 13 * 7 + score; for example, score 0 gives 91.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			int hashCode = 13;

			///<summary>
			/// list schema
			///</summary>
			hashCode = (hashCode * 7) + score.GetHashCode();

			return hashCode;
		}
	}
	public ScoreComponentState Copy()
	{
		Message message = Message.Create("ScoreComponentState");
		Serialize(message);
		ScoreComponentState obj = new ScoreComponentState();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
}
/// <summary>
/// Summoner state made of a list of ints, a tier, and a list of nested StatModifier records.
/// </summary>
public class SummonerComponentState : IMessage
{
	///<summary>
	/// list schema
	///</summary>
	public List<int> nextFrameSpawn = new List<int>();
	public int tier;
	public List<StatModifier> modifiers = new List<StatModifier>();

	public SummonerComponentState()
	{
	}

	/// <summary>
	/// Writes each list as a count slot followed by its entries, so the reader knows how many slots
	/// to consume; a null list is written as count 0. For example, nextFrameSpawn [4, 9], tier 2
	/// and no modifiers fill the slots 2, 4, 9, 2, 0.
	/// </summary>
	public void Serialize(Message message)
	{
		//INFO: patsched musi byt takove pole ako je v db schemae pre daný message

		///<summary>
		/// list schema
		///</summary>
		if (this.nextFrameSpawn == null) message.Add(0); else message.Add(this.nextFrameSpawn.Count());
		if (this.nextFrameSpawn != null)
		{
			foreach (var spawn in this.nextFrameSpawn)
			{
				message.Add(spawn);
			}
		}
		message.Add(this.tier);
		if (this.modifiers == null) message.Add(0); else message.Add(this.modifiers.Count());
		if (this.modifiers != null)
		{
			foreach (var modifier in this.modifiers)
			{
				// Each modifier appends its own fields into the same Message right after the
				// count, so StatModifier defines the layout of those slots.
				modifier.Serialize(message);
			}
		}
	}

	public void ParseFromMessage(Message message)
	{
		uint offset = 0;
		ParseFromMessage(message, ref offset);
	}

	/// <summary>
	/// Reads the spawn count and that many ints, then the tier, then the modifier count and each
	/// modifier. The offset is passed by reference so that StatModifier.ParseFromMessage moves past
	/// its own slots and the next modifier starts in the right place.
	/// </summary>
	public void ParseFromMessage(Message message, ref uint offset)
	{
		///<summary>
		/// list schema
		///</summary>
		int nextFrameSpawnLen = message.GetInt(offset++);
		// Clears the existing list, or creates one if it is null, so that parsing replaces the
		// earlier contents.
		if (this.nextFrameSpawn == null) this.nextFrameSpawn = new List<int>();
		else this.nextFrameSpawn.Clear();
		// An int count compared with a uint index is widened to long, so a count of zero or below
		// reads no elements.
		for (uint i = 0; i < nextFrameSpawnLen; i++)
		{
			if (this.nextFrameSpawn.Count > i)
			{
				this.nextFrameSpawn[(int)i] = message.GetInt(offset++);
			}
			else
			{
				this.nextFrameSpawn.Add(message.GetInt(offset++));
			}
		}
		this.tier = message.GetInt(offset++);
		int modifiersLen = message.GetInt(offset++);
		if (this.modifiers == null) this.modifiers = new List<StatModifier>();
		else this.modifiers.Clear();
		// Same widening rule as for the spawn list: a non-positive modifiersLen reads no
		// modifiers.
		for (uint i = 0; i < modifiersLen; i++)
		{
			StatModifier modifier = null;
			if (this.modifiers.Count > i)
			{
				modifier = this.modifiers[(int)i];
			}
			else
			{
				modifier = new StatModifier();
				this.modifiers.Add(modifier);
			}
			modifier.ParseFromMessage(message, ref offset);
		}
	}

	/// <summary>
	/// Stores the lists as DatabaseArray values: ints directly, and modifiers as nested database
	/// objects built by StatModifier.ToDatabaseObject.
	/// </summary>
	public Persistence.DatabaseObject ToDatabaseObject()
	{
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();

		///<summary>
		/// list schema
		///</summary>
		Persistence.DatabaseArray nextFrameSpawn = new Persistence.DatabaseArray();
		this.nextFrameSpawn.ForEach(o => nextFrameSpawn.Add(o));
		dbObject.Set("nextFrameSpawn", nextFrameSpawn);
		dbObject.Set("tier", this.tier);
		Persistence.DatabaseArray modifiers = new Persistence.DatabaseArray();
		this.modifiers.ForEach(o => modifiers.Add(o.ToDatabaseObject()));
		dbObject.Set("modifiers", modifiers);

		return dbObject;
	}

	/// <summary>
	/// A missing array leaves its list as it is. Each element that is found is added to the
	/// existing list, and tier defaults to 0.
	/// </summary>
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
	{
		///<summary>
		/// list schema
		///</summary>
		Persistence.DatabaseArray nextFrameSpawn = dbObject.GetArray("nextFrameSpawn");
		if (nextFrameSpawn != null)
		{
			for (int i = 0; i < nextFrameSpawn.Count(); i++)
			{
				this.nextFrameSpawn.Add(nextFrameSpawn.GetInt(i));
			}
		}
		this.tier = dbObject.GetInt("tier", 0);
		Persistence.DatabaseArray modifiers = dbObject.GetArray("modifiers");
		if (modifiers != null)
		{
			for (int i = 0; i < modifiers.Count(); i++)
			{
				StatModifier modifier = new StatModifier();
				modifier.FromDatabaseObject(modifiers.GetObject(i));
				this.modifiers.Add(modifier);
			}
		}
	}

	/// <summary>
	/// The int list goes into one entry formatted by TextUtils.FormatConvert. Modifiers are
	/// flattened into a "modifiers@n" count entry plus each modifier's keys under the sub-prefix
	/// "modifiers@i."; with _prefix "s." and two modifiers this gives s.modifiers@n = 2 and keys
	/// that start with s.modifiers@0. and s.modifiers@1.
	/// </summary>
	public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		_dict.Add(_prefix + "!", null);

		///<summary>
		/// list schema
		///</summary>
		_dict.Add(_prefix + "nextFrameSpawn", InGame.Utils.TextUtils.FormatConvert(this.nextFrameSpawn, (v) => v.ToString()));
		_dict.Add(_prefix + "tier", this.tier.ToString());
		_dict.Add(_prefix + "modifiers@n", this.modifiers.Count.ToString());
		for (int i = 0; i < this.modifiers.Count; ++i)
		{
			StatModifier val = modifiers[i];
			// A null entry still counts toward modifiers@n, but it writes no keys under its
			// sub-prefix.
			if (val != null) val.SerializeIntoStrDictionary(_dict, _prefix + "modifiers@" + i + ".");
		}
	}

	/// <summary>
	/// Returns null when the '!' marker is missing; otherwise the "nextFrameSpawn", "tier" and
	/// "modifiers@n" keys must all be present.
	/// </summary>
	public static SummonerComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		if (!_dict.ContainsKey(_prefix + "!"))
			return null;

		SummonerComponentState message = new SummonerComponentState();

		///<summary>
		/// list schema
		///</summary>
		message.nextFrameSpawn = _dict[_prefix + "nextFrameSpawn"].Split(';').Where(v => !string.IsNullOrEmpty(v)).Select(v => int.Parse(v)).ToList();
		message.tier = int.Parse(_dict[_prefix + "tier"]);
		int modifiersLen = int.Parse(_dict[_prefix + "modifiers@n"]);
		message.modifiers = new List<StatModifier>();
		for (int i = 0; i < modifiersLen; ++i)
		{
			// Reads each modifier under the same "modifiers@i." sub-prefix that
			// SerializeIntoStrDictionary used.
			message.modifiers.Add(StatModifier.DeserializeFromStrDictionary(_dict, _prefix + "modifiers@" + i + "."));
		}

		return message;
	}

	/// <summary>
	/// Compares the lists element by element, in order, with SequenceEqual, so modifiers compare
	/// through StatModifier's own Equals.
	/// </summary>
	public override bool Equals(object other)
	{
		var message = other as SummonerComponentState;
		if (message == null)
			return false;

		///<summary>
		/// list schema
		///</summary>
		if (!this.nextFrameSpawn.SequenceEqual(message.nextFrameSpawn))
			return false;
		if (!this.tier.Equals(message.tier))
			return false;
		if (!this.modifiers.SequenceEqual(message.modifiers))
			return false;
		return true;
	}

	public override int GetHashCode()
	{
		unchecked
		{
			int hashCode = 13;

			///<summary>
			/// list schema
			///</summary>
			hashCode = (hashCode * 7) + nextFrameSpawn.GetHashCode();
			hashCode = (hashCode * 7) + tier.GetHashCode();
			hashCode = (hashCode * 7) + modifiers.GetHashCode();

			return hashCode;
		}
	}
	/// <summary>
	/// The copy gets new List instances and newly parsed StatModifier objects, because both lists
	/// are written element by element and rebuilt on parse.
	/// </summary>
	public SummonerComponentState Copy()
	{
		Message message = Message.Create("SummonerComponentState");
		Serialize(message);
		SummonerComponentState obj = new SummonerComponentState();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
}
/// <summary>
/// A target given as an int lane and a float x position.
/// </summary>
public class Destination : IMessage
{
	///<summary>
	/// list schema
	///</summary>
	public int lane;
	public float posx;

	public Destination()
	{
	}

	/// <summary>
	/// Slot order is lane, then posx.
	/// </summary>
	public void Serialize(Message message)
	{
		//INFO: patsched musi byt takove pole ako je v db schemae pre daný message

		///<summary>
		/// list schema
		///</summary>
		message.Add(this.lane);
		message.Add(this.posx);
	}

	public void ParseFromMessage(Message message)
	{
		uint offset = 0;
		ParseFromMessage(message, ref offset);
	}

	/// <summary>
	/// Reads two slots and leaves offset two past where it started.
	/// </summary>
	public void ParseFromMessage(Message message, ref uint offset)
	{
		///<summary>
		/// list schema
		///</summary>
		this.lane = message.GetInt(offset++);
		this.posx = message.GetFloat(offset++);
	}

	public Persistence.DatabaseObject ToDatabaseObject()
	{
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();

		///<summary>
		/// list schema
		///</summary>
		dbObject.Set("lane", this.lane);
		dbObject.Set("posx", this.posx);

		return dbObject;
	}

	/// <summary>
	/// A missing key leaves that coordinate at 0.
	/// </summary>
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
	{
		///<summary>
		/// list schema
		///</summary>
		this.lane = dbObject.GetInt("lane", 0);
		this.posx = dbObject.GetFloat("posx", 0f);
	}

	public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		_dict.Add(_prefix + "!", null);

		///<summary>
		/// list schema
		///</summary>
		_dict.Add(_prefix + "lane", this.lane.ToString());
		// posx uses the round-trip invariant format, so the parse in DeserializeFromStrDictionary
		// restores the same float.
		_dict.Add(_prefix + "posx", this.posx.ToString("R", CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Returns null when the marker is missing; otherwise "lane" and "posx" must both be present
	/// and parseable.
	/// </summary>
	public static Destination DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
	{
		if (!_dict.ContainsKey(_prefix + "!"))
			return null;

		Destination message = new Destination();

		///<summary>
		/// list schema
		///</summary>
		message.lane = int.Parse(_dict[_prefix + "lane"]);
		message.posx = float.Parse(_dict[_prefix + "posx"], CultureInfo.InvariantCulture);

		return message;
	}

	/// <summary>
	/// Returns false for null or another type, and otherwise compares lane, then posx.
	/// </summary>
	public override bool Equals(object other)
	{
		var message = other as Destination;
		if (message == null)
			return false;

		///<summary>
		/// list schema
		///</summary>
		if (!this.lane.Equals(message.lane))
			return false;
		if (!this.posx.Equals(message.posx))
			return false;
		return true;
	}

	/// <summary>
	/// For lane 2 the first step gives 13 * 7 + 2 = 93, which is then multiplied by 7 before posx's
	/// hash is added.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			int hashCode = 13;

			///<summary>
			/// list schema
			///</summary>
			hashCode = (hashCode * 7) + lane.GetHashCode();
			hashCode = (hashCode * 7) + posx.GetHashCode();

			return hashCode;
		}
	}
	/// <summary>
	/// Copies by writing two slots into a new Message and parsing them into a fresh Destination.
	/// </summary>
	public Destination Copy()
	{
		Message message = Message.Create("Destination");
		Serialize(message);
		Destination obj = new Destination();
		uint offset = 0;
		obj.ParseFromMessage(message, ref offset);
		return obj;
	}
}
}
