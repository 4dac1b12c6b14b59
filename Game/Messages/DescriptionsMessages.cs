/*
 * Defines three game state types, a list of waves with their per-wave data and a unit description,
 * that each convert to and from four forms: a flat binary Message, a DatabaseObject, a flat string
 * dictionary, and a deep copy. In the binary form every value fills one slot, and a parent passes
 * its running offset by ref into each nested ParseFromMessage so the child resumes where the
 * parent stopped. WaveManagerState nests WaveState this way, and UnitDescription nests UnitStats
 * and UnitPower. In every form, reading must take values in exactly the order they were written.
 * Equals and GetHashCode compare field by field, and Copy works by a binary round trip.
 */
using System.Collections.Generic;
using ServiceMessages;
using Common;
using Persistence;
using System;
using InGame.Utils;
using System.Diagnostics;
using System.Linq;
using System.Globalization;

namespace Messages
{
    /// <summary>
    /// Holds an ordered list of waves; every conversion keeps the list order, so index i in one
    /// form is index i in the others.
    /// </summary>
    public class WaveManagerState : IMessage
    {
        /// <summary>
        /// Starts empty, and each conversion path checks for or replaces a null list before use.
        /// </summary>
        public List<WaveState> waves = new List<WaveState>();

        public WaveManagerState()    
        {
        }

        /// <summary>
        /// Writes the wave count first so ParseFromMessage knows how many nested waves follow; each
        /// wave then appends its own slots.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(waves == null ? 0 : waves.Count());
            if (waves != null)
            {
                foreach (WaveState item in waves)
                {
                    item.Serialize(message);
                }
            }
        }

