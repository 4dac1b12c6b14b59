/*
 * Defines five component-state holders: powerup, mana, minion spawner, living and bonus. Each can
 * move its fields through four paths: positional Message encoding, a keyed DatabaseObject, a flat
 * string dictionary with prefixed keys, and a copy made by a Message round trip. In every class,
 * Serialize and ParseFromMessage use one fixed field order, so they must be changed together. The
 * string-dictionary path marks that a state is present with a "!" key, and nested objects get a
 * longer prefix. Equals and GetHashCode cover every field, so a state can be compared with its
 * copy or with a decoded version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Common;
using InGame;
using InGame.Utils;
using Persistence;
using System.Globalization;

namespace Messages {

/// <summary>
/// A Message carrying details.
/// </summary>
public class PowerupComponentState  : IMessage {
	/// <summary>
	/// state is stored as its int value in every format and cast back on read, so renumbering or
	/// reordering PowerupComponent.State members changes the meaning of data that was already sent
	/// or saved.
	/// </summary>
	public PowerupComponent.State state;
	public int playerId;
	public int nextStateFrame;
	public int nextCooldownFrame;
	public int noReturnFrame;
	public int depth;
	public int repeatCount;
	/// <summary>
	/// Like state, this enum travels as an int; a stored number with no matching PowerType member
	/// is still cast and kept as is.
	/// </summary>
	public PowerType currentPowerup;
	public bool mustDieAfterPowerup;
	public bool waitForShoveEnd;
	/// <summary>
	/// targets starts as an empty, non-null list; ToDatabaseObject, Equals and GetHashCode use it
	/// directly.
	/// </summary>
	public List<int> targets = new List<int>();
	/// <summary>
	/// savedDestination may be null, and each format records whether it is present: a boolean entry
	/// in the Message, a "savedDestination_is_null" key in the database object, and in the string
	/// dictionary its keys are written only when it is set.
	/// </summary>
	public Destination savedDestination;
    /// <summary>
    /// Writes this state into the given message.
    /// </summary>
    /// <param name="message">Message to write into</param>
    public void Serialize(Message message) {
        // Each value becomes one positional entry, in exactly the order ParseFromMessage reads
        // them; a new field must take the same slot in both methods or every later entry shifts.
        message.Add((int)state);
		message.Add(playerId);
		message.Add(nextStateFrame);
		message.Add(nextCooldownFrame);
		message.Add(noReturnFrame);
		message.Add(depth);
		message.Add(repeatCount);
		message.Add((int)currentPowerup);
		message.Add(mustDieAfterPowerup);
		message.Add(waitForShoveEnd);
		// The count is written before the items so the reader knows how many entries to take; a
		// null list is written as count 0. Example: targets [4, 9] puts 2 at entry 10, and 4 and 9
		// at entries 11 and 12.
		message.Add(targets == null ? 0 : targets.Count());
		if(targets != null) {
			foreach(var itm in targets) {
				message.Add(itm);
			}
		}
		// A single boolean flag comes before the nested destination; in the example above it sits
		// at entry 13, and the destination's own entries start at 14.
		if(savedDestination != null) {
			message.Add(true);
			savedDestination.Serialize(message);
		} else {
			message.Add(false);
		}
    }

    /// <summary>
    /// Convenience overload for a message that holds only this state, reading from entry 0.
    /// </summary>
    public void ParseFromMessage(Message message) {
		uint offset = 0;
        ParseFromMessage(message, ref offset);
    }

	/// <summary>
	/// Reads this state from the given message, starting at the given offset.
	/// </summary>
	/// <param name="message">Encoded  message</param>
	public void ParseFromMessage(Message message, ref uint offset) {
		// Each read takes the entry at offset and then advances it, so on return offset points
		// just past this state; this lets a caller read several states packed one after another in
		// one message.
		state = (PowerupComponent.State)message.GetInt(offset++);
		playerId = message.GetInt(offset++);
		nextStateFrame = message.GetInt(offset++);
		nextCooldownFrame = message.GetInt(offset++);
		noReturnFrame = message.GetInt(offset++);
		depth = message.GetInt(offset++);
		repeatCount = message.GetInt(offset++);
		currentPowerup = (PowerType)message.GetInt(offset++);
		mustDieAfterPowerup = message.GetBoolean(offset++);
		waitForShoveEnd = message.GetBoolean(offset++);
		int targetsCount = message.GetInt(offset++);
		// The existing list is emptied and reused rather than replaced, so any other reference to
		// the same list sees the new contents.
		if (targets == null) {
			targets = new List<int>();
		} else {
			targets.Clear();
		}
		// Reads exactly targetsCount entries after the count; after the Clear above, each one is
		// appended in order.
		for(uint itm=0;itm<targetsCount;++itm) {
			if(targets.Count > itm) {
				targets[(int)itm] = message.GetInt(offset++);
			} else {
				targets.Add(message.GetInt(offset++));
			}
		}
		// When the flag is false nothing more is read, and savedDestination keeps whatever value
		// it had before this call.
		if (message.GetBoolean(offset++)) {
			// An attached Destination is filled in place; a new one is created only when none is
			// attached.
			if (savedDestination == null) {
				savedDestination = new Destination();
			}
			savedDestination.ParseFromMessage(message, ref offset);
		}
	}

    #region DB
    /// <summary>
    /// Builds a keyed record whose keys match the field names; FromDatabaseObject reads the same
    /// keys, so renaming a key makes records stored earlier fall back to that field's default.
    /// </summary>
    public DatabaseObject ToDatabaseObject() {
        DatabaseObject _dbObject = new DatabaseObject();
		
        _dbObject.Set("state", (int)state);
        _dbObject.Set("playerId", playerId);
        _dbObject.Set("nextStateFrame", nextStateFrame);
        _dbObject.Set("nextCooldownFrame", nextCooldownFrame);
        _dbObject.Set("noReturnFrame", noReturnFrame);
        _dbObject.Set("depth", depth);
        _dbObject.Set("repeatCount", repeatCount);
        _dbObject.Set("currentPowerup", (int)currentPowerup);
        _dbObject.Set("mustDieAfterPowerup", mustDieAfterPowerup);
        _dbObject.Set("waitForShoveEnd", waitForShoveEnd);
        {
			// targets is stored as a DatabaseArray of ints in list order.
			DatabaseArray targets_array = new DatabaseArray();
			targets.ForEach(delegate(int o) {
				targets_array.Add(o);
			});
			_dbObject.Set("targets", targets_array);
		}
        // The explicit null flag lets FromDatabaseObject clear savedDestination when the stored
        // state had none; the nested object is added only when present.
        _dbObject.Set("savedDestination_is_null", savedDestination == null);
        if(savedDestination != null) {
			_dbObject.Set("savedDestination", savedDestination.ToDatabaseObject());
		}
        
        return _dbObject;
    }

    /// <summary>
    /// Each scalar getter gets a default of 0 or false, so a missing key gives a zeroed field
    /// instead of an error.
    /// </summary>
    public void FromDatabaseObject(DatabaseObject dbObject) {
		state = (PowerupComponent.State)dbObject.GetInt("state", 0);
		playerId = dbObject.GetInt("playerId", 0);
		nextStateFrame = dbObject.GetInt("nextStateFrame", 0);
		nextCooldownFrame = dbObject.GetInt("nextCooldownFrame", 0);
		noReturnFrame = dbObject.GetInt("noReturnFrame", 0);
		depth = dbObject.GetInt("depth", 0);
		repeatCount = dbObject.GetInt("repeatCount", 0);
		currentPowerup = (PowerType)dbObject.GetInt("currentPowerup", 0);
		mustDieAfterPowerup = dbObject.GetBool("mustDieAfterPowerup", false);
		waitForShoveEnd = dbObject.GetBool("waitForShoveEnd", false);
		{
			// Each stored int is added to targets in array order; when there is no "targets"
			// array, targets is left as it was.
			DatabaseArray array = dbObject.GetArray("targets");
			if(array != null) {
				for(int itm = 0; itm < array.Count(); ++itm) {
					targets.Add(array.GetInt(itm));
				}
			}
		}
		// A true flag drops any attached destination. Otherwise the nested object is read only if
		// its key exists, reusing an attached Destination when there is one.
		if(dbObject.GetBool("savedDestination_is_null") == true) {
			if(savedDestination != null) {
				savedDestination = null;
			}
		} else {
			if(dbObject.Contains("savedDestination")) {
				if (savedDestination == null) {
					savedDestination = new Destination();
				}
				savedDestination.FromDatabaseObject(dbObject.GetObject("savedDestination"));
			}
		}
    }
    #endregion

    /// <summary>
    /// Flattens the state into string pairs under _prefix, so several states, or nested ones, can
    /// share one dictionary. Dictionary.Add throws on a key that already exists, so each prefix can
    /// be written only once per dictionary.
    /// </summary>
    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
        // The "!" key, with a null value, marks that a state exists at this prefix;
        // DeserializeFromStrDictionary returns null when it is missing.
        _dict.Add(_prefix + "!", null);

        // Ints and enum values use plain ToString, and the reader turns them back with int.Parse.
        _dict.Add(_prefix + "state", ((int)state).ToString());
		_dict.Add(_prefix + "playerId", playerId.ToString());
		_dict.Add(_prefix + "nextStateFrame", nextStateFrame.ToString());
		_dict.Add(_prefix + "nextCooldownFrame", nextCooldownFrame.ToString());
		_dict.Add(_prefix + "noReturnFrame", noReturnFrame.ToString());
		_dict.Add(_prefix + "depth", depth.ToString());
		_dict.Add(_prefix + "repeatCount", repeatCount.ToString());
		_dict.Add(_prefix + "currentPowerup", ((int)currentPowerup).ToString());
		// Booleans become "1" or "0"; the reader treats only "1" as true.
		_dict.Add(_prefix + "mustDieAfterPowerup", mustDieAfterPowerup ? "1":"0");
		_dict.Add(_prefix + "waitForShoveEnd", waitForShoveEnd ? "1":"0");
		// The whole list goes into one string value, which the reader splits on ';'.
		_dict.Add(_prefix + "targets", TextUtils.FormatConvert(targets, v => v.ToString(), string.Empty, string.Empty, ";", null));
		if(savedDestination != null) {
			// The nested destination's keys get the extra prefix "savedDestination.", so with
			// _prefix "p." they start with "p.savedDestination."; when it is null, no keys are
			// written for it.
			savedDestination.SerializeIntoStrDictionary(_dict, _prefix + "savedDestination.");
		}
    }
    
    /// <summary>
    /// Returns null when there is no "!" marker at _prefix. Otherwise each scalar key must be
    /// present and numeric where parsed, because indexing a missing key or int.Parse on bad text
    /// throws.
    /// </summary>
    public static PowerupComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
        PowerupComponentState _res = null;

        if(!_dict.ContainsKey(_prefix + "!")) return _res;

        _res = new PowerupComponentState();
		
		_res.state = (PowerupComponent.State)int.Parse(_dict[_prefix + "state"]);
		_res.playerId = int.Parse(_dict[_prefix + "playerId"]);
		_res.nextStateFrame = int.Parse(_dict[_prefix + "nextStateFrame"]);
		_res.nextCooldownFrame = int.Parse(_dict[_prefix + "nextCooldownFrame"]);
		_res.noReturnFrame = int.Parse(_dict[_prefix + "noReturnFrame"]);
		_res.depth = int.Parse(_dict[_prefix + "depth"]);
		_res.repeatCount = int.Parse(_dict[_prefix + "repeatCount"]);
		_res.currentPowerup = (PowerType)int.Parse(_dict[_prefix + "currentPowerup"]);
		_res.mustDieAfterPowerup = _dict[_prefix + "mustDieAfterPowerup"] == "1";
		_res.waitForShoveEnd = _dict[_prefix + "waitForShoveEnd"] == "1";
		// Empty pieces are skipped, so "" gives an empty list and "4;9" gives [4, 9], in the same
		// order.
		_res.targets = _dict[_prefix + "targets"].Split(';').Where(v => !string.IsNullOrEmpty(v)).Select(v => {
			return int.Parse(v);
		}).ToList();
		// The nested read uses the same extended prefix as the writer, and its result replaces
		// savedDestination.
		_res.savedDestination = Destination.DeserializeFromStrDictionary(_dict, _prefix + "savedDestination.");

        return _res;
    }
    
    #region EQUALS / HASHCODE
    /// <summary>
    /// Compares field by field. targets must match element by element in the same order, and
    /// savedDestination uses object.Equals, so two nulls count as equal.
    /// </summary>
    public override bool Equals(object other) {
        var obj = other as PowerupComponentState;
        if (obj == null) return false;
        return state.Equals(obj.state) 
&& playerId.Equals(obj.playerId) 
&& nextStateFrame.Equals(obj.nextStateFrame) 
&& nextCooldownFrame.Equals(obj.nextCooldownFrame) 
&& noReturnFrame.Equals(obj.noReturnFrame) 
&& depth.Equals(obj.depth) 
&& repeatCount.Equals(obj.repeatCount) 
&& currentPowerup.Equals(obj.currentPowerup) 
&& mustDieAfterPowerup.Equals(obj.mustDieAfterPowerup) 
&& waitForShoveEnd.Equals(obj.waitForShoveEnd) 
&& targets.SequenceEqual(obj.targets) 
&& object.Equals(savedDestination, obj.savedDestination);
    }

    /// <summary>
    /// Starts at 13 and folds in each field as hash * 7 + fieldHash, in the same order as Equals;
    /// in C#'s default unchecked context, overflow wraps around instead of throwing.
    /// </summary>
    public override int GetHashCode() {
        int hash = 13;
		hash = (hash * 7) + state.GetHashCode();
		hash = (hash * 7) + playerId.GetHashCode();
		hash = (hash * 7) + nextStateFrame.GetHashCode();
		hash = (hash * 7) + nextCooldownFrame.GetHashCode();
		hash = (hash * 7) + noReturnFrame.GetHashCode();
		hash = (hash * 7) + depth.GetHashCode();
		hash = (hash * 7) + repeatCount.GetHashCode();
		hash = (hash * 7) + currentPowerup.GetHashCode();
		hash = (hash * 7) + mustDieAfterPowerup.GetHashCode();
		hash = (hash * 7) + waitForShoveEnd.GetHashCode();
		hash = (hash * 7) + targets.ItemsHash();
		// A null destination adds 0, so the step still runs and the fields before it keep their
		// weight.
		hash = (hash * 7) + (savedDestination == null ? 0 : savedDestination.GetHashCode());
        return hash;
    }
    #endregion

    #region COPY
    /// <summary>
    /// Makes an independent copy by writing this state into a new Message and parsing it into a new
    /// instance. The copy gets its own targets list and, when one is set, its own Destination
    /// created during parsing.
    /// </summary>
    public PowerupComponentState Copy() {
        Message message = Message.Create("PowerupComponentState");
        Serialize(message);
        PowerupComponentState res = new PowerupComponentState();
        uint offset = 0;
        res.ParseFromMessage(message, ref offset);
        return res;
    }
    #endregion
}

/// <summary>
/// A Message carrying details.
/// </summary>
public class ManaComponentState  : IMessage {
	public float mana;
	public float superCharge;
	public float manaReloadMultiplier;
    /// <summary>
    /// Writes this state into the given message.
    /// </summary>
    /// <param name="message">Message to write into</param>
    public void Serialize(Message message) {
        // Three float entries, in the order ParseFromMessage reads them.
        message.Add(mana);
		message.Add(superCharge);
		message.Add(manaReloadMultiplier);
    }

    public void ParseFromMessage(Message message) {
		uint offset = 0;
        ParseFromMessage(message, ref offset);
    }

	/// <summary>
	/// Reads this state from the given message, starting at the given offset.
	/// </summary>
	/// <param name="message">Encoded  message</param>
	public void ParseFromMessage(Message message, ref uint offset) {
		// Advances offset by three in total, leaving it at the entry after manaReloadMultiplier.
		mana = message.GetFloat(offset++);
		superCharge = message.GetFloat(offset++);
		manaReloadMultiplier = message.GetFloat(offset++);
	}

    #region DB
    public DatabaseObject ToDatabaseObject() {
        DatabaseObject _dbObject = new DatabaseObject();
		
        _dbObject.Set("mana", mana);
        _dbObject.Set("superCharge", superCharge);
        _dbObject.Set("manaReloadMultiplier", manaReloadMultiplier);
        
        return _dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject) {
		// Missing keys read as 0f, so a record without "manaReloadMultiplier" gives a multiplier
		// of 0.
		mana = dbObject.GetFloat("mana", 0f);
		superCharge = dbObject.GetFloat("superCharge", 0f);
		manaReloadMultiplier = dbObject.GetFloat("manaReloadMultiplier", 0f);
    }
    #endregion

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
        _dict.Add(_prefix + "!", null);

        // The "R" round-trip format with the invariant culture writes text that float.Parse, with
        // the same culture, turns back into the same float, whatever the machine's decimal
        // separator.
        _dict.Add(_prefix + "mana", mana.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "superCharge", superCharge.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "manaReloadMultiplier", manaReloadMultiplier.ToString("R", CultureInfo.InvariantCulture));
    }
    
    public static ManaComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
        ManaComponentState _res = null;

        // Without the "!" marker no instance is created, which lets a caller test whether a mana
        // state was stored at this prefix.
        if(!_dict.ContainsKey(_prefix + "!")) return _res;

        _res = new ManaComponentState();
		
		_res.mana = float.Parse(_dict[_prefix + "mana"], CultureInfo.InvariantCulture);
		_res.superCharge = float.Parse(_dict[_prefix + "superCharge"], CultureInfo.InvariantCulture);
		_res.manaReloadMultiplier = float.Parse(_dict[_prefix + "manaReloadMultiplier"], CultureInfo.InvariantCulture);

        return _res;
    }
    
    #region EQUALS / HASHCODE
    public override bool Equals(object other) {
        var obj = other as ManaComponentState;
        if (obj == null) return false;
        // float.Equals compares exact values and, unlike ==, treats NaN as equal to NaN, so a
        // state holding NaN still equals its own copy.
        return mana.Equals(obj.mana) 
&& superCharge.Equals(obj.superCharge) 
&& manaReloadMultiplier.Equals(obj.manaReloadMultiplier);
    }

    public override int GetHashCode() {
        int hash = 13;
		// Worked example: with all three fields at 0f, whose hash is 0, hash goes 13 → 91 → 637 →
		// 4459.
		hash = (hash * 7) + mana.GetHashCode();
		hash = (hash * 7) + superCharge.GetHashCode();
		hash = (hash * 7) + manaReloadMultiplier.GetHashCode();
        return hash;
    }
    #endregion

    #region COPY
    /// <summary>
    /// Same Message round trip as PowerupComponentState.Copy; with only value fields, the copy
    /// shares nothing with the original.
    /// </summary>
    public ManaComponentState Copy() {
        Message message = Message.Create("ManaComponentState");
        Serialize(message);
        ManaComponentState res = new ManaComponentState();
        uint offset = 0;
        res.ParseFromMessage(message, ref offset);
        return res;
    }
    #endregion
}

/// <summary>
/// A Message carrying details.
/// </summary>
public class MinionSpawnerState  : IMessage {
	public int tierNum;
	public int lane;
	public float autoCooldown;
	public float poolCooldown;
	public int poolAmount;
    /// <summary>
    /// Writes this state into the given message.
    /// </summary>
    /// <param name="message">Message to write into</param>
    public void Serialize(Message message) {
        // Entry types are mixed: tierNum and lane are ints, the two cooldowns are floats, and
        // poolAmount is an int. ParseFromMessage must call GetInt or GetFloat at the matching
        // positions.
        message.Add(tierNum);
		message.Add(lane);
		message.Add(autoCooldown);
		message.Add(poolCooldown);
		message.Add(poolAmount);
    }

    public void ParseFromMessage(Message message) {
		uint offset = 0;
        ParseFromMessage(message, ref offset);
    }

	/// <summary>
	/// Reads this state from the given message, starting at the given offset.
	/// </summary>
	/// <param name="message">Encoded  message</param>
	public void ParseFromMessage(Message message, ref uint offset) {
		// Reads five entries and leaves offset five past where it started.
		tierNum = message.GetInt(offset++);
		lane = message.GetInt(offset++);
		autoCooldown = message.GetFloat(offset++);
		poolCooldown = message.GetFloat(offset++);
		poolAmount = message.GetInt(offset++);
	}

    #region DB
    public DatabaseObject ToDatabaseObject() {
        DatabaseObject _dbObject = new DatabaseObject();
		
        _dbObject.Set("tierNum", tierNum);
        _dbObject.Set("lane", lane);
        _dbObject.Set("autoCooldown", autoCooldown);
        _dbObject.Set("poolCooldown", poolCooldown);
        _dbObject.Set("poolAmount", poolAmount);
        
        return _dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject) {
		// Ints default to 0 and floats to 0f when their key is missing.
		tierNum = dbObject.GetInt("tierNum", 0);
		lane = dbObject.GetInt("lane", 0);
		autoCooldown = dbObject.GetFloat("autoCooldown", 0f);
		poolCooldown = dbObject.GetFloat("poolCooldown", 0f);
		poolAmount = dbObject.GetInt("poolAmount", 0);
    }
    #endregion

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
        _dict.Add(_prefix + "!", null);

        _dict.Add(_prefix + "tierNum", tierNum.ToString());
		_dict.Add(_prefix + "lane", lane.ToString());
		// The cooldown floats use the culture-independent round-trip format; the int fields beside
		// them use plain ToString.
		_dict.Add(_prefix + "autoCooldown", autoCooldown.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "poolCooldown", poolCooldown.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "poolAmount", poolAmount.ToString());
    }
    
    public static MinionSpawnerState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
        MinionSpawnerState _res = null;

        // Returns null when no spawner state was stored at this prefix; a present marker with a
        // missing field key throws on lookup.
        if(!_dict.ContainsKey(_prefix + "!")) return _res;

        _res = new MinionSpawnerState();
		
		_res.tierNum = int.Parse(_dict[_prefix + "tierNum"]);
		_res.lane = int.Parse(_dict[_prefix + "lane"]);
		_res.autoCooldown = float.Parse(_dict[_prefix + "autoCooldown"], CultureInfo.InvariantCulture);
		_res.poolCooldown = float.Parse(_dict[_prefix + "poolCooldown"], CultureInfo.InvariantCulture);
		_res.poolAmount = int.Parse(_dict[_prefix + "poolAmount"]);

        return _res;
    }
    
    #region EQUALS / HASHCODE
    public override bool Equals(object other) {
        var obj = other as MinionSpawnerState;
        if (obj == null) return false;
        // Every field must match; the cooldowns are compared as exact floats, with no tolerance.
        return tierNum.Equals(obj.tierNum) 
&& lane.Equals(obj.lane) 
&& autoCooldown.Equals(obj.autoCooldown) 
&& poolCooldown.Equals(obj.poolCooldown) 
&& poolAmount.Equals(obj.poolAmount);
    }

    public override int GetHashCode() {
        int hash = 13;
		// Same 13-then-times-7 fold as the other states, over the five fields in declaration
		// order.
		hash = (hash * 7) + tierNum.GetHashCode();
		hash = (hash * 7) + lane.GetHashCode();
		hash = (hash * 7) + autoCooldown.GetHashCode();
		hash = (hash * 7) + poolCooldown.GetHashCode();
		hash = (hash * 7) + poolAmount.GetHashCode();
        return hash;
    }
    #endregion

    #region COPY
    /// <summary>
    /// Copies through a Message, so the copy keeps exactly the five values that Serialize writes.
    /// </summary>
    public MinionSpawnerState Copy() {
        Message message = Message.Create("MinionSpawnerState");
        Serialize(message);
        MinionSpawnerState res = new MinionSpawnerState();
        uint offset = 0;
        res.ParseFromMessage(message, ref offset);
        return res;
    }
    #endregion
}

/// <summary>
/// A Message carrying details.
/// </summary>
public class LivingComponentState  : IMessage {
	public float health;
	public float evasionTime;
	public float stunCooldown;
	public float unstoppableTime;
	public float lifeTime;
    /// <summary>
    /// Writes this state into the given message.
    /// </summary>
    /// <param name="message">Message to write into</param>
    public void Serialize(Message message) {
        // Five float entries, in the order ParseFromMessage reads them; offset advances by five in
        // total.
        message.Add(health);
		message.Add(evasionTime);
		message.Add(stunCooldown);
		message.Add(unstoppableTime);
		message.Add(lifeTime);
    }

    public void ParseFromMessage(Message message) {
		uint offset = 0;
        ParseFromMessage(message, ref offset);
    }

	/// <summary>
	/// Reads this state from the given message, starting at the given offset.
	/// </summary>
	/// <param name="message">Encoded  message</param>
	public void ParseFromMessage(Message message, ref uint offset) {
		health = message.GetFloat(offset++);
		evasionTime = message.GetFloat(offset++);
		stunCooldown = message.GetFloat(offset++);
		unstoppableTime = message.GetFloat(offset++);
		lifeTime = message.GetFloat(offset++);
	}

    #region DB
    public DatabaseObject ToDatabaseObject() {
        DatabaseObject _dbObject = new DatabaseObject();
		
        _dbObject.Set("health", health);
        _dbObject.Set("evasionTime", evasionTime);
        _dbObject.Set("stunCooldown", stunCooldown);
        _dbObject.Set("unstoppableTime", unstoppableTime);
        _dbObject.Set("lifeTime", lifeTime);
        
        return _dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject) {
		// Missing keys read as 0f, so a record without "health" restores a health of 0.
		health = dbObject.GetFloat("health", 0f);
		evasionTime = dbObject.GetFloat("evasionTime", 0f);
		stunCooldown = dbObject.GetFloat("stunCooldown", 0f);
		unstoppableTime = dbObject.GetFloat("unstoppableTime", 0f);
		lifeTime = dbObject.GetFloat("lifeTime", 0f);
    }
    #endregion

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
        _dict.Add(_prefix + "!", null);

        // Each float uses the round-trip "R" format with the invariant culture, matching the
        // invariant-culture float.Parse in DeserializeFromStrDictionary.
        _dict.Add(_prefix + "health", health.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "evasionTime", evasionTime.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "stunCooldown", stunCooldown.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "unstoppableTime", unstoppableTime.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "lifeTime", lifeTime.ToString("R", CultureInfo.InvariantCulture));
    }
    
    public static LivingComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
        LivingComponentState _res = null;

        // Returns null when no "!" marker exists at this prefix.
        if(!_dict.ContainsKey(_prefix + "!")) return _res;

        _res = new LivingComponentState();
		
		_res.health = float.Parse(_dict[_prefix + "health"], CultureInfo.InvariantCulture);
		_res.evasionTime = float.Parse(_dict[_prefix + "evasionTime"], CultureInfo.InvariantCulture);
		_res.stunCooldown = float.Parse(_dict[_prefix + "stunCooldown"], CultureInfo.InvariantCulture);
		_res.unstoppableTime = float.Parse(_dict[_prefix + "unstoppableTime"], CultureInfo.InvariantCulture);
		_res.lifeTime = float.Parse(_dict[_prefix + "lifeTime"], CultureInfo.InvariantCulture);

        return _res;
    }
    
    #region EQUALS / HASHCODE
    public override bool Equals(object other) {
        var obj = other as LivingComponentState;
        if (obj == null) return false;
        // Compares all five floats exactly; values that differ only by rounding make the states
        // unequal.
        return health.Equals(obj.health) 
&& evasionTime.Equals(obj.evasionTime) 
&& stunCooldown.Equals(obj.stunCooldown) 
&& unstoppableTime.Equals(obj.unstoppableTime) 
&& lifeTime.Equals(obj.lifeTime);
    }

    public override int GetHashCode() {
        int hash = 13;
		// Worked example: the first step always gives 91 + health.GetHashCode(), and each later
		// field multiplies the running value by 7 before adding its own hash.
		hash = (hash * 7) + health.GetHashCode();
		hash = (hash * 7) + evasionTime.GetHashCode();
		hash = (hash * 7) + stunCooldown.GetHashCode();
		hash = (hash * 7) + unstoppableTime.GetHashCode();
		hash = (hash * 7) + lifeTime.GetHashCode();
        return hash;
    }
    #endregion

    #region COPY
    /// <summary>
    /// Copies through a Message; the new instance holds the same five floats.
    /// </summary>
    public LivingComponentState Copy() {
        Message message = Message.Create("LivingComponentState");
        Serialize(message);
        LivingComponentState res = new LivingComponentState();
        uint offset = 0;
        res.ParseFromMessage(message, ref offset);
        return res;
    }
    #endregion
}

/// <summary>
/// A Message carrying details.
/// </summary>
public class BonusComponentState  : IMessage {
	public bool claimed;
	public int claimerId;
	public float value1;
	public float value2;
    /// <summary>
    /// Writes this state into the given message.
    /// </summary>
    /// <param name="message">Message to write into</param>
    public void Serialize(Message message) {
        // A boolean entry comes first, then an int and two floats, so the reader must call
        // GetBoolean, GetInt, GetFloat, GetFloat in that order.
        message.Add(claimed);
		message.Add(claimerId);
		message.Add(value1);
		message.Add(value2);
    }

    public void ParseFromMessage(Message message) {
		uint offset = 0;
        ParseFromMessage(message, ref offset);
    }

	/// <summary>
	/// Reads this state from the given message, starting at the given offset.
	/// </summary>
	/// <param name="message">Encoded  message</param>
	public void ParseFromMessage(Message message, ref uint offset) {
		// Reads four entries and leaves offset four past its starting value.
		claimed = message.GetBoolean(offset++);
		claimerId = message.GetInt(offset++);
		value1 = message.GetFloat(offset++);
		value2 = message.GetFloat(offset++);
	}

    #region DB
    public DatabaseObject ToDatabaseObject() {
        DatabaseObject _dbObject = new DatabaseObject();
		
        _dbObject.Set("claimed", claimed);
        _dbObject.Set("claimerId", claimerId);
        _dbObject.Set("value1", value1);
        _dbObject.Set("value2", value2);
        
        return _dbObject;
    }

    public void FromDatabaseObject(DatabaseObject dbObject) {
		// claimed defaults to false and the other fields to 0 when their keys are missing.
		claimed = dbObject.GetBool("claimed", false);
		claimerId = dbObject.GetInt("claimerId", 0);
		value1 = dbObject.GetFloat("value1", 0f);
		value2 = dbObject.GetFloat("value2", 0f);
    }
    #endregion

    public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
        _dict.Add(_prefix + "!", null);

        // claimed is written as "1" or "0"; claimerId as an int string; value1 and value2 in
        // round-trip float form.
        _dict.Add(_prefix + "claimed", claimed ? "1":"0");
		_dict.Add(_prefix + "claimerId", claimerId.ToString());
		_dict.Add(_prefix + "value1", value1.ToString("R", CultureInfo.InvariantCulture));
		_dict.Add(_prefix + "value2", value2.ToString("R", CultureInfo.InvariantCulture));
    }
    
    public static BonusComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
    {
        BonusComponentState _res = null;

        if(!_dict.ContainsKey(_prefix + "!")) return _res;

        _res = new BonusComponentState();
		
		// Only the exact text "1" reads as true, so "0", "true" or any other text gives false,
		// while a missing key throws.
		_res.claimed = _dict[_prefix + "claimed"] == "1";
		_res.claimerId = int.Parse(_dict[_prefix + "claimerId"]);
		_res.value1 = float.Parse(_dict[_prefix + "value1"], CultureInfo.InvariantCulture);
		_res.value2 = float.Parse(_dict[_prefix + "value2"], CultureInfo.InvariantCulture);

        return _res;
    }
    
    #region EQUALS / HASHCODE
    public override bool Equals(object other) {
        var obj = other as BonusComponentState;
        if (obj == null) return false;
        // Checks the boolean, the int and both floats; all four must match.
        return claimed.Equals(obj.claimed) 
&& claimerId.Equals(obj.claimerId) 
&& value1.Equals(obj.value1) 
&& value2.Equals(obj.value2);
    }

    public override int GetHashCode() {
        int hash = 13;
		// claimed contributes through bool.GetHashCode, which differs for true and false, so two
		// states that differ only in claimed usually get different hashes.
		hash = (hash * 7) + claimed.GetHashCode();
		hash = (hash * 7) + claimerId.GetHashCode();
		hash = (hash * 7) + value1.GetHashCode();
		hash = (hash * 7) + value2.GetHashCode();
        return hash;
    }
    #endregion

    #region COPY
    /// <summary>
    /// Copies through a Message; all four fields come out as written by Serialize.
    /// </summary>
    public BonusComponentState Copy() {
        Message message = Message.Create("BonusComponentState");
        Serialize(message);
        BonusComponentState res = new BonusComponentState();
        uint offset = 0;
        res.ParseFromMessage(message, ref offset);
        return res;
    }
    #endregion
}

} // namespace 
