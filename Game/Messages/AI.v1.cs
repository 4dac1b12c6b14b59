/*
 * Defines three data messages: a game start description, a clan boss setup and a stat modifier.
 * Each can be converted to and from a positional Message stream, a DatabaseObject and a flat
 * string dictionary, and each supplies value equality with a matching hash. Reading a Message
 * walks one shared offset that nested objects advance through their own ParseFromMessage, so each
 * Serialize must write values in exactly the order its parser reads them. GameStartInfo nests
 * PlayerConfig, LevelData, SpawnBonusTask and ClanBossSetup and delegates to their methods of the
 * same names. Copy builds an independent instance by serializing into a temporary Message and
 * parsing it back.
 */
using System;
using System.Linq;
using InGame.Utils;
using ServiceMessages;
using Persistence;
using System.Collections.Generic;
using System.Globalization;

namespace Messages {
    /// <summary>
    /// Top-level message that groups player configs, optional level data, parallel lists of
    /// parameter names and values, spawn bonus tasks and an optional clan boss setup; the lists
    /// start non-null so the database and dictionary writers can iterate them directly.
    /// </summary>
    public class GameStartInfo : IMessage {
        public System.Collections.Generic.List<PlayerConfig> playersConfig = new System.Collections.Generic.List<PlayerConfig>();
        public int rseed;
        public LevelData levelData;
        public System.Collections.Generic.List<string> globalParams = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<float> globalValues = new System.Collections.Generic.List<float>();
        public System.Collections.Generic.List<SpawnBonusTask> spawnBonusTasks = new System.Collections.Generic.List<SpawnBonusTask>();
        public ClanBossSetup clanBossSetup;
        public GameStartInfo() {
        }
        /// <summary>
        /// Writes rseed first, then each list as a count followed by its items, and each optional
        /// object as a boolean presence flag followed by its content. A null list is written as
        /// count 0, so after a round trip it comes back as an empty list rather than null.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(rseed);
            message.Add((playersConfig == null ? 0 : playersConfig.Count()));
            if ((playersConfig != null)) {
                    {
                        PlayerConfig optValue = default(PlayerConfig);

                        foreach (Messages.PlayerConfig opt_loopVar in playersConfig) {
                            optValue = opt_loopVar;
                            // Elements carry no length prefix of their own; each element's layout
                            // is whatever PlayerConfig.Serialize writes, and the reader must
                            // consume exactly that many slots.
                            optValue.Serialize(message);
                        }
                    }
}

            // The flag lets the reader know whether LevelData values follow; without it the parser
            // could not tell and every later offset would shift.
            if ((levelData != null)) {
                message.Add(true);
                levelData.Serialize(message);
            }
            else {
                message.Add(false);
            }

            message.Add((globalParams == null ? 0 : globalParams.Count()));
            if ((globalParams != null)) {
                    {
                        string optValue = default(string);

                        foreach (string opt_loopVar in globalParams) {
                            optValue = opt_loopVar;
                            message.Add(optValue);
                        }
                    }
}

            message.Add((globalValues == null ? 0 : globalValues.Count()));
            if ((globalValues != null)) {
                    {
                        float optValue = default(float);

                        foreach (float opt_loopVar in globalValues) {
                            optValue = opt_loopVar;
                            message.Add(optValue);
                        }
                    }
}

            // Spawn bonus tasks follow the same count-then-items layout as the player configs.
            message.Add((spawnBonusTasks == null ? 0 : spawnBonusTasks.Count()));
            if ((spawnBonusTasks != null)) {
                    {
                        SpawnBonusTask optValue = default(SpawnBonusTask);

                        foreach (Messages.SpawnBonusTask opt_loopVar in spawnBonusTasks) {
                            optValue = opt_loopVar;
                            optValue.Serialize(message);
                        }
                    }
}

            // The clan boss flag and content are the last values written, so they must also be the
            // last ones parsed.
            if ((clanBossSetup != null)) {
                message.Add(true);
                clanBossSetup.Serialize(message);
            }
            else {
                message.Add(false);
            }
        }

