/*
 * Holds one level's layout: three identifiers, three float measurements, a tower list, a minion
 * spawner list and three bonus lists. It converts that layout between four forms: a positional
 * service message, a persistence database object, a flat string dictionary, and the meta content
 * parser's level type. Nested LevelTower and LevelMinionSpawner entries handle their own part of
 * each form, using the parent's running message offset or key prefix. Copy reuses the message
 * form, and Equals and GetHashCode cover all eleven fields.
 */
namespace Messages {
    using System.Collections.Generic;
    using System;
	using System.Linq;
	using System.Globalization;
	using InGame.Utils;

    public class LevelData : ServiceMessages.IMessage {
		public string id = string.Empty;
		public string group = string.Empty;
		public string scene = string.Empty;
		public float laneLength;
		public float commonZone;
		public float invokerOffset;
		public List<LevelTower> towers = new List<LevelTower>();
		public List<LevelMinionSpawner> spawn = new List<LevelMinionSpawner>();

		public List<string> bonusPool = new List<string>();
		/// <summary>
		/// Unlike the other lists, this one is stored in the string dictionary as a single
		/// ';'-separated value rather than one key per item.
		/// </summary>
		public List<float> bonusSpawnTimes = new List<float>();
		public List<string> bonusParameters = new List<string>();

        public LevelData() {
		}

		/// <summary>
		/// Values go out in a fixed positional order that ParseFromMessage reads back slot by slot,
		/// so the two methods must change together. Each list is written as its count followed by
		/// its items, and a null list is written as count 0. Example: with two towers, slots 0-5
		/// hold id through invokerOffset, slot 6 holds 2, slots 7-14 hold the towers at four slots
		/// each, and slot 15 holds the spawner count.
		/// </summary>
		public void Serialize(ServiceMessages.Message message) {
			message.Add(this.id);
			message.Add(this.group);
			message.Add(this.scene);
			message.Add(this.laneLength);
			message.Add(this.commonZone);
			message.Add(this.invokerOffset);
			message.Add(this.towers == null ? 0 : this.towers.Count());
			if (this.towers != null)
				foreach (LevelTower item in this.towers)
					item.Serialize(message);
			message.Add(this.spawn == null ? 0 : this.spawn.Count());
			if (this.spawn != null)
				foreach (LevelMinionSpawner item in this.spawn)
					item.Serialize(message);
			message.Add(this.bonusPool == null ? 0 : this.bonusPool.Count());
			if (this.bonusPool != null)
				foreach (string item in this.bonusPool)
					message.Add(item);
			message.Add(this.bonusSpawnTimes == null ? 0 : this.bonusSpawnTimes.Count());
			if (this.bonusSpawnTimes != null)
				foreach (float item in this.bonusSpawnTimes)
					message.Add(item);
			message.Add(this.bonusParameters == null ? 0 : this.bonusParameters.Count());
			if (this.bonusParameters != null)
				foreach (string item in this.bonusParameters)
					message.Add(item);
		}

		/// <summary>
		/// Parses from slot 0; use the ref overload when this object sits inside a larger message.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Reads slots in Serialize's order and advances offset past everything consumed, including
		/// the slots each nested tower or spawner reads, so a caller can keep reading after this
		/// object. A null list is replaced by a new one and an existing list is emptied first, so
		/// each list ends up with exactly the count read.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			this.id = message.GetString(offset++);
			this.group = message.GetString(offset++);
			this.scene = message.GetString(offset++);
			this.laneLength = message.GetFloat(offset++);
			this.commonZone = message.GetFloat(offset++);
			this.invokerOffset = message.GetFloat(offset++);
			// The count is an int and the loop index a uint, so both compare as long and a
			// negative count yields no items.
			int towerssize = message.GetInt(offset++);
			if (this.towers == null) this.towers = new List<LevelTower>(); else this.towers.Clear();
			for (uint towerscount = 0; towerscount < towerssize; ++towerscount) {
				LevelTower ctx = null; 
				if (this.towers.Count > towerscount) 
					ctx = this.towers[(int)towerscount];
				else {
					ctx = new LevelTower();
					this.towers.Add(ctx);
				}
				ctx.ParseFromMessage(message, ref offset);
			}
			int spawnsize = message.GetInt(offset++);
			if (this.spawn == null) this.spawn = new List<LevelMinionSpawner>(); else this.spawn.Clear();
			for (uint spawncount = 0; spawncount < spawnsize; ++spawncount) {
				LevelMinionSpawner ctx = null; 
				if (this.spawn.Count > spawncount) 
					ctx = this.spawn[(int)spawncount];
				else {
					ctx = new LevelMinionSpawner();
					this.spawn.Add(ctx);
				}
				ctx.ParseFromMessage(message, ref offset);
			}
			int bonuspoolsize = message.GetInt(offset++);
			if (this.bonusPool == null) this.bonusPool = new List<string>(); else this.bonusPool.Clear();
			for (uint bonuspoolcount = 0; bonuspoolcount < bonuspoolsize; ++bonuspoolcount) {
				if (this.bonusPool.Count > bonuspoolcount)
					this.bonusPool[(int)bonuspoolcount] = message.GetString(offset++);
				else
					this.bonusPool.Add(message.GetString(offset++));
			}
			int bonusspawntimessize = message.GetInt(offset++);
			if (this.bonusSpawnTimes == null) this.bonusSpawnTimes = new List<float>(); else this.bonusSpawnTimes.Clear();
			for (uint bonusspawntimescount = 0; bonusspawntimescount < bonusspawntimessize; ++bonusspawntimescount) {
				if (this.bonusSpawnTimes.Count > bonusspawntimescount)
					this.bonusSpawnTimes[(int)bonusspawntimescount] = message.GetFloat(offset++);
				else
					this.bonusSpawnTimes.Add(message.GetFloat(offset++));
			}
			int bonusparameterssize = message.GetInt(offset++);
			if (this.bonusParameters == null) this.bonusParameters = new List<string>(); else this.bonusParameters.Clear();
			for (uint bonusparameterscount = 0; bonusparameterscount < bonusparameterssize; ++bonusparameterscount) {
				if (this.bonusParameters.Count > bonusparameterscount)
					this.bonusParameters[(int)bonusparameterscount] = message.GetString(offset++);
				else
					this.bonusParameters.Add(message.GetString(offset++));
			}
		}

