/*
 * Defines four message types (TrapState, AttackContextState, Influence and UnitPowerVisualStat).
 * Each one converts between its fields and three forms: a positional ServiceMessages.Message, a
 * Persistence.DatabaseObject keyed by field name, and a flat string dictionary with prefixed keys.
 * TrapState holds an optional HitParams and an optional Influence, and AttackContextState holds an
 * optional HitParams. Each nests these by calling the child's method of the same name and passing
 * either the shared offset or a prefix extended with the field name. Serialize and
 * ParseFromMessage must visit fields in the same order, because the message is read purely by
 * position. Copy reuses that pair as a deep clone, and Equals and GetHashCode cover every field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ServiceMessages;
using Common;
using Persistence;
using InGame.Utils;

namespace Messages{
	/// <summary>
	/// Carries attacker, hit settings, influence, modifier strings, hit counters, cooldowns, power,
	/// team and position values; every conversion method below handles these same fields.
	/// </summary>
	public class TrapState : ServiceMessages.IMessage {
		public int attackerId;
		public HitParams hitParams;
		public Influence influence;
		/// <summary>
		/// Starts as an empty list rather than null; Equals, GetHashCode, ToDatabaseObject and
		/// SerializeIntoStrDictionary expect it to be non-null, while Serialize writes a count of 0
		/// for null.
		/// </summary>
		public System.Collections.Generic.List<string> statModifiers = new System.Collections.Generic.List<string>();
		public int hits_left;
		public float hit_cooldown;
		public float cooldown;
		public string powerId = string.Empty;
		public Common.PowerType powerType;
		public Common.PlayerTeam team;
		public float posx;
		public int lane;
		public int depth;
		public float attackerSpeed;
		public TrapState() {
		}
		/// <summary>
		/// Appends fields in a fixed order that ParseFromMessage reads back by position, so adding,
		/// removing or reordering a field here needs the same change there. Optional objects are
		/// preceded by a boolean presence flag and the list by its element count.
		/// </summary>
		public void Serialize(ServiceMessages.Message message) {
			message.Add(this.attackerId);
			// A true flag is followed by the HitParams elements; a false flag alone stands for
			// null.
			if(this.hitParams != null) {
				message.Add(true);
				this.hitParams.Serialize(message);
			} else {
				message.Add(false);
			}
			if(this.influence != null) {
				message.Add(true);
				this.influence.Serialize(message);
			} else {
				message.Add(false);
			}
			// The count goes first so the reader knows how many strings follow, and a null list is
			// written as an empty one; two modifiers take three slots: 2, then each string.
			message.Add((this.statModifiers == null) ? 0 : this.statModifiers.Count());
			if(this.statModifiers != null) {
				foreach(string t0 in this.statModifiers) {
					message.Add(t0);
				}
			}
			// After the list come the scalars; their order here is exactly the order
			// ParseFromMessage reads them.
			message.Add(this.hits_left);
			message.Add(this.hit_cooldown);
			message.Add(this.cooldown);
			message.Add(this.powerId);
			// Enums go on the wire as their int values.
			message.Add((int)this.powerType);
			message.Add((int)this.team);
			message.Add(this.posx);
			message.Add(this.lane);
			message.Add(this.depth);
			message.Add(this.attackerSpeed);
		}
		public void ParseFromMessage(ServiceMessages.Message message) {
			// Starts at the first element; the ref overload is for callers that embed this object
			// after their own fields.
			uint offset = 0;
			this.ParseFromMessage(message, ref offset);
		}
		/// <summary>
		/// Reads in the order Serialize wrote, advancing offset by one per element, so on return it
		/// points just past this object where a parent continues reading.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			this.attackerId = message.GetInt(offset++);
			// On a true flag an existing HitParams is reused and refilled, otherwise one is
			// created; on a false flag the current hitParams field is left as it is.
			if(message.GetBoolean(offset++)) {
				if(this.hitParams == null) {
					this.hitParams = new HitParams();
				}
				this.hitParams.ParseFromMessage(message, ref offset);
			}
			if(message.GetBoolean(offset++)) {
				if(this.influence == null) {
					this.influence = new Influence();
				}
				this.influence.ParseFromMessage(message, ref offset);
			}
			// The list is emptied and refilled with as many strings as this count says; the loop
			// compares a uint index with an int count in long arithmetic, so a count of zero or
			// less reads no strings.
			int statModifiers_count = message.GetInt(offset++);
			if(this.statModifiers == null) {
				this.statModifiers = new System.Collections.Generic.List<string>();
			} else {
				this.statModifiers.Clear();
			}
			for(uint statModifiers_i = 0; statModifiers_i < statModifiers_count; statModifiers_i++ ) {
				if(this.statModifiers.Count > statModifiers_i) {
					this.statModifiers[(int)(statModifiers_i)] = message.GetString(offset++);
				} else {
					this.statModifiers.Add(message.GetString(offset++));
				}
			}
			this.hits_left = message.GetInt(offset++);
			this.hit_cooldown = message.GetFloat(offset++);
			this.cooldown = message.GetFloat(offset++);
			this.powerId = message.GetString(offset++);
			// Ints are cast back to the enums without a range check, so any stored int value comes
			// through as is.
			this.powerType = (Common.PowerType)message.GetInt(offset++);
			this.team = (Common.PlayerTeam)message.GetInt(offset++);
			this.posx = message.GetFloat(offset++);
			this.lane = message.GetInt(offset++);
			this.depth = message.GetInt(offset++);
			this.attackerSpeed = message.GetFloat(offset++);
		}
		/// <summary>
		/// Stores each field under its own name, so unlike the message format the order of Set
		/// calls does not matter to the reader. Each nested object also gets a boolean key ending
		/// in _is_null so FromDatabaseObject can tell a stored null from an absent key.
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("attackerId", this.attackerId);
			Persistence.DatabaseObject ct2;
			dbObject.Set("hitParams_is_null",this.hitParams==null);
			if(this.hitParams != null) {
				ct2 = new Persistence.DatabaseObject();
				ct2 = this.hitParams.ToDatabaseObject();
				dbObject.Set("hitParams", ct2);
			};
			Persistence.DatabaseObject ct3;
			dbObject.Set("influence_is_null",this.influence==null);
			if(this.influence != null) {
				ct3 = new Persistence.DatabaseObject();
				ct3 = this.influence.ToDatabaseObject();
				dbObject.Set("influence", ct3);
			};
			// Modifier strings go into the array in list order.
			Persistence.DatabaseArray ct4 = new Persistence.DatabaseArray();
			this.statModifiers.ForEach(o => ct4.Add(o));
			dbObject.Set("statModifiers", ct4);
			dbObject.Set("hits_left", this.hits_left);
			dbObject.Set("hit_cooldown", this.hit_cooldown);
			dbObject.Set("cooldown", this.cooldown);
			dbObject.Set("powerId", this.powerId);
			dbObject.Set("powerType", (int)this.powerType);
			dbObject.Set("team", (int)this.team);
			dbObject.Set("posx", this.posx);
			dbObject.Set("lane", this.lane);
			dbObject.Set("depth", this.depth);
			dbObject.Set("attackerSpeed", this.attackerSpeed);
			return dbObject;
		}
		/// <summary>
		/// Each scalar getter is given 0 or an empty string as its second argument, matching the
		/// field defaults of a new instance.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.attackerId = dbObject.GetInt("attackerId", 0);
				// A stored true null flag clears the nested object; otherwise it is loaded only
				// when its key is present, reusing an existing instance, and with neither key the
				// current value stays.
				if(dbObject.GetBool("hitParams_is_null") == true) {
				if(this.hitParams != null) {
					this.hitParams = null;
				}
			} else if(dbObject.Contains("hitParams")) {
				if(this.hitParams == null) {
					this.hitParams = new HitParams();
				}
				this.hitParams.FromDatabaseObject(dbObject.GetObject("hitParams"));
			}
				if(dbObject.GetBool("influence_is_null") == true) {
				if(this.influence != null) {
					this.influence = null;
				}
			} else if(dbObject.Contains("influence")) {
				if(this.influence == null) {
					this.influence = new Influence();
				}
				this.influence.FromDatabaseObject(dbObject.GetObject("influence"));
			}
			// Stored strings are added after whatever the list already holds; with no array the
			// list is left unchanged.
			Persistence.DatabaseArray statModifiers = dbObject.GetArray("statModifiers");
			if(statModifiers != null) {
				for (int i = 0; i < statModifiers.Count(); i++) {
					this.statModifiers.Add(statModifiers.GetString(i));
				}
			}
			this.hits_left = dbObject.GetInt("hits_left", 0);
			this.hit_cooldown = dbObject.GetFloat("hit_cooldown", 0);
			this.cooldown = dbObject.GetFloat("cooldown", 0);
			this.powerId = dbObject.GetString("powerId", string.Empty);
			this.powerType = (Common.PowerType)dbObject.GetInt("powerType", 0);
			this.team = (Common.PlayerTeam)dbObject.GetInt("team", 0);
			this.posx = dbObject.GetFloat("posx", 0);
			this.lane = dbObject.GetInt("lane", 0);
			this.depth = dbObject.GetInt("depth", 0);
			this.attackerSpeed = dbObject.GetFloat("attackerSpeed", 0);
		}
		/// <summary>
		/// Flattens the object into string pairs keyed by prefix plus field name; the '!' key with
		/// a null value marks that an object exists at this prefix. Dictionary.Add throws on a key
		/// already present, so the dictionary must not already hold these keys. With prefix "t."
		/// the keys include "t.!", "t.attackerId" and, for the nested hit object, "t.hitParams.!".
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix = "") {
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "attackerId", attackerId.ToString());
			// A null nested object writes no keys at all, which the reader turns back into null
			// through its missing marker.
			if(this.hitParams != null) {
				this.hitParams.SerializeIntoStrDictionary(_dict, _prefix + "hitParams.");
			}
			if(this.influence != null) {
				this.influence.SerializeIntoStrDictionary(_dict, _prefix + "influence.");
			}
			// The list is stored as a count under '@n' plus one key per index; two modifiers give
			// "statModifiers@n"="2", "statModifiers@0" and "statModifiers@1".
			_dict.Add(_prefix + "statModifiers@n", statModifiers.Count.ToString());
			for(int statModifiers_i = 0; statModifiers_i < statModifiers.Count; statModifiers_i++) {
				_dict.Add(_prefix + "statModifiers@" + statModifiers_i.ToString(), statModifiers[statModifiers_i]);
			}
			_dict.Add(_prefix + "hits_left", hits_left.ToString());
			// The round-trip "R" format with invariant culture keeps the exact float value and a
			// '.' decimal point whatever the current culture, so float.Parse in the reader gets
			// the same number back.
			_dict.Add(_prefix + "hit_cooldown", hit_cooldown.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "cooldown", cooldown.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "powerId", powerId);
			_dict.Add(_prefix + "powerType", ((int)powerType).ToString());
			_dict.Add(_prefix + "team", ((int)team).ToString());
			_dict.Add(_prefix + "posx", posx.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "lane", lane.ToString());
			_dict.Add(_prefix + "depth", depth.ToString());
			_dict.Add(_prefix + "attackerSpeed", attackerSpeed.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// Returns null when no '!' marker exists at the prefix; otherwise every scalar key must be
		/// present, since the indexer throws KeyNotFoundException on a missing key and Int32.Parse
		/// or float.Parse throw on text they cannot read.
		/// </summary>
		public static TrapState DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix = "") {
			if(!_dict.ContainsKey(_prefix + "!")) {
				return null;
			}
			TrapState msg = new TrapState();
			msg.attackerId = Int32.Parse(_dict[_prefix + "attackerId"]);
			// Each nested reader checks its own marker under the extended prefix and returns null
			// if it is absent.
			msg.hitParams = HitParams.DeserializeFromStrDictionary(_dict, _prefix + "hitParams.");
			msg.influence = Influence.DeserializeFromStrDictionary(_dict, _prefix + "influence.");
			// Reads the '@n' count first, then exactly that many indexed keys counting up from 0.
			int msg_statModifiers_count = Int32.Parse(_dict[_prefix + "statModifiers@n"]);
			msg.statModifiers = new System.Collections.Generic.List<string>();
			for (int msg_statModifiers_i = 0; msg_statModifiers_i < msg_statModifiers_count; msg_statModifiers_i++) {
				msg.statModifiers.Add(_dict[_prefix + "statModifiers@" + msg_statModifiers_i.ToString()]);
			}
			msg.hits_left = Int32.Parse(_dict[_prefix + "hits_left"]);
			msg.hit_cooldown = float.Parse(_dict[_prefix + "hit_cooldown"], System.Globalization.CultureInfo.InvariantCulture);
			msg.cooldown = float.Parse(_dict[_prefix + "cooldown"], System.Globalization.CultureInfo.InvariantCulture);
			msg.powerId = _dict[_prefix + "powerId"];
			msg.powerType = (Common.PowerType)Int32.Parse(_dict[_prefix + "powerType"]);
			msg.team = (Common.PlayerTeam)Int32.Parse(_dict[_prefix + "team"]);
			msg.posx = float.Parse(_dict[_prefix + "posx"], System.Globalization.CultureInfo.InvariantCulture);
			msg.lane = Int32.Parse(_dict[_prefix + "lane"]);
			msg.depth = Int32.Parse(_dict[_prefix + "depth"]);
			msg.attackerSpeed = float.Parse(_dict[_prefix + "attackerSpeed"], System.Globalization.CultureInfo.InvariantCulture);
			return msg;
		}
		/// <summary>
		/// Compares every field. Nested objects go through object.Equals, so two nulls match and a
		/// null never matches an instance. Modifiers must hold the same strings in the same order,
		/// and float fields use float.Equals, under which NaN equals NaN.
		/// </summary>
		public override bool Equals(object other) {
			TrapState o = other as TrapState;
			if(o == null) {
				return false;
			}
			return this.attackerId.Equals(o.attackerId) && 
				object.Equals(this.hitParams, o.hitParams) && 
				object.Equals(this.influence, o.influence) && 
				this.statModifiers.SequenceEqual(o.statModifiers) && 
				this.hits_left.Equals(o.hits_left) && 
				this.hit_cooldown.Equals(o.hit_cooldown) && 
				this.cooldown.Equals(o.cooldown) && 
				this.powerId.Equals(o.powerId) && 
				this.powerType.Equals(o.powerType) && 
				this.team.Equals(o.team) && 
				this.posx.Equals(o.posx) && 
				this.lane.Equals(o.lane) && 
				this.depth.Equals(o.depth) && 
				this.attackerSpeed.Equals(o.attackerSpeed);
		}
		/// <summary>
		/// Folds field hashes as hash*7 plus the next hash, starting from 13, inside unchecked so
		/// overflow wraps around instead of throwing; null nested objects add 0.
		/// </summary>
		public override int GetHashCode() { 
			unchecked {
				int hash = 13;
				hash = hash * 7 + this.attackerId.GetHashCode();
				hash = hash * 7 + (this.hitParams==null?0:this.hitParams.GetHashCode());
				hash = hash * 7 + (this.influence==null?0:this.influence.GetHashCode());
				hash = hash * 7 + this.statModifiers.ItemsHash();
				hash = hash * 7 + this.hits_left.GetHashCode();
				hash = hash * 7 + this.hit_cooldown.GetHashCode();
				hash = hash * 7 + this.cooldown.GetHashCode();
				hash = hash * 7 + this.powerId.GetHashCode();
				hash = hash * 7 + this.powerType.GetHashCode();
				hash = hash * 7 + this.team.GetHashCode();
				hash = hash * 7 + this.posx.GetHashCode();
				hash = hash * 7 + this.lane.GetHashCode();
				hash = hash * 7 + this.depth.GetHashCode();
				hash = hash * 7 + this.attackerSpeed.GetHashCode();
				return hash;
			}
		}
		/// <summary>
		/// Makes an independent copy by writing this object into a fresh message and parsing it
		/// into a new instance. Because the new instance starts with null nested fields, parsing
		/// creates new HitParams and Influence objects rather than sharing this one's.
		/// </summary>
		public TrapState Copy() {
			ServiceMessages.Message t0 = ServiceMessages.Message.Create("TrapState");
			this.Serialize(t0);
			TrapState r = new TrapState();
			uint offset = 0;
			r.ParseFromMessage(t0, ref offset);
			return r;
		}
	}
	/// <summary>
	/// Carries attacker and enemy ids, optional hit settings, an element and the current round,
	/// with the same set of conversion methods as TrapState.
	/// </summary>
	public class AttackContextState : ServiceMessages.IMessage {
		public int attackerId;
		public int enemyId;
		public HitParams hitParams;
		public Common.Element element;
		public int currentRound;
		public AttackContextState() {
		}
		/// <summary>
		/// Wire order is attackerId, enemyId, a presence flag with optional HitParams, element as
		/// int, then currentRound; ParseFromMessage must match it.
		/// </summary>
		public void Serialize(ServiceMessages.Message message) {
			message.Add(this.attackerId);
			message.Add(this.enemyId);
			if(this.hitParams != null) {
				message.Add(true);
				this.hitParams.Serialize(message);
			} else {
				message.Add(false);
			}
			message.Add((int)this.element);
			message.Add(this.currentRound);
		}
		public void ParseFromMessage(ServiceMessages.Message message) {
			uint offset = 0;
			this.ParseFromMessage(message, ref offset);
		}
		/// <summary>
		/// As in TrapState, a false presence flag leaves any hitParams already on this instance
		/// unchanged.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			this.attackerId = message.GetInt(offset++);
			this.enemyId = message.GetInt(offset++);
			if(message.GetBoolean(offset++)) {
				if(this.hitParams == null) {
					this.hitParams = new HitParams();
				}
				this.hitParams.ParseFromMessage(message, ref offset);
			}
			this.element = (Common.Element)message.GetInt(offset++);
			this.currentRound = message.GetInt(offset++);
		}
		/// <summary>
		/// hitParams_is_null is written whether or not hitParams is set, so the reader can restore
		/// a null.
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("attackerId", this.attackerId);
			dbObject.Set("enemyId", this.enemyId);
			Persistence.DatabaseObject ct6;
			dbObject.Set("hitParams_is_null",this.hitParams==null);
			if(this.hitParams != null) {
				ct6 = new Persistence.DatabaseObject();
				ct6 = this.hitParams.ToDatabaseObject();
				dbObject.Set("hitParams", ct6);
			};
			dbObject.Set("element", (int)this.element);
			dbObject.Set("currentRound", this.currentRound);
			return dbObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.attackerId = dbObject.GetInt("attackerId", 0);
			this.enemyId = dbObject.GetInt("enemyId", 0);
				// A true null flag wins; otherwise a present hitParams key is loaded, and with
				// neither the field keeps its value.
				if(dbObject.GetBool("hitParams_is_null") == true) {
				if(this.hitParams != null) {
					this.hitParams = null;
				}
			} else if(dbObject.Contains("hitParams")) {
				if(this.hitParams == null) {
					this.hitParams = new HitParams();
				}
				this.hitParams.FromDatabaseObject(dbObject.GetObject("hitParams"));
			}
			this.element = (Common.Element)dbObject.GetInt("element", 0);
			this.currentRound = dbObject.GetInt("currentRound", 0);
		}
		/// <summary>
		/// Writes the '!' marker first; nested HitParams entries, if any, live under prefix plus
		/// "hitParams.".
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix = "") {
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "attackerId", attackerId.ToString());
			_dict.Add(_prefix + "enemyId", enemyId.ToString());
			if(this.hitParams != null) {
				this.hitParams.SerializeIntoStrDictionary(_dict, _prefix + "hitParams.");
			}
			_dict.Add(_prefix + "element", ((int)element).ToString());
			_dict.Add(_prefix + "currentRound", currentRound.ToString());
		}
		public static AttackContextState DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix = "") {
			if(!_dict.ContainsKey(_prefix + "!")) {
				return null;
			}
			AttackContextState msg = new AttackContextState();
			msg.attackerId = Int32.Parse(_dict[_prefix + "attackerId"]);
			msg.enemyId = Int32.Parse(_dict[_prefix + "enemyId"]);
			msg.hitParams = HitParams.DeserializeFromStrDictionary(_dict, _prefix + "hitParams.");
			msg.element = (Common.Element)Int32.Parse(_dict[_prefix + "element"]);
			msg.currentRound = Int32.Parse(_dict[_prefix + "currentRound"]);
			return msg;
		}
		public override bool Equals(object other) {
			AttackContextState o = other as AttackContextState;
			if(o == null) {
				return false;
			}
			return this.attackerId.Equals(o.attackerId) && 
				this.enemyId.Equals(o.enemyId) && 
				object.Equals(this.hitParams, o.hitParams) && 
				this.element.Equals(o.element) && 
				this.currentRound.Equals(o.currentRound);
		}
		/// <summary>
		/// With attackerId 1 and enemyId 2 the hash goes 13, then 13*7+1 = 92, then 92*7+2 = 646,
		/// before hitParams, element and currentRound are folded in the same way. Swapping the ids
		/// gives 93 then 652, since each step multiplies by 7.
		/// </summary>
		public override int GetHashCode() { 
			unchecked {
				int hash = 13;
				hash = hash * 7 + this.attackerId.GetHashCode();
				hash = hash * 7 + this.enemyId.GetHashCode();
				hash = hash * 7 + (this.hitParams==null?0:this.hitParams.GetHashCode());
				hash = hash * 7 + this.element.GetHashCode();
				hash = hash * 7 + this.currentRound.GetHashCode();
				return hash;
			}
		}
		/// <summary>
		/// Deep copy through the message format, so a field added to this class must also go into
		/// Serialize and ParseFromMessage to survive Copy.
		/// </summary>
		public AttackContextState Copy() {
			ServiceMessages.Message t0 = ServiceMessages.Message.Create("AttackContextState");
			this.Serialize(t0);
			AttackContextState r = new AttackContextState();
			uint offset = 0;
			r.ParseFromMessage(t0, ref offset);
			return r;
		}
	}
	/// <summary>
	/// The debugger shows an Influence by its id. It has no nested objects or lists, only scalars,
	/// enums and strings.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{id}")]
	public class Influence : ServiceMessages.IMessage {
		public string id = string.Empty;
		public Common.InfluenceType type;
		public float radius;
		public float distance;
		/// <summary>
		/// Written as its int value, so any combination of enum bits passes through every format
		/// unchanged.
		/// </summary>
		public Common.InfluenceFlags flags;
		public int count;
		public Common.InfluenceSide side;
		public Common.GameObjectType units;
		public Common.GameObjectType block;
		public string sortFormula = string.Empty;
		public Influence() {
		}
		/// <summary>
		/// Writes ten elements in fixed order and no presence flag of its own; the flag for a
		/// nested Influence is written by the containing object, such as TrapState.
		/// </summary>
		public void Serialize(ServiceMessages.Message message) {
			message.Add(this.id);
			message.Add((int)this.type);
			message.Add(this.radius);
			message.Add(this.distance);
			message.Add((int)this.flags);
			message.Add(this.count);
			message.Add((int)this.side);
			message.Add((int)this.units);
			message.Add((int)this.block);
			message.Add(this.sortFormula);
		}
		public void ParseFromMessage(ServiceMessages.Message message) {
			uint offset = 0;
			this.ParseFromMessage(message, ref offset);
		}
		/// <summary>
		/// Reads exactly ten elements, so a parent's offset advances by ten past the Influence.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			this.id = message.GetString(offset++);
			this.type = (Common.InfluenceType)message.GetInt(offset++);
			this.radius = message.GetFloat(offset++);
			this.distance = message.GetFloat(offset++);
			this.flags = (Common.InfluenceFlags)message.GetInt(offset++);
			this.count = message.GetInt(offset++);
			this.side = (Common.InfluenceSide)message.GetInt(offset++);
			this.units = (Common.GameObjectType)message.GetInt(offset++);
			this.block = (Common.GameObjectType)message.GetInt(offset++);
			this.sortFormula = message.GetString(offset++);
		}
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("id", this.id);
			dbObject.Set("type", (int)this.type);
			dbObject.Set("radius", this.radius);
			dbObject.Set("distance", this.distance);
			dbObject.Set("flags", (int)this.flags);
			dbObject.Set("count", this.count);
			dbObject.Set("side", (int)this.side);
			dbObject.Set("units", (int)this.units);
			dbObject.Set("block", (int)this.block);
			dbObject.Set("sortFormula", this.sortFormula);
			return dbObject;
		}
		/// <summary>
		/// Every field here is a scalar, enum or string, so all of them are overwritten from the
		/// stored keys, unlike the keep-if-absent nested handling in TrapState.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.id = dbObject.GetString("id", string.Empty);
			this.type = (Common.InfluenceType)dbObject.GetInt("type", 0);
			this.radius = dbObject.GetFloat("radius", 0);
			this.distance = dbObject.GetFloat("distance", 0);
			this.flags = (Common.InfluenceFlags)dbObject.GetInt("flags", 0);
			this.count = dbObject.GetInt("count", 0);
			this.side = (Common.InfluenceSide)dbObject.GetInt("side", 0);
			this.units = (Common.GameObjectType)dbObject.GetInt("units", 0);
			this.block = (Common.GameObjectType)dbObject.GetInt("block", 0);
			this.sortFormula = dbObject.GetString("sortFormula", string.Empty);
		}
		/// <summary>
		/// id and sortFormula are stored as they are, so a null in either becomes a null dictionary
		/// value.
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix = "") {
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", id);
			_dict.Add(_prefix + "type", ((int)type).ToString());
			_dict.Add(_prefix + "radius", radius.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "distance", distance.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "flags", ((int)flags).ToString());
			_dict.Add(_prefix + "count", count.ToString());
			_dict.Add(_prefix + "side", ((int)side).ToString());
			_dict.Add(_prefix + "units", ((int)units).ToString());
			_dict.Add(_prefix + "block", ((int)block).ToString());
			_dict.Add(_prefix + "sortFormula", sortFormula);
		}
		/// <summary>
		/// The '!' marker written by SerializeIntoStrDictionary is what makes a containing object's
		/// influence come back non-null.
		/// </summary>
		public static Influence DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix = "") {
			if(!_dict.ContainsKey(_prefix + "!")) {
				return null;
			}
			Influence msg = new Influence();
			msg.id = _dict[_prefix + "id"];
			msg.type = (Common.InfluenceType)Int32.Parse(_dict[_prefix + "type"]);
			msg.radius = float.Parse(_dict[_prefix + "radius"], System.Globalization.CultureInfo.InvariantCulture);
			msg.distance = float.Parse(_dict[_prefix + "distance"], System.Globalization.CultureInfo.InvariantCulture);
			msg.flags = (Common.InfluenceFlags)Int32.Parse(_dict[_prefix + "flags"]);
			msg.count = Int32.Parse(_dict[_prefix + "count"]);
			msg.side = (Common.InfluenceSide)Int32.Parse(_dict[_prefix + "side"]);
			msg.units = (Common.GameObjectType)Int32.Parse(_dict[_prefix + "units"]);
			msg.block = (Common.GameObjectType)Int32.Parse(_dict[_prefix + "block"]);
			msg.sortFormula = _dict[_prefix + "sortFormula"];
			return msg;
		}
		/// <summary>
		/// String fields use instance Equals, which is an ordinal comparison, so id and sortFormula
		/// on this instance must be non-null.
		/// </summary>
		public override bool Equals(object other) {
			Influence o = other as Influence;
			if(o == null) {
				return false;
			}
			return this.id.Equals(o.id) && 
				this.type.Equals(o.type) && 
				this.radius.Equals(o.radius) && 
				this.distance.Equals(o.distance) && 
				this.flags.Equals(o.flags) && 
				this.count.Equals(o.count) && 
				this.side.Equals(o.side) && 
				this.units.Equals(o.units) && 
				this.block.Equals(o.block) && 
				this.sortFormula.Equals(o.sortFormula);
		}
		/// <summary>
		/// Uses the same 13 and 7 scheme over all ten fields in declaration order.
		/// </summary>
		public override int GetHashCode() { 
			unchecked {
				int hash = 13;
				hash = hash * 7 + this.id.GetHashCode();
				hash = hash * 7 + this.type.GetHashCode();
				hash = hash * 7 + this.radius.GetHashCode();
				hash = hash * 7 + this.distance.GetHashCode();
				hash = hash * 7 + this.flags.GetHashCode();
				hash = hash * 7 + this.count.GetHashCode();
				hash = hash * 7 + this.side.GetHashCode();
				hash = hash * 7 + this.units.GetHashCode();
				hash = hash * 7 + this.block.GetHashCode();
				hash = hash * 7 + this.sortFormula.GetHashCode();
				return hash;
			}
		}
		public Influence Copy() {
			ServiceMessages.Message t0 = ServiceMessages.Message.Create("Influence");
			this.Serialize(t0);
			Influence r = new Influence();
			uint offset = 0;
			r.ParseFromMessage(t0, ref offset);
			return r;
		}
	}
	/// <summary>
	/// Four display strings, icon, text, text_parameters and text_tooltip, with no nested objects
	/// or lists.
	/// </summary>
	public class UnitPowerVisualStat : ServiceMessages.IMessage {
		public string icon = string.Empty;
		public string text = string.Empty;
		public string text_parameters = string.Empty;
		public string text_tooltip = string.Empty;
		public UnitPowerVisualStat() {
		}
		/// <summary>
		/// One element per string, in declaration order, matched by ParseFromMessage.
		/// </summary>
		public void Serialize(ServiceMessages.Message message) {
			message.Add(this.icon);
			message.Add(this.text);
			message.Add(this.text_parameters);
			message.Add(this.text_tooltip);
		}
		public void ParseFromMessage(ServiceMessages.Message message) {
			uint offset = 0;
			this.ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			this.icon = message.GetString(offset++);
			this.text = message.GetString(offset++);
			this.text_parameters = message.GetString(offset++);
			this.text_tooltip = message.GetString(offset++);
		}
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("icon", this.icon);
			dbObject.Set("text", this.text);
			dbObject.Set("text_parameters", this.text_parameters);
			dbObject.Set("text_tooltip", this.text_tooltip);
			return dbObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.icon = dbObject.GetString("icon", string.Empty);
			this.text = dbObject.GetString("text", string.Empty);
			this.text_parameters = dbObject.GetString("text_parameters", string.Empty);
			this.text_tooltip = dbObject.GetString("text_tooltip", string.Empty);
		}
		/// <summary>
		/// Keys are the prefix plus each field name, after the '!' marker.
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix = "") {
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "icon", icon);
			_dict.Add(_prefix + "text", text);
			_dict.Add(_prefix + "text_parameters", text_parameters);
			_dict.Add(_prefix + "text_tooltip", text_tooltip);
		}
		/// <summary>
		/// Once the marker is found all four keys must exist, or the indexer throws.
		/// </summary>
		public static UnitPowerVisualStat DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix = "") {
			if(!_dict.ContainsKey(_prefix + "!")) {
				return null;
			}
			UnitPowerVisualStat msg = new UnitPowerVisualStat();
			msg.icon = _dict[_prefix + "icon"];
			msg.text = _dict[_prefix + "text"];
			msg.text_parameters = _dict[_prefix + "text_parameters"];
			msg.text_tooltip = _dict[_prefix + "text_tooltip"];
			return msg;
		}
		/// <summary>
		/// Ordinal comparison of all four strings in declaration order.
		/// </summary>
		public override bool Equals(object other) {
			UnitPowerVisualStat o = other as UnitPowerVisualStat;
			if(o == null) {
				return false;
			}
			return this.icon.Equals(o.icon) && 
				this.text.Equals(o.text) && 
				this.text_parameters.Equals(o.text_parameters) && 
				this.text_tooltip.Equals(o.text_tooltip);
		}
		public override int GetHashCode() { 
			unchecked {
				int hash = 13;
				hash = hash * 7 + this.icon.GetHashCode();
				hash = hash * 7 + this.text.GetHashCode();
				hash = hash * 7 + this.text_parameters.GetHashCode();
				hash = hash * 7 + this.text_tooltip.GetHashCode();
				return hash;
			}
		}
		/// <summary>
		/// Round-trips through a message created with this type's name, yielding a separate object
		/// with the same four strings.
		/// </summary>
		public UnitPowerVisualStat Copy() {
			ServiceMessages.Message t0 = ServiceMessages.Message.Create("UnitPowerVisualStat");
			this.Serialize(t0);
			UnitPowerVisualStat r = new UnitPowerVisualStat();
			uint offset = 0;
			r.ParseFromMessage(t0, ref offset);
			return r;
		}
	}
}