        /// <summary>
        /// Starts reading at slot 0, which fits only a message that holds this object alone from
        /// its beginning.
        /// </summary>
        public void ParseFromMessage(Message message) {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads values in the order Serialize wrote them, advancing offset by one per primitive
        /// and letting nested parsers advance it further. On return offset points just past this
        /// object, so a caller can keep parsing later values from the same message.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            this.rseed = message.GetInt(offset++);
            // The existing list instance is kept and cleared rather than replaced, so code holding
            // a reference to it sees the new contents.
            int count = message.GetInt(offset++);{
                if ((playersConfig == null)) {
                    playersConfig = new List<PlayerConfig>();
                }
                else {
                    playersConfig.Clear();
                }
                for (uint i = 0; i < count; i++) {
                    PlayerConfig value = null;
                    if ((playersConfig.Count <= i)) {
                        value = new Messages.PlayerConfig();
                        playersConfig.Add(value);
                    }
                    else {
                        value = playersConfig[((int)(i))];
                    }

                    // Passing offset by reference lets the element consume however many slots a
                    // PlayerConfig occupies before the next element is read.
                    value.ParseFromMessage(message, ref offset);
                }
            }

            // LevelData is created only when missing, so an existing instance is reused and
            // refilled from the message.
            if (message.GetBoolean(offset++)) {
                if ((this.levelData == null)) {
                    this.levelData = new Messages.LevelData();
                }

                levelData.ParseFromMessage(message, ref offset);
            }

            // The count variable is reused for each list, and each read is positioned directly
            // after the previous section ends.
            count = message.GetInt(offset++);
            if ((this.globalParams == null)) {
                this.globalParams = new List<string>();
            }
            else {
                this.globalParams.Clear();
            }
            for (uint i = 0; i < count; i++) {
                if ((this.globalParams.Count <= i)) {
                    this.globalParams.Add(message.GetString(offset++));
                }
                else {
                    this.globalParams[((int)(i))] = message.GetString(offset++);
                }
            }

            count = message.GetInt(offset++);
            if ((this.globalValues == null)) {
                this.globalValues = new List<float>();
            }
            else {
                this.globalValues.Clear();
            }
            // Values are read with GetFloat to match the float writes in Serialize; reading a
            // different type here would misinterpret the slot.
            for (uint i = 0; i < count; i++) {
                if ((this.globalValues.Count <= i)) {
                    this.globalValues.Add(message.GetFloat(offset++));
                }
                else {
                    this.globalValues[((int)(i))] = message.GetFloat(offset++);
                }
            }

            count = message.GetInt(offset++);{
                if ((spawnBonusTasks == null)) {
                    spawnBonusTasks = new List<SpawnBonusTask>();
                }
                else {
                    spawnBonusTasks.Clear();
                }
                for (uint i = 0; i < count; i++) {
                    SpawnBonusTask value = null;
                    if ((spawnBonusTasks.Count <= i)) {
                        value = new Messages.SpawnBonusTask();
                        spawnBonusTasks.Add(value);
                    }
                    else {
                        value = spawnBonusTasks[((int)(i))];
                    }

                    value.ParseFromMessage(message, ref offset);
                }
            }

            // Mirrors the final presence flag written by Serialize.
            if (message.GetBoolean(offset++)) {
                if ((this.clanBossSetup == null)) {
                    this.clanBossSetup = new Messages.ClanBossSetup();
                }

                clanBossSetup.ParseFromMessage(message, ref offset);
            }
        }

