/*
 * Carries a snapshot of game state at one frame: two integers, four lists of element states and
 * two optional manager states. It converts that snapshot to and from a positional Message, a
 * DatabaseObject and a flat string dictionary. Each format visits the fields in the same order and
 * hands every element and manager to its own type's methods, passing along a shared offset, a
 * nested database object or a key prefix. Lists are written as a count followed by the elements,
 * and optional managers carry a presence marker so that absence survives the round trip. Copy
 * reuses the Message path to build an independent instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;
using ServiceMessages;

namespace Messages
{
    public class GameStateUpdate : IMessage
    {
        public int frame;
        public int factoryState;
        /// <summary>
        /// Every list field starts as an empty list. The database and string-dictionary writers
        /// rely on this, because they do not check the lists for null.
        /// </summary>
        public List<GameObjectState> units = new List<GameObjectState>();
        public List<FractionedAttackState> fractionedAttacks = new List<FractionedAttackState>();
        public List<TrapState> traps = new List<TrapState>();
        public List<SpawnBonusTaskState> spawnBonusTasks = new List<SpawnBonusTaskState>();
        public ProjectileManagerState projectileState;
        public WaveManagerState waveState;

        /// <summary>
        /// The layout is frame, then factoryState, then for each list its count followed by each
        /// element's serialized fields, then a flag and body for each manager. ParseFromMessage
        /// reads positions in exactly this sequence, so reordering either side misaligns every
        /// later value.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(frame);
            message.Add(factoryState);
            // A null list is written as count 0, so it parses back as an empty list rather than
            // null.
            message.Add(units == null ? 0 : units.Count());
            if (units != null)
            {
                foreach (GameObjectState o in units)
                {
                    o.Serialize(message);
                }
            }
            message.Add(fractionedAttacks == null ? 0 : fractionedAttacks.Count());
            if (fractionedAttacks != null)
            {
                foreach (FractionedAttackState o in fractionedAttacks)
                {
                    o.Serialize(message);
                }
            }
            message.Add(traps == null ? 0 : traps.Count());
            if (traps != null)
            {
                foreach (TrapState o in traps)
                {
                    o.Serialize(message);
                }
            }
            message.Add(spawnBonusTasks == null ? 0 : spawnBonusTasks.Count());
            if (spawnBonusTasks != null)
            {
                foreach (SpawnBonusTaskState o in spawnBonusTasks)
                {
                    o.Serialize(message);
                }
            }
            // A false flag is followed by nothing for that manager, so the next value belongs to
            // the following field.
            if (projectileState != null)
            {
                message.Add(true);
                projectileState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (waveState != null)
            {
                message.Add(true);
                waveState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Each element parser moves the shared offset past its own fields, which is how the
        /// count-driven loops find where the next element begins. For example, with two units the
        /// units count is read at position 2, and both unit parses run before the fractionedAttacks
        /// count is read.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            frame = message.GetInt(offset++);
            factoryState = message.GetInt(offset++);
            int unitsLen = message.GetInt(offset++);
            if (units == null)
            {
                units = new List<GameObjectState>();
            } else 
            {
                // Because the list was just cleared, Count equals i on every pass of the loop
                // below. Each iteration therefore appends a new element, and the list ends with
                // exactly the parsed count.
                units.Clear();
            }
            // The uint index and int count are compared as long values, so a negative count read
            // from the message makes the loop run zero times.
            for (uint i = 0; i < unitsLen; i++) {
                GameObjectState val = null;
                if(units.Count > i)
                {
                    val = units[(int)i];
                }
                else 
                {
                    val = new GameObjectState();
                    units.Add(val);
                }
                val.ParseFromMessage(message, ref offset);
            }
            int fractionedAttacksLen = message.GetInt(offset++);
            if (fractionedAttacks == null)
            {
                fractionedAttacks = new List<FractionedAttackState>();
            } else 
            {
                fractionedAttacks.Clear();
            }
            for (uint i = 0; i < fractionedAttacksLen; i++) {
                FractionedAttackState val = null;
                if(fractionedAttacks.Count > i)
                {
                    val = fractionedAttacks[(int)i];
                }
                else 
                {
                    val = new FractionedAttackState();
                    fractionedAttacks.Add(val);
                }
                val.ParseFromMessage(message, ref offset);
            }
            int trapsLen = message.GetInt(offset++);
            if (traps == null)
            {
                traps = new List<TrapState>();
            } else 
            {
                traps.Clear();
            }
            for (uint i = 0; i < trapsLen; i++) {
                TrapState val = null;
                if(traps.Count > i)
                {
                    val = traps[(int)i];
                }
                else 
                {
                    val = new TrapState();
                    traps.Add(val);
                }
                val.ParseFromMessage(message, ref offset);
            }
            int spawnBonusTasksLen = message.GetInt(offset++);
            if (spawnBonusTasks == null)
            {
                spawnBonusTasks = new List<SpawnBonusTaskState>();
            } else 
            {
                spawnBonusTasks.Clear();
            }
            for (uint i = 0; i < spawnBonusTasksLen; i++) {
                SpawnBonusTaskState val = null;
                if(spawnBonusTasks.Count > i)
                {
                    val = spawnBonusTasks[(int)i];
                }
                else 
                {
                    val = new SpawnBonusTaskState();
                    spawnBonusTasks.Add(val);
                }
                val.ParseFromMessage(message, ref offset);
            }
            // When the flag is true, an existing manager instance is filled in place. Otherwise
            // only the flag is consumed.
            if (message.GetBoolean(offset++))
            {
                if (projectileState == null)
                {
                    projectileState = new ProjectileManagerState();
                }
                projectileState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (waveState == null)
                {
                    waveState = new WaveManagerState();
                }
                waveState.ParseFromMessage(message, ref offset);
            }
        }

        /// <summary>
        /// The four lists must be non-null, since ForEach is called on them directly. Each manager
        /// is stored only when present, next to its "_is_null" flag.
        /// </summary>
        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject databaseObj = new DatabaseObject();
            databaseObj.Set("frame", frame);
            databaseObj.Set("factoryState", factoryState);
            DatabaseArray unitsDBArray = new DatabaseArray();
            units.ForEach(o => unitsDBArray.Add(o.ToDatabaseObject()));
            databaseObj.Set("units", unitsDBArray);
            DatabaseArray fractionedAttacksDBArray = new DatabaseArray();
            fractionedAttacks.ForEach(o => fractionedAttacksDBArray.Add(o.ToDatabaseObject()));
            databaseObj.Set("fractionedAttacks", fractionedAttacksDBArray);
            DatabaseArray trapsDBArray = new DatabaseArray();
            traps.ForEach(o => trapsDBArray.Add(o.ToDatabaseObject()));
            databaseObj.Set("traps", trapsDBArray);
            DatabaseArray spawnBonusTasksDBArray = new DatabaseArray();
            spawnBonusTasks.ForEach(o => spawnBonusTasksDBArray.Add(o.ToDatabaseObject()));
            databaseObj.Set("spawnBonusTasks", spawnBonusTasksDBArray);
            
            // The flag lets FromDatabaseObject tell a stored null apart from a record that lacks
            // the key.
            databaseObj.Set("projectileState_is_null", projectileState == null);
            if (projectileState != null)
            {
                databaseObj.Set("projectileState", projectileState.ToDatabaseObject());
            }
            
            databaseObj.Set("waveState_is_null", waveState == null);
            if (waveState != null)
            {
                databaseObj.Set("waveState", waveState.ToDatabaseObject());
            }

            return databaseObj;
        }

        /// <summary>
        /// Stored elements are appended to the current lists without clearing them. On a freshly
        /// constructed instance each list ends with exactly the stored elements, while on a
        /// populated one they follow the existing entries. A missing array leaves its list
        /// unchanged, and a missing frame or factoryState reads as 0.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            // Serves only as the value true in the null-flag checks below.
            const bool isFromDatabase = true;
            frame = dbObject.GetInt("frame", 0);
            factoryState = dbObject.GetInt("factoryState", 0);
            DatabaseArray unitsDBArray = dbObject.GetArray("units");
            if (unitsDBArray != null)
            {
                for (int i = 0; i < unitsDBArray.Count(); i++)
                {
                    GameObjectState val = new GameObjectState();
                    val.FromDatabaseObject(unitsDBArray.GetObject(i));
                    units.Add(val);
                }
            }
            DatabaseArray fractionedAttacksDBArray = dbObject.GetArray("fractionedAttacks");
            if (fractionedAttacksDBArray != null)
            {
                for (int i = 0; i < fractionedAttacksDBArray.Count(); i++)
                {
                    FractionedAttackState val = new FractionedAttackState();
                    val.FromDatabaseObject(fractionedAttacksDBArray.GetObject(i));
                    fractionedAttacks.Add(val);
                }
            }
            DatabaseArray trapsDBArray = dbObject.GetArray("traps");
            if (trapsDBArray != null)
            {
                for (int i = 0; i < trapsDBArray.Count(); i++)
                {
                    TrapState val = new TrapState();
                    val.FromDatabaseObject(trapsDBArray.GetObject(i));
                    traps.Add(val);
                }
            }
            DatabaseArray spawnBonusTasksDBArray = dbObject.GetArray("spawnBonusTasks");
            if (spawnBonusTasksDBArray != null)
            {
                for (int i = 0; i < spawnBonusTasksDBArray.Count(); i++)
                {
                    SpawnBonusTaskState val = new SpawnBonusTaskState();
                    val.FromDatabaseObject(spawnBonusTasksDBArray.GetObject(i));
                    spawnBonusTasks.Add(val);
                }
            }
            bool? projectileState_is_null = dbObject.GetBool("projectileState_is_null");
            // Only a stored true clears the manager. With no flag, a present "projectileState" key
            // fills the existing instance or a new one, and with neither the field is kept.
            // waveState below follows the same rule.
            if (projectileState_is_null.GetValueOrDefault() == isFromDatabase && projectileState_is_null.HasValue)
            {
                if (projectileState != null)
                {
                    projectileState = null;
                }
            }
            else if (dbObject.Contains("projectileState"))
            {
                if (projectileState == null)
                {
                    projectileState = new ProjectileManagerState();
                }
                projectileState.FromDatabaseObject(dbObject.GetObject("projectileState"));
            }
            bool? waveState_is_null = dbObject.GetBool("waveState_is_null");
            if (waveState_is_null.GetValueOrDefault() == isFromDatabase && waveState_is_null.HasValue)
            {
                if (waveState != null)
                {
                    waveState = null;
                }
            }
            else if (dbObject.Contains("waveState"))
            {
                if (waveState == null)
                {
                    waveState = new WaveManagerState();
                }
                waveState.FromDatabaseObject(dbObject.GetObject("waveState"));
            }
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") 
        {
            // Keys are the prefix plus the field name, and each list stores its count under
            // "name@n" with elements under "name@index.". For example, two traps with an empty
            // prefix give "traps@n" = "2" and keys starting with "traps@0." and "traps@1.". Under
            // prefix "parent." the same keys become "parent.traps@0." and so on.
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "frame", "" + this.frame);
            _dict.Add(_prefix + "factoryState", "" + this.factoryState);
            // The lists are read here without a null check, so they must be non-null.
            _dict.Add(_prefix + "units@n", "" + (this.units.Count));
            for (int i = 0; i < this.units.Count; i++)
            {
                GameObjectState val = this.units[i];
                // A null element is skipped but still counted, so its index has no "!" key. For
                // fractionedAttacks that reads back as a null entry, because
                // FractionedAttackState.DeserializeFromStrDictionary returns null when the marker
                // is missing.
                if (val != null)
                {
                    val.SerializeIntoStrDictionary(_dict, _prefix + "units@" + i + ".");
                }
            }
            _dict.Add(_prefix + "fractionedAttacks@n", "" + (this.fractionedAttacks.Count));
            for (int i = 0; i < this.fractionedAttacks.Count; i++)
            {
                FractionedAttackState val = this.fractionedAttacks[i];
                if (val != null)
                {
                    val.SerializeIntoStrDictionary(_dict, _prefix + "fractionedAttacks@" + i + ".");
                }
            }
            _dict.Add(_prefix + "traps@n", "" + (this.traps.Count));
            for (int i = 0; i < this.traps.Count; i++)
            {
                TrapState val = this.traps[i];
                if (val != null)
                {
                    val.SerializeIntoStrDictionary(_dict, _prefix + "traps@" + i + ".");
                }
            }
            _dict.Add(_prefix + "spawnBonusTasks@n", "" + (this.spawnBonusTasks.Count));
            for (int i = 0; i < this.spawnBonusTasks.Count; i++)
            {
                SpawnBonusTaskState val = this.spawnBonusTasks[i];
                if (val != null)
                {
                    val.SerializeIntoStrDictionary(_dict, _prefix + "spawnBonusTasks@" + i + ".");
                }
            }
            // An absent manager writes no keys at all, and its missing "!" marker is what the
            // reader sees.
            if(this.projectileState != null)
            {
                this.projectileState.SerializeIntoStrDictionary(_dict, _prefix + "projectileState.");
            }
            if(this.waveState != null)
            {
                this.waveState.SerializeIntoStrDictionary(_dict, _prefix + "waveState.");
            }
        }

        /// <summary>
        /// Returns null when no "!" marker exists at the prefix. Otherwise every scalar and count
        /// key must be present, since the dictionary indexer throws on a missing key and int.Parse
        /// throws on a non-number.
        /// </summary>
        public static GameStateUpdate DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            GameStateUpdate val = new GameStateUpdate();
            val.frame = int.Parse(_dict[_prefix + "frame"]);
            val.factoryState = int.Parse(_dict[_prefix + "factoryState"]);
            int unitsLen = int.Parse(_dict[_prefix + "units@n"]);
            val.units = new List<GameObjectState>();
            // Elements are added in index order, so position i in the list comes from the keys
            // under "units@i.".
            for (int i = 0; i < unitsLen; i++)
            {
                val.units.Add(GameObjectState.DeserializeFromStrDictionary(_dict, _prefix + "units@" + i + "."));
            }
            int fractionedAttacksLen = int.Parse(_dict[_prefix + "fractionedAttacks@n"]);
            val.fractionedAttacks = new List<FractionedAttackState>();
            for (int i = 0; i < fractionedAttacksLen; i++)
            {
                val.fractionedAttacks.Add(FractionedAttackState.DeserializeFromStrDictionary(_dict, _prefix + "fractionedAttacks@" + i + "."));
            }
            int trapsLen = int.Parse(_dict[_prefix + "traps@n"]);
            val.traps = new List<TrapState>();
            for (int i = 0; i < trapsLen; i++)
            {
                val.traps.Add(TrapState.DeserializeFromStrDictionary(_dict, _prefix + "traps@" + i + "."));
            }
            int spawnBonusTasksLen = int.Parse(_dict[_prefix + "spawnBonusTasks@n"]);
            val.spawnBonusTasks = new List<SpawnBonusTaskState>();
            for (int i = 0; i < spawnBonusTasksLen; i++)
            {
                val.spawnBonusTasks.Add(SpawnBonusTaskState.DeserializeFromStrDictionary(_dict, _prefix + "spawnBonusTasks@" + i + "."));
            }
            val.projectileState = ProjectileManagerState.DeserializeFromStrDictionary(_dict, _prefix + "projectileState.");
            val.waveState = WaveManagerState.DeserializeFromStrDictionary(_dict, _prefix + "waveState.");
            return val;
        }

        /// <summary>
        /// Any argument that is not a GameStateUpdate, including null, returns false.
        /// </summary>
        public override bool Equals(object other)
        {
            GameStateUpdate otherObj = other as GameStateUpdate;
            if(otherObj == null)
            {
                return false;
            }
            // A null projectileState or waveState matches only a null state on the other side.
            // Lists are compared element by element with each type's Equals.
            if (frame.Equals(otherObj.frame) && (factoryState.Equals(otherObj.factoryState) && ((units.SequenceEqual(otherObj.units) && fractionedAttacks.SequenceEqual(otherObj.fractionedAttacks)) && (traps.SequenceEqual(otherObj.traps) && spawnBonusTasks.SequenceEqual(otherObj.spawnBonusTasks) && object.Equals(projectileState, otherObj.projectileState) && object.Equals(waveState, otherObj.waveState)))))
            {
                return true;
            }
            return false;
        }
        
        public override int GetHashCode()
        {
            // unchecked lets the running multiply-and-add wrap on overflow rather than throw under
            // checked arithmetic. Each field multiplies the previous total by 7 before its own
            // hash is added, so field order changes the result.
            unchecked
            {
                int hash = 13;
                hash = (hash * 7) + frame.GetHashCode();
                hash = (hash * 7) + factoryState.GetHashCode();
                hash = (hash * 7) + units.GetHashCode();
                hash = (hash * 7) + fractionedAttacks.GetHashCode();
                hash = (hash * 7) + traps.GetHashCode();
                hash = (hash * 7) + spawnBonusTasks.GetHashCode();
                hash = (hash * 7) + (projectileState == null ? 0 : projectileState.GetHashCode());
                hash = (hash * 7) + (waveState == null ? 0 : waveState.GetHashCode());
                return hash;
            }
        }

        public GameStateUpdate Copy()
        {
            // tmp starts empty, so the round trip through a temporary Message gives the copy its
            // own lists and newly created elements and managers. A null list in this instance
            // becomes an empty list in the copy, following the count-0 rule in Serialize.
            Message tmpMessage = Message.Create("GameStateUpdate");
            Serialize(tmpMessage);
            GameStateUpdate tmp = new GameStateUpdate();
            uint tmpOffset = 0;
            tmp.ParseFromMessage(tmpMessage, ref tmpOffset);
            return tmp;
        }
    }
}