		/// <summary>
		/// Builds a database object keyed by field name, with lists as database arrays and towers
		/// and spawners nested as their own database objects. It calls ForEach on every list
		/// directly, so all five lists must be non-null here, unlike in Serialize.
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("id", this.id);
			dbObject.Set("group", this.group);
			dbObject.Set("scene", this.scene);
			dbObject.Set("laneLength", this.laneLength);
			dbObject.Set("commonZone", this.commonZone);
			dbObject.Set("invokerOffset", this.invokerOffset);
			Persistence.DatabaseArray towers = new Persistence.DatabaseArray();
			this.towers.ForEach(delegate(LevelTower o) {
				towers.Add(o.ToDatabaseObject());
			});
			dbObject.Set("towers", towers);
			Persistence.DatabaseArray spawn = new Persistence.DatabaseArray();
			this.spawn.ForEach(delegate(LevelMinionSpawner o) {
				spawn.Add(o.ToDatabaseObject());
			});
			dbObject.Set("spawn", spawn);
			Persistence.DatabaseArray bonusPool = new Persistence.DatabaseArray();
			this.bonusPool.ForEach(delegate(string o) {
				bonusPool.Add(o);
			});
			dbObject.Set("bonusPool", bonusPool);
			Persistence.DatabaseArray bonusSpawnTimes = new Persistence.DatabaseArray();
			this.bonusSpawnTimes.ForEach(delegate(float o) {
				bonusSpawnTimes.Add(o);
			});
			dbObject.Set("bonusSpawnTimes", bonusSpawnTimes);
			Persistence.DatabaseArray bonusParameters = new Persistence.DatabaseArray();
			this.bonusParameters.ForEach(delegate(string o) {
				bonusParameters.Add(o);
			});
			dbObject.Set("bonusParameters", bonusParameters);
			return dbObject;
		}

		/// <summary>
		/// Reads each field by name, falling back to an empty string or 0 when a key is absent, and
		/// skips any list whose array is absent; each tower and spawner is rebuilt as a new object.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.id = dbObject.GetString("id", string.Empty);
			this.group = dbObject.GetString("group", string.Empty);
			this.scene = dbObject.GetString("scene", string.Empty);
			this.laneLength = dbObject.GetFloat("laneLength", 0.0f);
			this.commonZone = dbObject.GetFloat("commonZone", 0.0f);
			this.invokerOffset = dbObject.GetFloat("invokerOffset", 0.0f);
			Persistence.DatabaseArray towers = dbObject.GetArray("towers");
			if (towers != null)
				for (int i = 0; i < towers.Count(); i++) {
					LevelTower o = new LevelTower();
					o.FromDatabaseObject(towers.GetObject(i));
					this.towers.Add(o);
				}
			Persistence.DatabaseArray spawn = dbObject.GetArray("spawn");
			if (spawn != null)
				for (int i = 0; i < spawn.Count(); i++) {
					LevelMinionSpawner o = new LevelMinionSpawner();
					o.FromDatabaseObject(spawn.GetObject(i));
					this.spawn.Add(o);
				}

			Persistence.DatabaseArray bonusPool = dbObject.GetArray("bonusPool");
			if (bonusPool != null)
				for (int i = 0; i < bonusPool.Count(); i++)
					this.bonusPool.Add(bonusPool.GetString(i));

			Persistence.DatabaseArray bonusSpawnTimes = dbObject.GetArray("bonusSpawnTimes");
			if (bonusSpawnTimes != null)
				for (int i = 0; i < bonusSpawnTimes.Count(); i++)
					this.bonusSpawnTimes.Add(bonusSpawnTimes.GetFloat(i));

			Persistence.DatabaseArray bonusParameters = dbObject.GetArray("bonusParameters");
			if (bonusParameters != null)
				for (int i = 0; i < bonusParameters.Count(); i++)
					this.bonusParameters.Add(bonusParameters.GetString(i));
		}

		/// <summary>
		/// Flattens the object into string keys under _prefix. The key _prefix + "!" with a null
		/// value marks that an object exists at this prefix. Each list writes its count under
		/// "name@n" and then one key per item; nested objects use the prefix "name@index." for
		/// their own keys. Dictionary.Add throws on a duplicate key, so each prefix can be written
		/// only once per dictionary.
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
			_dict.Add(_prefix + "!", null);

			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "group", this.group);
			_dict.Add(_prefix + "scene", this.scene);
			// The "R" round-trip format with invariant culture lets float.Parse restore the exact
			// value under any locale.
			_dict.Add(_prefix + "laneLength", this.laneLength.ToString("R", CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "commonZone", this.commonZone.ToString("R", CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "invokerOffset", this.invokerOffset.ToString("R", CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "towers@n", this.towers.Count.ToString());
			// A null tower is skipped but still counted. Example: towers [a, null] writes towers@n
			// = 2 and only towers@0. keys, so on reading, the missing towers@1.! marker makes
			// LevelTower.DeserializeFromStrDictionary return null at index 1.
			for(int i = 0; i < this.towers.Count; i++){
				var obj = this.towers[i];
				if(obj != null){
					obj.SerializeIntoStrDictionary(_dict, _prefix + "towers@" + i + ".");
				}
			}
			_dict.Add(_prefix + "spawn@n", this.spawn.Count.ToString());
			for(int i = 0; i < this.spawn.Count; i++){
				var obj = this.spawn[i];
				if(obj != null){
					obj.SerializeIntoStrDictionary(_dict, _prefix + "spawn@" + i + ".");
				}
			}
			_dict.Add(_prefix + "bonusPool@n", this.bonusPool.Count.ToString());
			for(int i = 0; i < this.bonusPool.Count; i++){
				_dict.Add(_prefix + "bonusPool@" + i, this.bonusPool[i]);
			}
			// All bonus spawn times go into this one key as round-trip strings joined with ';',
			// which DeserializeFromStrDictionary splits back apart.
			_dict.Add(_prefix + "bonusSpawnTimes", TextUtils.FormatConvert<float>(this.bonusSpawnTimes, delegate(float v) {
				return v.ToString("R", CultureInfo.InvariantCulture);
			}, string.Empty, string.Empty, ";", null));
			_dict.Add(_prefix + "bonusParameters@n", this.bonusParameters.Count.ToString());
			for(int i = 0; i < this.bonusParameters.Count; i++){
				_dict.Add(_prefix + "bonusParameters@" + i, this.bonusParameters[i]);
			}
		}

		/// <summary>
		/// Returns null when the "!" marker for _prefix is absent, which is how a null nested entry
		/// is restored. Every other read uses the indexer, so a missing key throws
		/// KeyNotFoundException and a malformed number throws from Parse.
		/// </summary>
		public static LevelData DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
			if (!_dict.ContainsKey(_prefix + "!"))
				return null;

			LevelData instance = new LevelData();

			instance.id = _dict[_prefix + "id"];
			instance.group = _dict[_prefix + "group"];
			instance.scene = _dict[_prefix + "scene"];
			instance.laneLength = float.Parse(_dict[_prefix + "laneLength"], CultureInfo.InvariantCulture);
			instance.commonZone = float.Parse(_dict[_prefix + "commonZone"], CultureInfo.InvariantCulture);
			instance.invokerOffset = float.Parse(_dict[_prefix + "invokerOffset"], CultureInfo.InvariantCulture);
			int towersSize = int.Parse(_dict[_prefix + "towers@n"]);
			instance.towers = new List<LevelTower>();
			for(int i = 0; i < towersSize; i++){
				instance.towers.Add( LevelTower.DeserializeFromStrDictionary(_dict, _prefix + "towers@" + i + ".") );
			}
			int spawnSize = int.Parse(_dict[_prefix + "spawn@n"]);
			instance.spawn = new List<LevelMinionSpawner>();
			for(int i = 0; i < spawnSize; i++){
				instance.spawn.Add( LevelMinionSpawner.DeserializeFromStrDictionary(_dict, _prefix + "spawn@" + i + ".") );
			}
			int bonusPoolSize = int.Parse(_dict[_prefix + "bonusPool@n"]);
			instance.bonusPool = new List<string>();
			for(int i = 0; i < bonusPoolSize; i++){
				instance.bonusPool.Add(_dict[_prefix + "bonusPool@" + i]);
			}
			// Empty pieces are dropped after the split, so an empty string gives an empty list and
			// a trailing ';' adds no item.
			instance.bonusSpawnTimes = _dict[_prefix + "bonusSpawnTimes"].Split(';').Where(delegate(string v) {
				return !string.IsNullOrEmpty(v);
			}).Select(delegate(string v) {
				return float.Parse(v, CultureInfo.InvariantCulture);
			}).ToList();
			int bonusParametersSize = int.Parse(_dict[_prefix + "bonusParameters@n"]);
			instance.bonusParameters = new List<string>();
			for(int i = 0; i < bonusParametersSize; i++){
				instance.bonusParameters.Add(_dict[_prefix + "bonusParameters@" + i]);
			}
			
			return instance;
		}

        /// <summary>
        /// The chain ORs together "field differs" tests, starting from false, and then negates the
        /// result. So it is true only when every scalar matches and every list holds equal items in
        /// the same order, with SequenceEqual calling each nested tower's or spawner's own Equals.
        /// </summary>
        public override bool Equals(object other) {
			LevelData convertFrom = other as LevelData;
			if (convertFrom == null)
				return false;
			return (((((((((((false || !id.Equals(convertFrom.id)) || !group.Equals(convertFrom.group)) || !scene.Equals(convertFrom.scene)) || !laneLength.Equals(convertFrom.laneLength)) || !commonZone.Equals(convertFrom.commonZone)) || !invokerOffset.Equals(convertFrom.invokerOffset)) || !towers.SequenceEqual(convertFrom.towers)) || !spawn.SequenceEqual(convertFrom.spawn)) || !bonusPool.SequenceEqual(convertFrom.bonusPool)) || !bonusSpawnTimes.SequenceEqual(convertFrom.bonusSpawnTimes)) || !bonusParameters.SequenceEqual(convertFrom.bonusParameters)) == false;
		}

		/// <summary>
		/// Lists add a hash of their contents in order, so equal instances hash alike.
		/// </summary>
		public override int GetHashCode() {
			// Each step multiplies the running hash by 7 and adds the next field's hash, so field
			// order matters and overflow wraps in the default unchecked context.
			int hash = 13;
			hash = hash * 7 + id.GetHashCode();
			hash = hash * 7 + group.GetHashCode();
			hash = hash * 7 + scene.GetHashCode();
			hash = hash * 7 + laneLength.GetHashCode();
			hash = hash * 7 + commonZone.GetHashCode();
			hash = hash * 7 + invokerOffset.GetHashCode();
			hash = hash * 7 + towers.ItemsHash();
			hash = hash * 7 + spawn.ItemsHash();
			hash = hash * 7 + bonusPool.ItemsHash();
			hash = hash * 7 + bonusSpawnTimes.ItemsHash();
			hash = hash * 7 + bonusParameters.ItemsHash();
			return hash;
		}

        /// <summary>
        /// Round-trips through a new message: ParseFromMessage fills the fresh instance's own lists
        /// with new tower and spawner objects, so editing the copy's lists does not touch this
        /// instance.
        /// </summary>
        public LevelData Copy() {
            ServiceMessages.Message message = ServiceMessages.Message.Create("LevelData", new object[0]);
            this.Serialize(message);
            LevelData copy = new LevelData();
            uint offset = 0;
            copy.ParseFromMessage(message, ref offset);
            return copy;
        }

		/// <summary>
		/// Towers and spawners pass one at a time through their own implicit conversions into new
		/// lists, while the three bonus lists are assigned straight from content.
		/// </summary>
		static public implicit operator LevelData(Lanes.MetaContentParser.LevelData content) {
			LevelData instance = new LevelData();
			instance.id = content.id;
			instance.group = content.group;
			instance.scene = content.scene;
			instance.laneLength = content.laneLength;
			instance.commonZone = content.commonZone;
			instance.invokerOffset = content.invokerOffset;
			instance.towers = content.towers.Select(delegate(Lanes.MetaContentParser.LevelData.Tower t) {
				return (LevelTower)t;
			}).ToList();
			instance.spawn = content.spawn.Select(delegate(Lanes.MetaContentParser.LevelData.MinionSpawner s) {
				return (LevelMinionSpawner)s;
			}).ToList();
			instance.bonusPool = content.bonusPool;
			instance.bonusSpawnTimes = content.bonusSpawnTimes;
			instance.bonusParameters = content.bonusParameters;
			return instance;
		}
    }
}