        /// <summary>
        /// Lists become DatabaseArray entries, nested messages become nested DatabaseObjects, and
        /// each optional object gets a companion "_is_null" boolean key, with the object key
        /// written only when the object exists.
        /// </summary>
        public DatabaseObject ToDatabaseObject() {
            var dbObject = new DatabaseObject();
            {
                dbObject.Set("rseed", rseed);
                var playersConfigDatabaseArray = new DatabaseArray();
                playersConfig.ForEach((o) => playersConfigDatabaseArray.Add(o.ToDatabaseObject()));
                dbObject.Set("playersConfig", playersConfigDatabaseArray);
                dbObject.Set("levelData_is_null", (levelData == null));
                if ((levelData != null)) {
                    dbObject.Set("levelData", levelData.ToDatabaseObject());
                }

                var globalParamsDatabaseArray = new DatabaseArray();
                globalParams.ForEach((o) => globalParamsDatabaseArray.Add(o));
                dbObject.Set("globalParams", globalParamsDatabaseArray);
                var globalValuesDatabaseArray = new DatabaseArray();
                globalValues.ForEach((o) => globalValuesDatabaseArray.Add(o));
                dbObject.Set("globalValues", globalValuesDatabaseArray);
                var spawnBonusTasksDatabaseArray = new DatabaseArray();
                spawnBonusTasks.ForEach((o) => spawnBonusTasksDatabaseArray.Add(o.ToDatabaseObject()));
                dbObject.Set("spawnBonusTasks", spawnBonusTasksDatabaseArray);
                dbObject.Set("clanBossSetup_is_null", (clanBossSetup == null));
                if ((clanBossSetup != null)) {
                    dbObject.Set("clanBossSetup", clanBossSetup.ToDatabaseObject());
                }
            }
            return dbObject;
        }

        /// <summary>
        /// Missing keys fall back to defaults: rseed becomes 0 and a missing array adds nothing.
        /// Items read from arrays are added with Add to the current lists.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject) {
            rseed = dbObject.GetInt("rseed", 0);
            var playersConfigDatabaseArray = dbObject.GetArray("playersConfig");
            if ((playersConfigDatabaseArray != null)) {
                for (int playersConfigIdx = 0; (playersConfigIdx < playersConfigDatabaseArray.Count()); playersConfigIdx++) {
                    var playersConfigValue = new Messages.PlayerConfig();
                    playersConfigValue.FromDatabaseObject(playersConfigDatabaseArray.GetObject(playersConfigIdx));
                    playersConfig.Add(playersConfigValue);
                }
            }

            // GetBool returns a nullable bool, so only an explicit stored true clears levelData. A
            // false or absent flag falls through to the Contains check, and a record with neither
            // key leaves levelData as it was.
            if ((dbObject.GetBool("levelData_is_null") == true) && (dbObject.GetBool("levelData_is_null").HasValue)) {
                if ((levelData != null)) {
                    levelData = null;
                }
            }
            else if (dbObject.Contains("levelData")) {
                if ((levelData == null)) {
                    levelData = new Messages.LevelData();
                }

                // An existing LevelData instance is refilled in place instead of being replaced.
                levelData.FromDatabaseObject(dbObject.GetObject("levelData"));
            }

            var globalParamsDatabaseArray = dbObject.GetArray("globalParams");
            if ((globalParamsDatabaseArray != null)) {
                for (int globalParamsIdx = 0; (globalParamsIdx < globalParamsDatabaseArray.Count()); globalParamsIdx++) {
                    var globalParamsValue = globalParamsDatabaseArray.GetString(globalParamsIdx);
                    globalParams.Add(globalParamsValue);
                }
            }

            var globalValuesDatabaseArray = dbObject.GetArray("globalValues");
            if ((globalValuesDatabaseArray != null)) {
                for (int globalValuesIdx = 0; (globalValuesIdx < globalValuesDatabaseArray.Count()); globalValuesIdx++) {
                    var globalValuesValue = globalValuesDatabaseArray.GetFloat(globalValuesIdx);
                    globalValues.Add(globalValuesValue);
                }
            }

