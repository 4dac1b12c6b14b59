/*
 * Defines message types that carry an object's state, its movement state and a shove, each
 * convertible to and from a positional Message, a Persistence.DatabaseObject and a flat string
 * dictionary with dotted key prefixes, with value equality, hashing and a Copy as well.
 * GameObjectState holds five scalar fields and fourteen optional nested component states;
 * MoveComponentState, one of those, in turn holds an optional ShoveState, so every format recurses
 * from the outer object down through the nested writers and readers. Each writer and its reader
 * must visit the fields in the same order or under the same keys, because the Message form is read
 * back purely by position through a shared offset. Copy reuses the Message path to build a fresh
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Full snapshot of one object: five scalars followed by fourteen nullable component states,
    /// each of which is written only when it is set and read back only when its presence marker
    /// says so.
    /// </summary>
    public class GameObjectState : IMessage
    {
        /// <summary>
        /// The five scalar fields are written first in every format and are read back
        /// unconditionally, with no presence flag or marker of their own.
        /// </summary>
        public int id;
        public int parentId;
        public int groupId;
        public float posx;
        public int lane;
        /// <summary>
        /// From here down each nested state is optional: a null field writes a false flag to a
        /// Message, sets its "_is_null" key to true in a DatabaseObject, and adds no keys at all to
        /// a string dictionary.
        /// </summary>
        public LivingComponentState livingState;
        public AttackComponentState attackState;
        public SummonerComponentState summonerState;
        public MinionSpawnerState minionSpawnerState;
        public PowerupComponentState powerupState;
        public ManaComponentState manaState;
        public ProjectileComponentState projectileState;
        public ShieldComponentState shieldState;
        public StatsComponentState statsState;
        public AutomaticComponentState automaticState;
        public MoveComponentState moveState;
        public ScoreComponentState scoreState;
        public TierComponentState tierState;
        public BonusComponentState bonusState;

        /// <summary>
        /// Leaves every nested state null; the readers below allocate a nested object only when its
        /// field is still null, so a fresh instance gets new ones.
        /// </summary>
        public GameObjectState()
        {
        }

        /// <summary>
        /// Appends the five scalars, then for each nested state a boolean flag followed, when true,
        /// by that state's own values. The reader advances its offset by one per value, so with
        /// only moveState set (and no shove) the layout is 5 scalars, 14 flags and moveState's 3
        /// values, 22 in all. Adding, removing or reordering a field here must be mirrored in
        /// ParseFromMessage, or every later value is read from the wrong position.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(id);
            message.Add(parentId);
            message.Add(groupId);
            message.Add(posx);
            message.Add(lane);
            // The flag has to come before the payload because ParseFromMessage reads it to decide
            // whether any nested values follow at all.
            if (livingState != null)
            {
                message.Add(true);
                livingState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (attackState != null)
            {
                message.Add(true);
                attackState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (summonerState != null)
            {
                message.Add(true);
                summonerState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (minionSpawnerState != null)
            {
                message.Add(true);
                minionSpawnerState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (powerupState != null)
            {
                message.Add(true);
                powerupState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (manaState != null)
            {
                message.Add(true);
                manaState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (projectileState != null)
            {
                message.Add(true);
                projectileState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (shieldState != null)
            {
                message.Add(true);
                shieldState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (statsState != null)
            {
                message.Add(true);
                statsState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (automaticState != null)
            {
                message.Add(true);
                automaticState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (moveState != null)
            {
                message.Add(true);
                moveState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (scoreState != null)
            {
                message.Add(true);
                scoreState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (tierState != null)
            {
                message.Add(true);
                tierState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            // bonusState is the last block, so ParseFromMessage ends right after it and leaves the
            // shared offset just past this object's values.
            if (bonusState != null)
            {
                message.Add(true);
                bonusState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
        }

        /// <summary>
        /// Starts reading at position 0, so it suits only a message that holds this object at its
        /// very beginning; use the ref overload when the object is embedded after other values.
        /// </summary>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads in exactly the order Serialize wrote and advances the shared offset past every
        /// value it consumes, including those consumed by nested ParseFromMessage calls, so a
        /// caller can keep reading after it returns. A false flag leaves the current field as it is
        /// rather than setting it to null; only on a fresh instance, as in Copy, does that mean the
        /// state stays null.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            id = message.GetInt(offset++);
            parentId = message.GetInt(offset++);
            groupId = message.GetInt(offset++);
            posx = message.GetFloat(offset++);
            lane = message.GetInt(offset++);
            // Each GetBoolean call consumes one flag position before the nested state reads its
            // own values from the positions that follow.
            if (message.GetBoolean(offset++))
            {
                // An existing nested object is reused and overwritten in place; a new one is
                // allocated only when the field is still null.
                if (livingState == null)
                {
                    livingState = new LivingComponentState();
                }
                livingState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (attackState == null)
                {
                    attackState = new AttackComponentState();
                }
                attackState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (summonerState == null)
                {
                    summonerState = new SummonerComponentState();
                }
                summonerState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (minionSpawnerState == null)
                {
                    minionSpawnerState = new MinionSpawnerState();
                }
                minionSpawnerState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (powerupState == null)
                {
                    powerupState = new PowerupComponentState();
                }
                powerupState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (manaState == null)
                {
                    manaState = new ManaComponentState();
                }
                manaState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (projectileState == null)
                {
                    projectileState = new ProjectileComponentState();
                }
                projectileState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (shieldState == null)
                {
                    shieldState = new ShieldComponentState();
                }
                shieldState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (statsState == null)
                {
                    statsState = new StatsComponentState();
                }
                statsState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (automaticState == null)
                {
                    automaticState = new AutomaticComponentState();
                }
                automaticState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (moveState == null)
                {
                    moveState = new MoveComponentState();
                }
                moveState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (scoreState == null)
                {
                    scoreState = new ScoreComponentState();
                }
                scoreState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (tierState == null)
                {
                    tierState = new TierComponentState();
                }
                tierState.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (bonusState == null)
                {
                    bonusState = new BonusComponentState();
                }
                bonusState.ParseFromMessage(message, ref offset);
            }
        }



        /// <summary>
        /// Builds a keyed record whose keys are the field names. Every nested state writes a
        /// "&lt;name&gt;_is_null" flag in all cases, and writes its own nested DatabaseObject under
        /// "&lt;name&gt;" only when it is set, so FromDatabaseObject can tell an explicit null
        /// apart from a key that was never written.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject()
        {
            Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();

            dbObject.Set("id", id);
            dbObject.Set("parentId", parentId);
            dbObject.Set("groupId", groupId);
            dbObject.Set("posx", posx);
            dbObject.Set("lane", lane);
            // The flag is stored even when the state is present (as false), so that a reader of
            // this record always finds an explicit answer.
            dbObject.Set("livingState_is_null", livingState == null);
            if (livingState != null)
            {
                dbObject.Set("livingState", livingState.ToDatabaseObject());
            }
            dbObject.Set("attackState_is_null", attackState == null);
            if (attackState != null)
            {
                dbObject.Set("attackState", attackState.ToDatabaseObject());
            }
            dbObject.Set("summonerState_is_null", summonerState == null);
            if (summonerState != null)
            {
                dbObject.Set("summonerState", summonerState.ToDatabaseObject());
            }
            dbObject.Set("minionSpawnerState_is_null", minionSpawnerState == null);
            if (minionSpawnerState != null)
            {
                dbObject.Set("minionSpawnerState", minionSpawnerState.ToDatabaseObject());
            }
            dbObject.Set("powerupState_is_null", powerupState == null);
            if (powerupState != null)
            {
                dbObject.Set("powerupState", powerupState.ToDatabaseObject());
            }
            dbObject.Set("manaState_is_null", manaState == null);
            if (manaState != null)
            {
                dbObject.Set("manaState", manaState.ToDatabaseObject());
            }
            dbObject.Set("projectileState_is_null", projectileState == null);
            if (projectileState != null)
            {
                dbObject.Set("projectileState", projectileState.ToDatabaseObject());
            }
            dbObject.Set("shieldState_is_null", shieldState == null);
            if (shieldState != null)
            {
                dbObject.Set("shieldState", shieldState.ToDatabaseObject());
            }
            dbObject.Set("statsState_is_null", statsState == null);
            if (statsState != null)
            {
                dbObject.Set("statsState", statsState.ToDatabaseObject());
            }
            dbObject.Set("automaticState_is_null", automaticState == null);
            if (automaticState != null)
            {
                dbObject.Set("automaticState", automaticState.ToDatabaseObject());
            }
            dbObject.Set("moveState_is_null", moveState == null);
            if (moveState != null)
            {
                dbObject.Set("moveState", moveState.ToDatabaseObject());
            }
            dbObject.Set("scoreState_is_null", scoreState == null);
            if (scoreState != null)
            {
                dbObject.Set("scoreState", scoreState.ToDatabaseObject());
            }
            dbObject.Set("tierState_is_null", tierState == null);
            if (tierState != null)
            {
                dbObject.Set("tierState", tierState.ToDatabaseObject());
            }
            dbObject.Set("bonusState_is_null", bonusState == null);
            if (bonusState != null)
            {
                dbObject.Set("bonusState", bonusState.ToDatabaseObject());
            }

            // The record now holds the five scalars, fourteen flags and one nested object per
            // state that was set.
            return dbObject;
        }

        /// <summary>
        /// Restores the fields from a record made by ToDatabaseObject, reading them by key so the
        /// order of keys does not matter. Scalars fall back to the default passed in when their key
        /// is missing. For each nested state there are three outcomes: the flag is true and the
        /// field is set to null; the flag is not true and the nested key exists, so the field is
        /// created if needed and filled; otherwise the field is left unchanged.
        /// </summary>
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
        {
            // The second argument is the value used when the key is absent, here 0 for ints and 0f
            // for floats.
            id = dbObject.GetInt("id", default(int));
            parentId = dbObject.GetInt("parentId", default(int));
            groupId = dbObject.GetInt("groupId", default(int));
            posx = dbObject.GetFloat("posx", default(float));
            lane = dbObject.GetInt("lane", default(int));
            // A true flag clears the field, so a stored null overrides whatever this instance held
            // before.
            if (dbObject.GetBool("livingState_is_null") == true)
            {
                if (livingState != null)
                {
                    livingState = null;
                }
            }
            else if (dbObject.Contains("livingState"))
            {
                if (livingState == null)
                {
                    livingState = new LivingComponentState();
                }
                // The nested record is read by the nested type itself, so its keys are scoped to
                // that object and cannot collide with this one's.
                livingState.FromDatabaseObject(dbObject.GetObject("livingState"));
            }
            if (dbObject.GetBool("attackState_is_null") == true)
            {
                if (attackState != null)
                {
                    attackState = null;
                }
            }
            else if (dbObject.Contains("attackState"))
            {
                if (attackState == null)
                {
                    attackState = new AttackComponentState();
                }
                attackState.FromDatabaseObject(dbObject.GetObject("attackState"));
            }
            if (dbObject.GetBool("summonerState_is_null") == true)
            {
                if (summonerState != null)
                {
                    summonerState = null;
                }
            }
            else if (dbObject.Contains("summonerState"))
            {
                if (summonerState == null)
                {
                    summonerState = new SummonerComponentState();
                }
                summonerState.FromDatabaseObject(dbObject.GetObject("summonerState"));
            }
            if (dbObject.GetBool("minionSpawnerState_is_null") == true)
            {
                if (minionSpawnerState != null)
                {
                    minionSpawnerState = null;
                }
            }
            else if (dbObject.Contains("minionSpawnerState"))
            {
                if (minionSpawnerState == null)
                {
                    minionSpawnerState = new MinionSpawnerState();
                }
                minionSpawnerState.FromDatabaseObject(dbObject.GetObject("minionSpawnerState"));
            }
            if (dbObject.GetBool("powerupState_is_null") == true)
            {
                if (powerupState != null)
                {
                    powerupState = null;
                }
            }
            else if (dbObject.Contains("powerupState"))
            {
                if (powerupState == null)
                {
                    powerupState = new PowerupComponentState();
                }
                powerupState.FromDatabaseObject(dbObject.GetObject("powerupState"));
            }
            if (dbObject.GetBool("manaState_is_null") == true)
            {
                if (manaState != null)
                {
                    manaState = null;
                }
            }
            else if (dbObject.Contains("manaState"))
            {
                if (manaState == null)
                {
                    manaState = new ManaComponentState();
                }
                manaState.FromDatabaseObject(dbObject.GetObject("manaState"));
            }
            if (dbObject.GetBool("projectileState_is_null") == true)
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
                    projectileState = new ProjectileComponentState();
                }
                projectileState.FromDatabaseObject(dbObject.GetObject("projectileState"));
            }
            if (dbObject.GetBool("shieldState_is_null") == true)
            {
                if (shieldState != null)
                {
                    shieldState = null;
                }
            }
            else if (dbObject.Contains("shieldState"))
            {
                if (shieldState == null)
                {
                    shieldState = new ShieldComponentState();
                }
                shieldState.FromDatabaseObject(dbObject.GetObject("shieldState"));
            }
            if (dbObject.GetBool("statsState_is_null") == true)
            {
                if (statsState != null)
                {
                    statsState = null;
                }
            }
            else if (dbObject.Contains("statsState"))
            {
                if (statsState == null)
                {
                    statsState = new StatsComponentState();
                }
                statsState.FromDatabaseObject(dbObject.GetObject("statsState"));
            }
            if (dbObject.GetBool("automaticState_is_null") == true)
            {
                if (automaticState != null)
                {
                    automaticState = null;
                }
            }
            else if (dbObject.Contains("automaticState"))
            {
                if (automaticState == null)
                {
                    automaticState = new AutomaticComponentState();
                }
                automaticState.FromDatabaseObject(dbObject.GetObject("automaticState"));
            }
            if (dbObject.GetBool("moveState_is_null") == true)
            {
                if (moveState != null)
                {
                    moveState = null;
                }
            }
            else if (dbObject.Contains("moveState"))
            {
                if (moveState == null)
                {
                    moveState = new MoveComponentState();
                }
                moveState.FromDatabaseObject(dbObject.GetObject("moveState"));
            }
            if (dbObject.GetBool("scoreState_is_null") == true)
            {
                if (scoreState != null)
                {
                    scoreState = null;
                }
            }
            else if (dbObject.Contains("scoreState"))
            {
                if (scoreState == null)
                {
                    scoreState = new ScoreComponentState();
                }
                scoreState.FromDatabaseObject(dbObject.GetObject("scoreState"));
            }
            if (dbObject.GetBool("tierState_is_null") == true)
            {
                if (tierState != null)
                {
                    tierState = null;
                }
            }
            else if (dbObject.Contains("tierState"))
            {
                if (tierState == null)
                {
                    tierState = new TierComponentState();
                }
                tierState.FromDatabaseObject(dbObject.GetObject("tierState"));
            }
            if (dbObject.GetBool("bonusState_is_null") == true)
            {
                if (bonusState != null)
                {
                    bonusState = null;
                }
            }
            else if (dbObject.Contains("bonusState"))
            {
                if (bonusState == null)
                {
                    bonusState = new BonusComponentState();
                }
                bonusState.FromDatabaseObject(dbObject.GetObject("bonusState"));
            }
        }



        /// <summary>
        /// Flattens this object into string pairs whose keys begin with _prefix, nesting each
        /// component under "&lt;prefix&gt;&lt;name&gt;." so, for example, a top-level call writes
        /// the shove time under "moveState.shoveState.time". Dictionary.Add throws on a duplicate
        /// key, so writing the same object twice into one dictionary with the same prefix fails
        /// rather than overwriting.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // The "!" key, stored with a null value, only marks that an object exists at this
            // prefix; DeserializeFromStrDictionary checks it before reading anything else.
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "id", id.ToString());
            _dict.Add(_prefix + "parentId", parentId.ToString());
            _dict.Add(_prefix + "groupId", groupId.ToString());
            // The "R" round-trip format with the invariant culture produces text that float.Parse
            // with the same culture reads back to the same value, independent of the machine's
            // locale.
            _dict.Add(_prefix + "posx", posx.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            _dict.Add(_prefix + "lane", lane.ToString());
            // Absent components write nothing, not even their "!" marker, which is how the reader
            // later sees them as null.
            if (livingState != null)
            {
                livingState.SerializeIntoStrDictionary(_dict, _prefix + "livingState.");
            }
            if (attackState != null)
            {
                attackState.SerializeIntoStrDictionary(_dict, _prefix + "attackState.");
            }
            if (summonerState != null)
            {
                summonerState.SerializeIntoStrDictionary(_dict, _prefix + "summonerState.");
            }
            if (minionSpawnerState != null)
            {
                minionSpawnerState.SerializeIntoStrDictionary(_dict, _prefix + "minionSpawnerState.");
            }
            if (powerupState != null)
            {
                powerupState.SerializeIntoStrDictionary(_dict, _prefix + "powerupState.");
            }
            if (manaState != null)
            {
                manaState.SerializeIntoStrDictionary(_dict, _prefix + "manaState.");
            }
            if (projectileState != null)
            {
                projectileState.SerializeIntoStrDictionary(_dict, _prefix + "projectileState.");
            }
            if (shieldState != null)
            {
                shieldState.SerializeIntoStrDictionary(_dict, _prefix + "shieldState.");
            }
            if (statsState != null)
            {
                statsState.SerializeIntoStrDictionary(_dict, _prefix + "statsState.");
            }
            if (automaticState != null)
            {
                automaticState.SerializeIntoStrDictionary(_dict, _prefix + "automaticState.");
            }
            if (moveState != null)
            {
                moveState.SerializeIntoStrDictionary(_dict, _prefix + "moveState.");
            }
            if (scoreState != null)
            {
                scoreState.SerializeIntoStrDictionary(_dict, _prefix + "scoreState.");
            }
            if (tierState != null)
            {
                tierState.SerializeIntoStrDictionary(_dict, _prefix + "tierState.");
            }
            if (bonusState != null)
            {
                bonusState.SerializeIntoStrDictionary(_dict, _prefix + "bonusState.");
            }
        }

        /// <summary>
        /// Rebuilds an object from the pairs written by SerializeIntoStrDictionary under the same
        /// prefix. It returns null when the "!" marker is missing; once the marker is present, a
        /// missing scalar key makes the dictionary indexer throw KeyNotFoundException and
        /// unparsable text makes Parse throw FormatException.
        /// </summary>
        public static GameObjectState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // This marker check is what lets each nested call below return null for a component
            // that was never written.
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            // Always builds a new instance, unlike ParseFromMessage and FromDatabaseObject, which
            // fill an existing one.
            GameObjectState dst = new GameObjectState();
            dst.id = int.Parse(_dict[_prefix + "id"]);
            dst.parentId = int.Parse(_dict[_prefix + "parentId"]);
            dst.groupId = int.Parse(_dict[_prefix + "groupId"]);
            dst.posx = float.Parse(_dict[_prefix + "posx"], System.Globalization.CultureInfo.InvariantCulture);
            dst.lane = int.Parse(_dict[_prefix + "lane"]);
            // Each nested reader gets the extended prefix, so it looks for "livingState.!" and so
            // on, and the field becomes null when that marker is missing.
            dst.livingState = LivingComponentState.DeserializeFromStrDictionary(_dict, _prefix + "livingState.");
            dst.attackState = AttackComponentState.DeserializeFromStrDictionary(_dict, _prefix + "attackState.");
            dst.summonerState = SummonerComponentState.DeserializeFromStrDictionary(_dict, _prefix + "summonerState.");
            dst.minionSpawnerState = MinionSpawnerState.DeserializeFromStrDictionary(_dict, _prefix + "minionSpawnerState.");
            dst.powerupState = PowerupComponentState.DeserializeFromStrDictionary(_dict, _prefix + "powerupState.");
            dst.manaState = ManaComponentState.DeserializeFromStrDictionary(_dict, _prefix + "manaState.");
            dst.projectileState = ProjectileComponentState.DeserializeFromStrDictionary(_dict, _prefix + "projectileState.");
            dst.shieldState = ShieldComponentState.DeserializeFromStrDictionary(_dict, _prefix + "shieldState.");
            dst.statsState = StatsComponentState.DeserializeFromStrDictionary(_dict, _prefix + "statsState.");
            dst.automaticState = AutomaticComponentState.DeserializeFromStrDictionary(_dict, _prefix + "automaticState.");
            dst.moveState = MoveComponentState.DeserializeFromStrDictionary(_dict, _prefix + "moveState.");
            dst.scoreState = ScoreComponentState.DeserializeFromStrDictionary(_dict, _prefix + "scoreState.");
            dst.tierState = TierComponentState.DeserializeFromStrDictionary(_dict, _prefix + "tierState.");
            dst.bonusState = BonusComponentState.DeserializeFromStrDictionary(_dict, _prefix + "bonusState.");
            return dst;
        }

        /// <summary>
        /// Value comparison against another GameObjectState; any other type or null gives false.
        /// Scalars must match exactly, including posx by float Equals.
        /// </summary>
        public override bool Equals(object other)
        {
            GameObjectState _other = other as GameObjectState;
            if (_other == null)
            {
                return false;
            }
            // For each nested state a null on this side counts as a match whatever the other side
            // holds, while a non-null one defers to its own Equals with the other's field, which
            // may be null.
            return id.Equals(_other.id) &&
                    parentId.Equals(_other.parentId) &&
                    groupId.Equals(_other.groupId) &&
                    posx.Equals(_other.posx) &&
                    lane.Equals(_other.lane) &&
                    (livingState == null ? true : livingState.Equals(_other.livingState)) &&
                    (attackState == null ? true : attackState.Equals(_other.attackState)) &&
                    (summonerState == null ? true : summonerState.Equals(_other.summonerState)) &&
                    (minionSpawnerState == null ? true : minionSpawnerState.Equals(_other.minionSpawnerState)) &&
                    (powerupState == null ? true : powerupState.Equals(_other.powerupState)) &&
                    (manaState == null ? true : manaState.Equals(_other.manaState)) &&
                    (projectileState == null ? true : projectileState.Equals(_other.projectileState)) &&
                    (shieldState == null ? true : shieldState.Equals(_other.shieldState)) &&
                    (statsState == null ? true : statsState.Equals(_other.statsState)) &&
                    (automaticState == null ? true : automaticState.Equals(_other.automaticState)) &&
                    (moveState == null ? true : moveState.Equals(_other.moveState)) &&
                    (scoreState == null ? true : scoreState.Equals(_other.scoreState)) &&
                    (tierState == null ? true : tierState.Equals(_other.tierState)) &&
                    (bonusState == null ? true : bonusState.Equals(_other.bonusState));
        }

        /// <summary>
        /// Folds each field's hash into a running value that starts at 13 and is multiplied by 7
        /// before each addition, with 0 standing in for a null component; the int arithmetic can
        /// wrap around in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 13;
            hashCode = hashCode * 7 + id.GetHashCode();
            hashCode = hashCode * 7 + parentId.GetHashCode();
            hashCode = hashCode * 7 + groupId.GetHashCode();
            hashCode = hashCode * 7 + posx.GetHashCode();
            hashCode = hashCode * 7 + lane.GetHashCode();
            hashCode = hashCode * 7 + (livingState == null ? 0 : livingState.GetHashCode());
            hashCode = hashCode * 7 + (attackState == null ? 0 : attackState.GetHashCode());
            hashCode = hashCode * 7 + (summonerState == null ? 0 : summonerState.GetHashCode());
            hashCode = hashCode * 7 + (minionSpawnerState == null ? 0 : minionSpawnerState.GetHashCode());
            hashCode = hashCode * 7 + (powerupState == null ? 0 : powerupState.GetHashCode());
            hashCode = hashCode * 7 + (manaState == null ? 0 : manaState.GetHashCode());
            hashCode = hashCode * 7 + (projectileState == null ? 0 : projectileState.GetHashCode());
            hashCode = hashCode * 7 + (shieldState == null ? 0 : shieldState.GetHashCode());
            hashCode = hashCode * 7 + (statsState == null ? 0 : statsState.GetHashCode());
            hashCode = hashCode * 7 + (automaticState == null ? 0 : automaticState.GetHashCode());
            hashCode = hashCode * 7 + (moveState == null ? 0 : moveState.GetHashCode());
            hashCode = hashCode * 7 + (scoreState == null ? 0 : scoreState.GetHashCode());
            hashCode = hashCode * 7 + (tierState == null ? 0 : tierState.GetHashCode());
            hashCode = hashCode * 7 + (bonusState == null ? 0 : bonusState.GetHashCode());
            return hashCode;
        }

        /// <summary>
        /// Deep copy made by serializing into a new Message and parsing it back into a new
        /// instance, so the result shares no nested objects with this one and any field added later
        /// is copied only once Serialize and ParseFromMessage handle it.
        /// </summary>
        public GameObjectState Copy()
        {
            Message message = Message.Create("GameObjectState");
            Serialize(message);
            GameObjectState result = new GameObjectState();
            uint offset = 0;
            result.ParseFromMessage(message, ref offset);
            return result;
        }
    }



    /// <summary>
    /// Three-value record for a shove: two floats and an int, with the int starting at -1 rather
    /// than 0.
    /// </summary>
    public class ShoveState : IMessage
    {
        public float time;
        public float speed;
        /// <summary>
        /// The -1 initializer is also the fallback FromDatabaseObject uses, so an instance restored
        /// from a record with no "shover" key has the same value as a newly constructed one.
        /// </summary>
        public int shover = -1;

        public ShoveState()
        {
        }

        /// <summary>
        /// Fixed layout of exactly three values and no flags, so ParseFromMessage always consumes
        /// three positions.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(time);
            message.Add(speed);
            message.Add(shover);
        }

        /// <summary>
        /// Reads from position 0, so the message must start with this object.
        /// </summary>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads the three values in the same order Serialize wrote them and advances the caller's
        /// offset by three.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            time = message.GetFloat(offset++);
            speed = message.GetFloat(offset++);
            shover = message.GetInt(offset++);
        }

        /// <summary>
        /// Stores the three fields under their own names, with no null flags because all of them
        /// are value types.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject()
        {
            Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();

            dbObject.Set("time", time);
            dbObject.Set("speed", speed);
            dbObject.Set("shover", shover);

            return dbObject;
        }

        /// <summary>
        /// Missing keys fall back to 0f for the floats and to -1 for shover, matching the field
        /// initializers.
        /// </summary>
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
        {
            time = dbObject.GetFloat("time", default(float));
            speed = dbObject.GetFloat("speed", default(float));
            shover = dbObject.GetInt("shover", -1);
        }



        /// <summary>
        /// Writes the "!" marker followed by three keys; the floats use the round-trip invariant
        /// format so they parse back exactly.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "time", time.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            _dict.Add(_prefix + "speed", speed.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            _dict.Add(_prefix + "shover", shover.ToString());
        }

        /// <summary>
        /// Returns null when the marker is absent, which MoveComponentState relies on to leave its
        /// shoveState null.
        /// </summary>
        public static ShoveState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            ShoveState dst = new ShoveState();
            // Parsing with the invariant culture matches the culture used when the float was
            // written.
            dst.time = float.Parse(_dict[_prefix + "time"], System.Globalization.CultureInfo.InvariantCulture);
            dst.speed = float.Parse(_dict[_prefix + "speed"], System.Globalization.CultureInfo.InvariantCulture);
            dst.shover = int.Parse(_dict[_prefix + "shover"]);
            return dst;
        }

        /// <summary>
        /// Exact comparison of all three fields; a different type or null gives false.
        /// </summary>
        public override bool Equals(object other)
        {
            ShoveState _other = other as ShoveState;
            if (_other == null)
            {
                return false;
            }
            return time.Equals(_other.time) &&
                    speed.Equals(_other.speed) &&
                    shover.Equals(_other.shover);
        }

        /// <summary>
        /// With every field at its initial value (0f, 0f, -1) this gives 13*7+0=91, 91*7+0=637,
        /// 637*7-1=4458, since int.GetHashCode returns the int itself and 0f hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 13;
            hashCode = hashCode * 7 + time.GetHashCode();
            hashCode = hashCode * 7 + speed.GetHashCode();
            hashCode = hashCode * 7 + shover.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Round-trips through a Message just as GameObjectState.Copy does, which gives an
        /// independent ShoveState.
        /// </summary>
        public ShoveState Copy()
        {
            Message message = Message.Create("ShoveState");
            Serialize(message);
            ShoveState result = new ShoveState();
            uint offset = 0;
            result.ParseFromMessage(message, ref offset);
            return result;
        }
    }

    /// <summary>
    /// Movement state: an enum value, a boolean and an optional ShoveState, encoded with the same
    /// flag-and-marker scheme GameObjectState uses for its components.
    /// </summary>
    public class MoveComponentState : IMessage
    {
        /// <summary>
        /// Stored as its underlying int in every format and cast back when read.
        /// </summary>
        public Common.MoveComponent.State state;
        public bool retreating;
        public ShoveState shoveState;

        public MoveComponentState()
        {
        }

        /// <summary>
        /// Layout is the state as an int, the retreating bool, then a presence flag and, if true,
        /// the shove's three values, which makes 3 values without a shove and 6 with one.
        /// </summary>
        public void Serialize(Message message)
        {
            // The cast writes the enum's numeric value, so renumbering the enum's members changes
            // how stored or sent data is read back.
            message.Add((int)state);
            message.Add(retreating);
            if (shoveState != null)
            {
                message.Add(true);
                shoveState.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
        }

        /// <summary>
        /// Starts at position 0, so the message must begin with this object.
        /// </summary>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads in the order Serialize wrote and passes the shared offset on to ShoveState, so the
        /// caller's offset ends past the shove's values as well.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // A C# enum cast does not validate its value, so an int that matches no member is
            // still accepted as-is.
            state = (Common.MoveComponent.State)message.GetInt(offset++);
            retreating = message.GetBoolean(offset++);
            // As in GameObjectState, a false flag leaves an existing shoveState in place rather
            // than clearing it.
            if (message.GetBoolean(offset++))
            {
                if (shoveState == null)
                {
                    shoveState = new ShoveState();
                }
                shoveState.ParseFromMessage(message, ref offset);
            }
        }

        /// <summary>
        /// Writes state and retreating, the "shoveState_is_null" flag in all cases, and the nested
        /// shove record only when one is set.
        /// </summary>
        public Persistence.DatabaseObject ToDatabaseObject()
        {
            Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();

            dbObject.Set("state", (int)state);
            dbObject.Set("retreating", retreating);
            dbObject.Set("shoveState_is_null", shoveState == null);
            if (shoveState != null)
            {
                dbObject.Set("shoveState", shoveState.ToDatabaseObject());
            }

            return dbObject;
        }

        /// <summary>
        /// Missing state or retreating keys give 0 and false. The shove follows the same three-way
        /// rule as GameObjectState: cleared when the flag is true, filled when the nested key is
        /// present, otherwise untouched.
        /// </summary>
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
        {
            state = (Common.MoveComponent.State)dbObject.GetInt("state", default(int));
            retreating = dbObject.GetBool("retreating", default(bool));
            if (dbObject.GetBool("shoveState_is_null") == true)
            {
                if (shoveState != null)
                {
                    shoveState = null;
                }
            }
            else if (dbObject.Contains("shoveState"))
            {
                if (shoveState == null)
                {
                    shoveState = new ShoveState();
                }
                shoveState.FromDatabaseObject(dbObject.GetObject("shoveState"));
            }
        }



        /// <summary>
        /// Writes the marker, state and retreating, and then the shove under
        /// "&lt;prefix&gt;shoveState." when one is set.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "state", ((int)state).ToString());
            // The boolean is stored as "0" or "1" rather than through bool.ToString, and the
            // reader compares against "1".
            _dict.Add(_prefix + "retreating", retreating == false ? "0" : "1");
            if (shoveState != null)
            {
                shoveState.SerializeIntoStrDictionary(_dict, _prefix + "shoveState.");
            }
        }

        /// <summary>
        /// Returns null without the marker and otherwise builds a new instance, throwing if the
        /// state or retreating keys are missing.
        /// </summary>
        public static MoveComponentState DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }
            MoveComponentState dst = new MoveComponentState();
            dst.state = (Common.MoveComponent.State)int.Parse(_dict[_prefix + "state"]);
            // Any text other than exactly "1" reads as false.
            dst.retreating = _dict[_prefix + "retreating"] == "1";
            // The shove is null when no "shoveState.!" marker was written under this prefix.
            dst.shoveState = ShoveState.DeserializeFromStrDictionary(_dict, _prefix + "shoveState.");
            return dst;
        }

        /// <summary>
        /// Compares the state and the retreating flag exactly; a null shove on this side matches
        /// any shove on the other side, while a non-null one uses ShoveState.Equals.
        /// </summary>
        public override bool Equals(object other)
        {
            MoveComponentState _other = other as MoveComponentState;
            if (_other == null)
            {
                return false;
            }
            return state.Equals(_other.state) &&
                    retreating.Equals(_other.retreating) &&
                    (shoveState == null ? true : shoveState.Equals(_other.shoveState));
        }

        /// <summary>
        /// Same 13-and-times-7 fold as the other types, with 0 used for a missing shove.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 13;
            hashCode = hashCode * 7 + state.GetHashCode();
            hashCode = hashCode * 7 + retreating.GetHashCode();
            hashCode = hashCode * 7 + (shoveState == null ? 0 : shoveState.GetHashCode());
            return hashCode;
        }

        /// <summary>
        /// Deep copy through a Message, so the copy's shoveState is a new ShoveState whenever this
        /// one has one.
        /// </summary>
        public MoveComponentState Copy()
        {
            Message message = Message.Create("MoveComponentState");
            Serialize(message);
            MoveComponentState result = new MoveComponentState();
            uint offset = 0;
            result.ParseFromMessage(message, ref offset);
            return result;
        }
    }
}