        /// <summary>
        /// Parses a message that starts with this object, from slot 0.
        /// </summary>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Shares offset with its caller, so this state can be read from the middle of a larger
        /// message and leaves offset just past its last wave.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // Reads the count written by Serialize; zero gives an empty list.
            int count = message.GetInt(offset++);
            // Clearing first means every wave in the loop below is a new WaveState that is
            // appended and then filled.
            if (waves == null) waves = new List<WaveState>();
            else waves.Clear();
            for (uint index = 0; index < count; index++)
            {
                WaveState item = null;
                if (waves.Count > index)
                {
                    item = waves[(int)index];
                }
                else
                {
                    item = new WaveState();
                    waves.Add(item);
                }

                // The wave reads its own slots and advances the same offset, so the next wave
                // starts right after it.
                item.ParseFromMessage(message, ref offset);
            }
        }

        /// <summary>
        /// Each wave becomes a nested DatabaseObject inside a "waves" array, in list order.
        /// </summary>
        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject persistObject = new DatabaseObject();
            DatabaseArray waves = new DatabaseArray();
            this.waves.ForEach(o => waves.Add(o.ToDatabaseObject()));
            persistObject.Set("waves", waves);
            return persistObject;
        }

        /// <summary>
        /// Appends the stored waves to whatever the list already holds rather than replacing it; a
        /// new instance starts empty, so on one of those the result matches the stored array. A
        /// missing "waves" array leaves the list as it was.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            var array = dbObject.GetArray("waves");
            if (array != null)
            {
                for (int i = 0; i < array.Count(); i++)
                {
                    var temp_waves = new WaveState();
                    temp_waves.FromDatabaseObject(array.GetObject(i));
                    this.waves.Add(temp_waves);
                }
            }
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // The "!" key marks that an object exists at this prefix; its value is never read.
            _dict.Add(_prefix + "!", null);
            // The count includes null entries, which write no keys of their own.
            _dict.Add(_prefix + "waves@n", waves.Count.ToString());
            for (int i = 0; i < waves.Count; i++)
            {
                var element = waves[i];
                // A skipped null leaves no "!" marker at its index, so the deserializer gets null
                // back for that slot and the list keeps its length.
                if (element == null) continue;
                element.SerializeIntoStrDictionary(_dict, _prefix + "waves@" + i.ToString() + ".");
            }
        }

        /// <summary>
        /// Returns null when no "!" marker exists at the prefix, which is how a null object
        /// round-trips; a missing or unparsable count key throws.
        /// </summary>
        public static WaveManagerState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!")) return null;
            var _result = new WaveManagerState();
            int waves_y_count = int.Parse(_dict[_prefix + "waves@n"]);
            _result.waves = new System.Collections.Generic.List<Messages.WaveState>();
            for (int i = 0; i < waves_y_count; i++)
            {
                // Each index gets the same "waves@i." prefix that SerializeIntoStrDictionary used.
                _result.waves.Add(WaveState.DeserializeFromStrDictionary(_dict, _prefix + "waves@" + i.ToString() + "."));
            }
            return _result;
        }

        public override bool Equals(object other)
        {
            var otherObj = other as WaveManagerState;
            if (otherObj == null) return false;
            // SequenceEqual compares element by element with WaveState.Equals, so order and length
            // both matter.
            return waves.SequenceEqual(otherObj.waves);
        }

        /// <summary>
        /// Starts at 13 and folds in each field as hash * 7 + fieldHash.
        /// </summary>
        public override int GetHashCode()
        {
            int result_hash_code = 13;
            result_hash_code = result_hash_code * 7 + waves.GetHashCode();
            return result_hash_code;
        }

        /// <summary>
        /// Makes a deep copy by writing this object into a fresh Message and parsing it into a new
        /// instance, so the copy shares no wave list or wave objects with the original.
        /// </summary>
        public WaveManagerState Copy()
        {
            Message message = Message.Create("WaveManagerState");
            this.Serialize(message);
            var copy = new WaveManagerState();
            uint offset = 0;
            copy.ParseFromMessage(message, ref offset);
            return copy;
        }
    }

    /// <summary>
    /// Describes one wave: its deployer, its own id, a horizontal position and the ids in the
    /// affected list.
    /// </summary>
    public class WaveState : IMessage
    {
        public int deployerId = 0;
        public int id = 0;
        public float posx = 0;
        public List<int> affected = new List<int>();

        public WaveState()    
        {
        }

        /// <summary>
        /// Slot order is: affected count, each affected value, deployerId, id, posx; it differs
        /// from the field order, and ParseFromMessage must match it.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(affected == null ? 0 : affected.Count());
            if (affected != null)
            {
                foreach (int item in affected)
                {
                    message.Add(item);
                }
            }
            // The three scalars come after the variable-length list, so their slots shift with the
            // list length; two affected ids put deployerId at slot 3.
            message.Add(deployerId);
            message.Add(id);
            message.Add(posx);
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Advances offset by 4 plus the number of affected ids, leaving it at the next object's
        /// first slot.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // The list is cleared, so every value in the loop is appended in stored order.
            int count = message.GetInt(offset++);
            if (affected == null) affected = new List<int>();
            else affected.Clear();
            for (uint index = 0; index < count; index++)
            {
                if (affected.Count > index)
                {
                    affected[(int)index] = (message.GetInt(offset++));
                }
                else
                {
                    affected.Add(message.GetInt(offset++));
                }
            }
            deployerId = message.GetInt(offset++);
            id = message.GetInt(offset++);
            posx = message.GetFloat(offset++);
        }

        /// <summary>
        /// Affected ids are stored as a plain integer array and the scalars under their field
        /// names.
        /// </summary>
        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject persistObject = new DatabaseObject();
            DatabaseArray affected = new DatabaseArray();
            this.affected.ForEach(o => affected.Add(o));
            persistObject.Set("affected", affected);
            persistObject.Set("deployerId", this.deployerId);
            persistObject.Set("id", this.id);
            persistObject.Set("posx", this.posx);
            return persistObject;
        }

        /// <summary>
        /// Affected ids are appended to the existing list, not put in place of it; a missing scalar
        /// key falls back to 0.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            var array = dbObject.GetArray("affected");
            if (array != null)
            {
                for (int i = 0; i < array.Count(); i++)
                {
                    this.affected.Add(array.GetInt(i));
                }
            }
            this.deployerId = dbObject.GetInt("deployerId", 0);
            this.id = dbObject.GetInt("id", 0);
            this.posx = dbObject.GetFloat("posx", 0);
        }

        /// <summary>
        /// Writes the "!" marker plus one key per field; affected is flattened into a single
        /// ";"-separated value.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "affected", TextUtils.FormatConvert(affected, v => v.ToString(), string.Empty, string.Empty, ";", null));
            _dict.Add(_prefix + "deployerId", deployerId.ToString());
            _dict.Add(_prefix + "id", id.ToString());
            // "R" with the invariant culture writes a float that parses back to the same value
            // whatever the machine's locale.
            _dict.Add(_prefix + "posx", posx.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns null when the "!" marker is missing at this prefix; any other missing key
        /// throws.
        /// </summary>
        public static WaveState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!")) return null;
            var _result = new WaveState();
            // Empty pieces are dropped, so "" gives an empty list and "4;7" gives [4, 7].
            _result.affected = _dict[_prefix + "affected"].Split(';').Where(v => !string.IsNullOrEmpty(v)).Select(v => int.Parse(v)).ToList();
            _result.deployerId = int.Parse(_dict[_prefix + "deployerId"]);
            _result.id = int.Parse(_dict[_prefix + "id"]);
            // Parses with the invariant culture to match the writer, so "1.5" means one and a half
            // on any locale.
            _result.posx = float.Parse(_dict[_prefix + "posx"], CultureInfo.InvariantCulture);
            return _result;
        }

        /// <summary>
        /// Two waves are equal when affected holds the same ids in the same order and all three
        /// scalars match; float.Equals treats two NaN positions as equal.
        /// </summary>
        public override bool Equals(object other)
        {
            var otherObj = other as WaveState;
            if (otherObj == null) return false;
            return affected.SequenceEqual(otherObj.affected) &&
                deployerId.Equals(otherObj.deployerId) &&
                id.Equals(otherObj.id) &&
                posx.Equals(otherObj.posx) &&
                true;
        }

        public override int GetHashCode()
        {
            int result_hash_code = 13;
            result_hash_code = result_hash_code * 7 + affected.GetHashCode();
            result_hash_code = result_hash_code * 7 + deployerId.GetHashCode();
            result_hash_code = result_hash_code * 7 + id.GetHashCode();
            result_hash_code = result_hash_code * 7 + posx.GetHashCode();
            return result_hash_code;
        }

        /// <summary>
        /// Deep copy by binary round trip, so the copy's affected list is a new list.
        /// </summary>
        public WaveState Copy()
        {
            Message message = Message.Create("WaveState");
            this.Serialize(message);
            var copy = new WaveState();
            uint offset = 0;
            copy.ParseFromMessage(message, ref offset);
            return copy;
        }
    }

    /// <summary>
    /// Shows the unit's name in the debugger.
    /// </summary>
    [DebuggerDisplay("{name}")]
    public class UnitDescription : IMessage
    {
        public string name = string.Empty;
        public GameObjectType type;
        public UnitType unitType;
        public UnitStats stats;
        public UnitPower active;
        public UnitPower automatic;
        public int level = 0;
        public string spawnModifier = string.Empty;
        public string skin = string.Empty;

        public UnitDescription()    
        {
        }

        /// <summary>
        /// Each of stats, active and automatic is written as a boolean presence flag followed by
        /// its own slots only when it is non-null, so a reader knows whether nested slots follow.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(name);
            message.Add((int)type);
            message.Add((int)unitType);
            if (stats != null)
            {
                message.Add(true);
                stats.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (active != null)
            {
                message.Add(true);
                active.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (automatic != null)
            {
                message.Add(true);
                automatic.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            // The three trailing values come after the nested objects, so their slot positions
            // depend on which nested objects were present.
            message.Add(level);
            message.Add(spawnModifier);
            message.Add(skin);
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads values in the order Serialize wrote them; type and unitType go back from int to
        /// their enums.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.name = message.GetString(offset++);
            this.type = (GameObjectType)message.GetInt(offset++);
            this.unitType = (UnitType)message.GetInt(offset++);
            // When a presence flag is false the field keeps whatever it already held, since it is
            // not set to null; a new instance, as in Copy, already holds null there.
            if (message.GetBoolean(offset++))
            {
                if (stats == null)
                {
                    stats = new UnitStats();
                }
                // An existing nested object is reused and filled in place; a new one is created
                // only if the field was null.
                stats.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (active == null)
                {
                    active = new UnitPower();
                }
                active.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (automatic == null)
                {
                    automatic = new UnitPower();
                }
                automatic.ParseFromMessage(message, ref offset);
            }
            this.level = message.GetInt(offset++);
            this.spawnModifier = message.GetString(offset++);
            this.skin = message.GetString(offset++);
        }

        /// <summary>
        /// Each nested object gets an explicit "_is_null" flag beside its own key, so a stored null
        /// can be told apart from a missing entry.
        /// </summary>
        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject persistObject = new DatabaseObject();
            persistObject.Set("name", this.name);
            persistObject.Set("type", (int)this.type);
            persistObject.Set("unitType", (int)this.unitType);
            persistObject.Set("stats_is_null", stats == null);
            if (stats != null)
            {
                persistObject.Set("stats", stats.ToDatabaseObject());
            }
            persistObject.Set("active_is_null", active == null);
            if (active != null)
            {
                persistObject.Set("active", active.ToDatabaseObject());
            }
            persistObject.Set("automatic_is_null", automatic == null);
            if (automatic != null)
            {
                persistObject.Set("automatic", automatic.ToDatabaseObject());
            }
            persistObject.Set("level", this.level);
            persistObject.Set("spawnModifier", this.spawnModifier);
            persistObject.Set("skin", this.skin);
            return persistObject;
        }

        /// <summary>
        /// Missing scalar keys fall back to empty strings or 0, and the enums take the value 0.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            this.name = dbObject.GetString("name", string.Empty);
            this.type = (GameObjectType) dbObject.GetInt("type", 0);
            this.unitType = (UnitType) dbObject.GetInt("unitType", 0);
            // Only a stored flag of true clears the field; a false or missing flag falls through
            // to the "stats" key check.
            if (dbObject.GetBool("stats_is_null") == true && dbObject.GetBool("stats_is_null").HasValue)
            {
                if (stats != null)
                {
                    stats = null;
                }
            }
            else if (dbObject.Contains("stats"))
            {
                // If the flag is not true and no "stats" key exists, the current field is left
                // unchanged.
                if (stats == null)
                {
                    stats = new UnitStats();
                }
                // Fills an existing stats object in place rather than replacing it.
                stats.FromDatabaseObject(dbObject.GetObject("stats"));
            }
            // Follows the same rules as stats: a true flag clears the field, otherwise a present
            // key fills it.
            if (dbObject.GetBool("active_is_null") == true && dbObject.GetBool("active_is_null").HasValue)
            {
                if (active != null)
                {
                    active = null;
                }
            }
            else if (dbObject.Contains("active"))
            {
                if (active == null)
                {
                    active = new UnitPower();
                }
                active.FromDatabaseObject(dbObject.GetObject("active"));
            }
            // Follows the same rules as stats and active.
            if (dbObject.GetBool("automatic_is_null") == true && dbObject.GetBool("automatic_is_null").HasValue)
            {
                if (automatic != null)
                {
                    automatic = null;
                }
            }
            else if (dbObject.Contains("automatic"))
            {
                if (automatic == null)
                {
                    automatic = new UnitPower();
                }
                automatic.FromDatabaseObject(dbObject.GetObject("automatic"));
            }
            this.level = dbObject.GetInt("level", 0);
            this.spawnModifier = dbObject.GetString("spawnModifier", string.Empty);
            this.skin = dbObject.GetString("skin", string.Empty);
        }

        /// <summary>
        /// A null nested object writes no keys, so it has no "!" marker under its prefix.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "name", name);
            _dict.Add(_prefix + "type", ((int)type).ToString());
            _dict.Add(_prefix + "unitType", ((int)unitType).ToString());
            // Nested keys are written under "stats.", so a stats field f appears as prefix +
            // "stats.f".
            if (stats != null)
            {
                stats.SerializeIntoStrDictionary(_dict, _prefix + "stats.");
            }
            if (active != null)
            {
                active.SerializeIntoStrDictionary(_dict, _prefix + "active.");
            }
            if (automatic != null)
            {
                automatic.SerializeIntoStrDictionary(_dict, _prefix + "automatic.");
            }
            _dict.Add(_prefix + "level", level.ToString());
            _dict.Add(_prefix + "spawnModifier", spawnModifier);
            _dict.Add(_prefix + "skin", skin);
        }

        /// <summary>
        /// A missing "!" marker returns null; nested objects come back null when their own prefixed
        /// marker is absent.
        /// </summary>
        public static UnitDescription DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!")) return null;
            var _result = new UnitDescription();
            _result.name = _dict[_prefix + "name"];
            _result.type = (GameObjectType)int.Parse(_dict[_prefix + "type"]);
            _result.unitType = (UnitType)int.Parse(_dict[_prefix + "unitType"]);
            // Returns null when stats was null at write time, since no "stats.!" key exists.
            _result.stats = UnitStats.DeserializeFromStrDictionary(_dict, _prefix + "stats.");
            _result.active = UnitPower.DeserializeFromStrDictionary(_dict, _prefix + "active.");
            _result.automatic = UnitPower.DeserializeFromStrDictionary(_dict, _prefix + "automatic.");
            _result.level = int.Parse(_dict[_prefix + "level"]);
            _result.spawnModifier = _dict[_prefix + "spawnModifier"];
            _result.skin = _dict[_prefix + "skin"];
            return _result;
        }

        /// <summary>
        /// A null stats, active or automatic on this side matches only a null on the other side,
        /// so Equals is symmetric.
        /// </summary>
        public override bool Equals(object other)
        {
            var otherObj = other as UnitDescription;
            if (otherObj == null) return false;
            // Strings are compared with string.Equals, which is ordinal and case-sensitive; nested
            // objects go through object.Equals.
            return name.Equals(otherObj.name) &&
                type.Equals(otherObj.type) &&
                unitType.Equals(otherObj.unitType) &&
                object.Equals(stats, otherObj.stats) &&
                object.Equals(active, otherObj.active) &&
                object.Equals(automatic, otherObj.automatic) &&
                level.Equals(otherObj.level) &&
                spawnModifier.Equals(otherObj.spawnModifier) && 
                skin.Equals(otherObj.skin) && 
                true;
        }

        /// <summary>
        /// Folds every field in the same field order as Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int result_hash_code = 13;
            result_hash_code = result_hash_code * 7 + name.GetHashCode();
            result_hash_code = result_hash_code * 7 + type.GetHashCode();
            result_hash_code = result_hash_code * 7 + unitType.GetHashCode();
            // A null nested object adds 0, so hashing never dereferences it.
            result_hash_code = result_hash_code * 7 + (stats == null ? 0 : stats.GetHashCode());
            result_hash_code = result_hash_code * 7 + (active == null ? 0 : active.GetHashCode());
            result_hash_code = result_hash_code * 7 + (automatic == null ? 0 : automatic.GetHashCode());
            result_hash_code = result_hash_code * 7 + level.GetHashCode();
            result_hash_code = result_hash_code * 7 + spawnModifier.GetHashCode();
            result_hash_code = result_hash_code * 7 + skin.GetHashCode();
            return result_hash_code;
        }

        /// <summary>
        /// Deep copy by binary round trip, so nested stats and powers are new instances rather than
        /// shared references.
        /// </summary>
        public UnitDescription Copy()
        {
            Message message = Message.Create("UnitDescription");
            this.Serialize(message);
            var copy = new UnitDescription();
            uint offset = 0;
            copy.ParseFromMessage(message, ref offset);
            return copy;
        }
    }
}