            var spawnBonusTasksDatabaseArray = dbObject.GetArray("spawnBonusTasks");
            if ((spawnBonusTasksDatabaseArray != null)) {
                for (int spawnBonusTasksIdx = 0; (spawnBonusTasksIdx < spawnBonusTasksDatabaseArray.Count()); spawnBonusTasksIdx++) {
                    var spawnBonusTasksValue = new Messages.SpawnBonusTask();
                    spawnBonusTasksValue.FromDatabaseObject(spawnBonusTasksDatabaseArray.GetObject(spawnBonusTasksIdx));
                    spawnBonusTasks.Add(spawnBonusTasksValue);
                }
            }

            // Same nullable-flag handling as levelData, applied to the clan boss setup.
            if ((dbObject.GetBool("clanBossSetup_is_null") == true) && (dbObject.GetBool("clanBossSetup_is_null").HasValue)) {
                if ((clanBossSetup != null)) {
                    clanBossSetup = null;
                }
            }
            else if (dbObject.Contains("clanBossSetup")) {
                if ((clanBossSetup == null)) {
                    clanBossSetup = new Messages.ClanBossSetup();
                }

                clanBossSetup.FromDatabaseObject(dbObject.GetObject("clanBossSetup"));
            }
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add((_prefix + "!"), null);
            _dict.Add((_prefix + "rseed"), rseed.ToString());
            _dict.Add((_prefix + "playersConfig@n"), playersConfig.Count.ToString());
            for (int i = 0; (i < playersConfig.Count); i++) {
                var v = playersConfig[i];
                // A null element writes no keys but is still counted in "@n"; on reading, its
                // index finds no "!" marker and comes back as null, keeping list positions
                // aligned.
                if ((v != null)) {
                    v.SerializeIntoStrDictionary(_dict, (_prefix + "playersConfig@" + (i + ".")));
                }
            }

            // Absent level data writes nothing, so the reader finds no "levelData.!" key and sets
            // the field to null.
            if ((levelData != null)) {
                levelData.SerializeIntoStrDictionary(_dict, (_prefix + "levelData."));
            }

            _dict.Add((_prefix + "globalParams@n"), globalParams.Count.ToString());
            for (int i = 0; (i < globalParams.Count); i++) {
                _dict.Add((_prefix + "globalParams@" + i), globalParams[i]);
            }

            // globalValues is stored as one ";"-joined string instead of indexed keys. The "R"
            // format with invariant culture produces text that float.Parse with invariant culture
            // reads back to the same float on any locale.
            _dict.Add((_prefix + "globalValues"), InGame.Utils.TextUtils.FormatConvert(globalValues, (v => (v.ToString("R", CultureInfo.InvariantCulture))), string.Empty, string.Empty, ";", null));
            _dict.Add((_prefix + "spawnBonusTasks@n"), spawnBonusTasks.Count.ToString());
            for (int i = 0; (i < spawnBonusTasks.Count); i++) {
                var v = spawnBonusTasks[i];
                if ((v != null)) {
                    v.SerializeIntoStrDictionary(_dict, (_prefix + "spawnBonusTasks@" + (i + ".")));
                }
            }

            if ((clanBossSetup != null)) {
                clanBossSetup.SerializeIntoStrDictionary(_dict, (_prefix + "clanBossSetup."));
            }
        }

        /// <summary>
        /// Returns null when the "!" marker is missing, which is how absent nested objects and null
        /// list elements are restored. Any other missing key throws KeyNotFoundException from the
        /// indexer, and malformed numbers throw FormatException.
        /// </summary>
        public static GameStartInfo DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!(_dict.ContainsKey((_prefix + "!")))) {
                return null;
            }

            GameStartInfo message = new GameStartInfo();
            message.rseed = Int32.Parse(_dict[(_prefix + "rseed")]);
            int playersConfig_n = Int32.Parse(_dict[(_prefix + "playersConfig@n")]);
            message.playersConfig = new List<PlayerConfig>();
            for (int i = 0; (i < playersConfig_n); i++) {
                // Each element gets its own indexed prefix, matching the prefixes used by
                // SerializeIntoStrDictionary.
                message.playersConfig.Add(PlayerConfig.DeserializeFromStrDictionary(_dict, (_prefix + "playersConfig@" + (i + ".")).ToString()));
            }

            message.levelData = LevelData.DeserializeFromStrDictionary(_dict, ((_prefix + "levelData.")));
            int globalParams_n = Int32.Parse(_dict[(_prefix + "globalParams@n")]);
            message.globalParams = new List<string>();
            for (int i = 0; (i < globalParams_n); i++) {
                message.globalParams.Add((_dict[(_prefix + "globalParams@" + i)]));
            }

            // Splits on ';' and drops empty pieces, so an empty string yields an empty list and
            // "1.5;2" yields the values 1.5 and 2.
            message.globalValues = (from v in _dict[(_prefix + "globalValues")].Split(';') where !string.IsNullOrEmpty(v) select float.Parse(v, CultureInfo.InvariantCulture)).ToList();
            int spawnBonusTasks_n = Int32.Parse(_dict[(_prefix + "spawnBonusTasks@n")]);
            message.spawnBonusTasks = new List<SpawnBonusTask>();
            for (int i = 0; (i < spawnBonusTasks_n); i++) {
                message.spawnBonusTasks.Add(SpawnBonusTask.DeserializeFromStrDictionary(_dict, (_prefix + "spawnBonusTasks@" + (i + ".")).ToString()));
            }

            message.clanBossSetup = ClanBossSetup.DeserializeFromStrDictionary(_dict, ((_prefix + "clanBossSetup.")));
            return message;
        }

        /// <summary>
        /// Lists are compared element by element and in order using their elements' Equals.
        /// Optional objects use object.Equals, so two nulls count as equal and a null against a
        /// non-null does not.
        /// </summary>
        public override bool Equals(object other) {
            Messages.GameStartInfo o = (other as Messages.GameStartInfo);
            if ((o == null)) {
                return false;
            }

            if ((rseed.Equals(o.rseed)
                && System.Linq.Enumerable.SequenceEqual(playersConfig, o.playersConfig)
                && object.Equals(levelData, o.levelData)
                && System.Linq.Enumerable.SequenceEqual(globalParams, o.globalParams)
                && System.Linq.Enumerable.SequenceEqual(globalValues, o.globalValues)
                && System.Linq.Enumerable.SequenceEqual(spawnBonusTasks, o.spawnBonusTasks)
                && object.Equals(clanBossSetup, o.clanBossSetup))) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Starts at 13, then for each field multiplies by 7 and adds that field's hash. Lists
        /// contribute through ItemsHash and a null nested object contributes 0. The fields here
        /// must stay the same as those compared in Equals, or equal objects could hash differently.
        /// </summary>
        public override int GetHashCode() {
            int result = 13;
            unchecked { // Overflow is fine, just wrap around
                result = ((result * 7) + rseed.GetHashCode());
                result = ((result * 7) + playersConfig.ItemsHash());
                result = ((result * 7) + ((levelData == null) ? 0 : levelData.GetHashCode()));
                result = ((result * 7) + globalParams.ItemsHash());
                result = ((result * 7) + globalValues.ItemsHash());
                result = ((result * 7) + spawnBonusTasks.ItemsHash());
                result = ((result * 7) + ((clanBossSetup == null) ? 0 : clanBossSetup.GetHashCode()));
            }
            return result;
        }

        /// <summary>
        /// Deep copy by a round trip through a temporary message, so the result shares no nested
        /// instances with the source. Null lists become empty lists in the copy, and null optional
        /// objects stay null because their presence flags are false.
        /// </summary>
        public GameStartInfo Copy() {
            var tempMessage = Message.Create("GameStartInfo");
            this.Serialize(tempMessage);
            var result = new Messages.GameStartInfo();
            uint resultOffst = 0;
            result.ParseFromMessage(tempMessage, ref resultOffst);
            return result;
        }
    }

    /// <summary>
    /// Boss identifier and hit points for a clan boss fight; GameStartInfo carries it as an
    /// optional part.
    /// </summary>
    public class ClanBossSetup : IMessage {
        public string bossId = string.Empty;
        public float bossHp;
        public ClanBossSetup() {
        }
        /// <summary>
        /// Occupies exactly two slots, bossId then bossHp, and ParseFromMessage reads them in the
        /// same order.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(bossId);
            message.Add(bossHp);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset) {
            this.bossId = message.GetString(offset++);
            this.bossHp = message.GetFloat(offset++);
        }

        public DatabaseObject ToDatabaseObject() {
            var dbObject = new DatabaseObject();
            {
                dbObject.Set("bossId", bossId);
                dbObject.Set("bossHp", bossHp);
            }
            return dbObject;
        }

        /// <summary>
        /// Missing keys default to an empty id and zero hit points.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject) {
            bossId = dbObject.GetString("bossId", string.Empty);
            bossHp = dbObject.GetFloat("bossHp", 0f);
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add((_prefix + "!"), null);
            _dict.Add((_prefix + "bossId"), bossId);
            // Round-trip "R" formatting under invariant culture keeps bossHp exact when parsed
            // back.
            _dict.Add((_prefix + "bossHp"), (bossHp).ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A missing "!" marker means no setup was written at this prefix, so the result is null.
        /// </summary>
        public static ClanBossSetup DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!(_dict.ContainsKey((_prefix + "!")))) {
                return null;
            }

            ClanBossSetup message = new ClanBossSetup();
            message.bossId = _dict[(_prefix + "bossId")];
            message.bossHp = float.Parse(_dict[(_prefix + "bossHp")], CultureInfo.InvariantCulture);
            return message;
        }

        public override bool Equals(object other) {
            Messages.ClanBossSetup o = (other as Messages.ClanBossSetup);
            if ((o == null)) {
                return false;
            }

            // float.Equals treats two NaN values as equal, unlike the == operator.
            if (((bossId.Equals(o.bossId) && bossHp.Equals(o.bossHp)))) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// For two fields the result is (13 * 7 + h1) * 7 + h2, which is 637 + 7 * h1 + h2 for
        /// field hashes h1 and h2; unchecked lets large products wrap instead of throwing.
        /// </summary>
        public override int GetHashCode() {
            int result = 13;
            unchecked { // Overflow is fine, just wrap around
                result = ((result * 7) + bossId.GetHashCode());
                result = ((result * 7) + bossHp.GetHashCode());
            }
            return result;
        }

        /// <summary>
        /// Round trip through a temporary message named after the type, giving an instance
        /// independent of this one.
        /// </summary>
        public ClanBossSetup Copy() {
            var tempMessage = Message.Create("ClanBossSetup");
            this.Serialize(tempMessage);
            var result = new Messages.ClanBossSetup();
            uint resultOffst = 0;
            result.ParseFromMessage(tempMessage, ref resultOffst);
            return result;
        }
    }

    /// <summary>
    /// Describes one change to a stat: the id of the power that applies it, the target field name,
    /// an additive amount, a factor, a time value and enum flags.
    /// </summary>
    public class StatModifier : IMessage {
        public string powerId = string.Empty;
        public string field = string.Empty;
        public float sum;
        public float factor;
        public float time;
        public Common.StatModifierFlags flags;
        public StatModifier() {
        }
        public void Serialize(Message message) {
            message.Add(powerId);
            message.Add(field);
            message.Add(sum);
            message.Add(factor);
            message.Add(time);
            // Flags travel as their int value. Parsing casts the int back to the enum, and any
            // integer is accepted, including combinations with no named member.
            message.Add(((int)(flags)));
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads six slots in the order written by Serialize: two strings, three floats, then the
        /// flags integer.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            this.powerId = message.GetString(offset++);
            this.field = message.GetString(offset++);
            this.sum = message.GetFloat(offset++);
            this.factor = message.GetFloat(offset++);
            this.time = message.GetFloat(offset++);
            this.flags = ((Common.StatModifierFlags)(message.GetInt(offset++)));
        }

        public DatabaseObject ToDatabaseObject() {
            var dbObject = new DatabaseObject();
            {
                dbObject.Set("powerId", powerId);
                dbObject.Set("field", field);
                dbObject.Set("sum", sum);
                dbObject.Set("factor", factor);
                dbObject.Set("time", time);
                dbObject.Set("flags", ((int)(flags)));
            }
            return dbObject;
        }

        /// <summary>
        /// Each missing key falls back to its default: empty strings, 0 for the floats and 0 for
        /// flags.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject) {
            powerId = dbObject.GetString("powerId", string.Empty);
            field = dbObject.GetString("field", string.Empty);
            sum = dbObject.GetFloat("sum", 0f);
            factor = dbObject.GetFloat("factor", 0f);
            time = dbObject.GetFloat("time", 0f);
            flags = ((Common.StatModifierFlags)(dbObject.GetInt("flags", 0)));
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add((_prefix + "!"), null);
            _dict.Add((_prefix + "powerId"), powerId);
            _dict.Add((_prefix + "field"), field);
            _dict.Add((_prefix + "sum"), (sum).ToString("R", CultureInfo.InvariantCulture));
            _dict.Add((_prefix + "factor"), (factor).ToString("R", CultureInfo.InvariantCulture));
            _dict.Add((_prefix + "time"), (time).ToString("R", CultureInfo.InvariantCulture));
            // Flags are written as integer text and parsed back with Int32.Parse before being cast
            // to the enum.
            _dict.Add((_prefix + "flags"), ((int)(flags)).ToString());
        }

        /// <summary>
        /// Returns null without the "!" marker, and throws if any of the six value keys is missing.
        /// </summary>
        public static StatModifier DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if (!(_dict.ContainsKey((_prefix + "!")))) {
                return null;
            }

            StatModifier message = new StatModifier();
            message.powerId = _dict[(_prefix + "powerId")];
            message.field = _dict[(_prefix + "field")];
            message.sum = float.Parse(_dict[(_prefix + "sum")], CultureInfo.InvariantCulture);
            message.factor = float.Parse(_dict[(_prefix + "factor")], CultureInfo.InvariantCulture);
            message.time = float.Parse(_dict[(_prefix + "time")], CultureInfo.InvariantCulture);
            message.flags = ((Common.StatModifierFlags)(Int32.Parse(_dict[(_prefix + "flags")])));
            return message;
        }

        public override bool Equals(object other) {
            Messages.StatModifier o = (other as Messages.StatModifier);
            if ((o == null)) {
                return false;
            }

            // All six fields must match, with floats compared through float.Equals.
            if (((((((powerId.Equals(o.powerId) && field.Equals(o.field))) && sum.Equals(o.sum))) && factor.Equals(o.factor))) && time.Equals(o.time) && flags.Equals(o.flags)) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Same 13-and-7 scheme as the other messages, applied in the order Equals compares the
        /// fields.
        /// </summary>
        public override int GetHashCode() {
            int result = 13;
            unchecked { // Overflow is fine, just wrap around
                result = ((result * 7) + powerId.GetHashCode());
                result = ((result * 7) + field.GetHashCode());
                result = ((result * 7) + sum.GetHashCode());
                result = ((result * 7) + factor.GetHashCode());
                result = ((result * 7) + time.GetHashCode());
                result = ((result * 7) + flags.GetHashCode());
            }
            return result;
        }

        /// <summary>
        /// Round trip through a temporary message, giving an independent copy of all six values.
        /// </summary>
        public StatModifier Copy() {
            var tempMessage = Message.Create("StatModifier");
            this.Serialize(tempMessage);
            var result = new Messages.StatModifier();
            uint resultOffst = 0;
            result.ParseFromMessage(tempMessage, ref resultOffst);
            return result;
        }
    }
}
