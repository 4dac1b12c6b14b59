/*
 * Holds the settings of one unit power: an id, two optional Influence objects, four timing floats,
 * a trigger string, a cost, several lists, an optional chained UnitPower, level values and visual
 * stats. It converts that state to and from three forms: a positional Message, a DatabaseObject
 * tree and a flat string dictionary with prefixed keys. Each form recurses into the nested objects
 * with the same method pair, so every nested type must follow the same layout rules. Serialize and
 * ParseFromMessage read and write by position rather than by key, so their field order must match
 * exactly. Copy reuses that message round trip to build a deep copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Common;
using InGame.Utils;
using Persistence;
using ServiceMessages;

namespace Messages
{
	[System.Diagnostics.DebuggerDisplay("{id}")]
	public class UnitPower : IMessage
	{
		/// <summary>
		/// Defaults to empty rather than null because Equals and GetHashCode call id.Equals and
		/// id.GetHashCode directly; trigger relies on the same rule.
		/// </summary>
		public string id = string.Empty;
		public Influence influence;
		public ActionType action;
		public Influence projectile_influence;
		public float charge;
		public float recover;
		public float cooldown;
		public float noReturn;
		public string trigger = string.Empty;
		public int cost;
		/// <summary>
		/// The lists start non-null. ToDatabaseObject, SerializeIntoStrDictionary, Equals and
		/// GetHashCode call members on them without null checks. Serialize and ParseFromMessage are
		/// the only methods that handle a null list.
		/// </summary>
		public List<string> parameters = new List<string>();
		public List<UnitDescription> unitParameter = new List<UnitDescription>();
		/// <summary>
		/// Every conversion method recurses into this field, so a chain of powers is processed down
		/// to the first null link.
		/// </summary>
		public UnitPower chainPower;
		public List<float> levels = new List<float>();
		public List<UnitPowerVisualStat> visualStats = new List<UnitPowerVisualStat>();

		/// <summary>
		/// Appends values in a fixed order. Each optional object is preceded by a bool presence
		/// flag, and each list is preceded by its count. For example, parameters ["a","b"] is
		/// written as 2, "a", "b". Nested objects append their own values in the same message at
		/// the point where they occur.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add(this.id);
			if (this.influence != null) {
				message.Add(true);
				this.influence.Serialize(message);
			}
			else {
				message.Add(false);
			}
			message.Add((int)this.action);
			if (this.projectile_influence != null) {
				message.Add(true);
				this.projectile_influence.Serialize(message);
			}
			else {
				message.Add(false);
			}
			message.Add(this.charge);
			message.Add(this.recover);
			message.Add(this.cooldown);
			message.Add(this.noReturn);
			message.Add(this.trigger);
			message.Add(this.cost);
			// A null list is written as count 0, so reading it back gives an empty list, not null.
			message.Add(this.parameters == null ? 0 : this.parameters.Count());
			if (this.parameters != null) {
				foreach (string _item1 in this.parameters) {
					message.Add(_item1);
				}
			}
			message.Add(this.unitParameter == null ? 0 : this.unitParameter.Count());
			if (this.unitParameter != null) {
				foreach (UnitDescription _item2 in this.unitParameter) {
					_item2.Serialize(message);
				}
			}
			if (this.chainPower != null) {
				message.Add(true);
				this.chainPower.Serialize(message);
			}
			else {
				message.Add(false);
			}
			message.Add(this.levels == null ? 0 : this.levels.Count());
			if (this.levels != null) {
				foreach (float _item3 in this.levels) {
					message.Add(_item3);
				}
			}
			message.Add(this.visualStats == null ? 0 : this.visualStats.Count());
			if (this.visualStats != null) {
				foreach (UnitPowerVisualStat _item4 in this.visualStats) {
					_item4.Serialize(message);
				}
			}
		}

		/// <summary>
		/// Starts at offset 0, so this works only when the message begins with this object; the
		/// final offset is discarded.
		/// </summary>
		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Reads from offset and leaves it just past this object, so a caller can parse several
		/// objects from one message in sequence. Existing nested objects and list items are reused
		/// and overwritten, and a nested object the message lacks becomes null.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			// Each read advances offset by one slot, and nested parses advance it by however many
			// slots they use. The sequence must mirror Serialize step for step, or every later
			// field is read from the wrong slot.
			this.id = message.GetString(offset++);
			if (message.GetBoolean(offset++))
			{
				if (this.influence == null) {
					this.influence = new Influence();
				}
				this.influence.ParseFromMessage(message, ref offset);
			}
			else {
				this.influence = null;
			}
			// The int is cast to ActionType without a range check, so an undefined number is
			// stored as-is.
			this.action = (Common.ActionType)message.GetInt(offset++);
			if (message.GetBoolean(offset++))
			{
				if (this.projectile_influence == null) {
					this.projectile_influence = new Influence();
				}
				this.projectile_influence.ParseFromMessage(message, ref offset);
			}
			else {
				this.projectile_influence = null;
			}
			this.charge = message.GetFloat(offset++);
			this.recover = message.GetFloat(offset++);
			this.cooldown = message.GetFloat(offset++);
			this.noReturn = message.GetFloat(offset++);
			this.trigger = message.GetString(offset++);
			this.cost = message.GetInt(offset++);
			// The count is read before the items, as Serialize wrote it.
			int _parameters_length = message.GetInt(offset++);
			if (this.parameters == null)
			{
				this.parameters = new List<string>();
			}
			else
			{
				this.parameters.Clear();
			}
			// The loop compares uint with int, which C# does as long, so a negative count reads no
			// items instead of wrapping to a huge count.
			for (uint _parameters_idx = 0; _parameters_idx < _parameters_length; ++_parameters_idx)
			{
				// The list was just cleared, so Count equals the index on every pass and each
				// string is appended through Add.
				if(this.parameters.Count > _parameters_idx) {
					this.parameters[((int)_parameters_idx)] = message.GetString(offset++);
				}
				else {
					this.parameters.Add(message.GetString(offset++));
				}
			}
			int _unitParameter_length = message.GetInt(offset++);
			if (this.unitParameter == null)
			{
				this.unitParameter = new List<UnitDescription>();
			}
			else
			{
				this.unitParameter.Clear();
			}
			// Since unitParameter was cleared above, each element is a new UnitDescription that
			// parses its own slots and moves the shared offset.
			for (uint _unitParameter_idx = 0; _unitParameter_idx < _unitParameter_length; ++_unitParameter_idx)
			{
				UnitDescription _unitParameter_item;
				if(this.unitParameter.Count > _unitParameter_idx) {
					_unitParameter_item = this.unitParameter[(int)_unitParameter_idx];
				}
				else {
					_unitParameter_item = new UnitDescription();
					this.unitParameter.Add(_unitParameter_item);
				}
				_unitParameter_item.ParseFromMessage(message, ref offset);
			}
			// A false flag drops any existing chained power; a true flag parses recursively from
			// the current offset.
			if (message.GetBoolean(offset++))
			{
				if (this.chainPower == null) {
					this.chainPower = new UnitPower();
				}
				this.chainPower.ParseFromMessage(message, ref offset);
			}
			else {
				this.chainPower = null;
			}
			int _levels_length = message.GetInt(offset++);
			if (this.levels == null)
			{
				this.levels = new List<float>();
			}
			else
			{
				this.levels.Clear();
			}
			for (uint _levels_idx = 0; _levels_idx < _levels_length; ++_levels_idx)
			{
				if(this.levels.Count > _levels_idx) {
					this.levels[((int)_levels_idx)] = message.GetFloat(offset++);
				}
				else {
					this.levels.Add(message.GetFloat(offset++));
				}
			}
			int _visualStats_length = message.GetInt(offset++);
			if (this.visualStats == null)
			{
				this.visualStats = new List<UnitPowerVisualStat>();
			}
			else
			{
				this.visualStats.Clear();
			}
			for (uint _visualStats_idx = 0; _visualStats_idx < _visualStats_length; ++_visualStats_idx)
			{
				UnitPowerVisualStat _visualStats_item;
				if(this.visualStats.Count > _visualStats_idx) {
					_visualStats_item = this.visualStats[(int)_visualStats_idx];
				}
				else {
					_visualStats_item = new UnitPowerVisualStat();
					this.visualStats.Add(_visualStats_item);
				}
				_visualStats_item.ParseFromMessage(message, ref offset);
			}
		}

		/// <summary>
		/// Each nested object also gets an explicit "_is_null" flag, which lets FromDatabaseObject
		/// tell a stored null apart from a key that is simply missing. Lists become DatabaseArrays
		/// of values or of sub-objects.
		/// </summary>
		public DatabaseObject ToDatabaseObject() {
			DatabaseObject root = new DatabaseObject();
			root.Set("id", this.id);
			root.Set("influence_is_null", this.influence == null);
			if (this.influence != null) {
				root.Set("influence", this.influence.ToDatabaseObject());
			}
			root.Set("action", (int)this.action);
			root.Set("projectile_influence_is_null", this.projectile_influence == null);
			if (this.projectile_influence != null) {
				root.Set("projectile_influence", this.projectile_influence.ToDatabaseObject());
			}
			root.Set("charge", this.charge);
			root.Set("recover", this.recover);
			root.Set("cooldown", this.cooldown);
			root.Set("noReturn", this.noReturn);
			root.Set("trigger", this.trigger);
			root.Set("cost", this.cost);
			DatabaseArray _parameters = new DatabaseArray();
			this.parameters.ForEach(o => _parameters.Add(o));
			root.Set("parameters", _parameters);
			DatabaseArray _unitParameter = new DatabaseArray();
			this.unitParameter.ForEach(o => _unitParameter.Add(o.ToDatabaseObject()));
			root.Set("unitParameter", _unitParameter);
			root.Set("chainPower_is_null", this.chainPower == null);
			if (this.chainPower != null) {
				root.Set("chainPower", this.chainPower.ToDatabaseObject());
			}
			DatabaseArray _levels = new DatabaseArray();
			this.levels.ForEach(o => _levels.Add(o));
			root.Set("levels", _levels);
			DatabaseArray _visualStats = new DatabaseArray();
			this.visualStats.ForEach(o => _visualStats.Add(o.ToDatabaseObject()));
			root.Set("visualStats", _visualStats);
			return root;
		}

		/// <summary>
		/// Updates this instance in place rather than replacing it. Missing scalar keys fall back
		/// to empty string or 0. A nested object with no null flag and no stored key keeps its
		/// current value. A list is replaced only when its array is present, so a record without
		/// "levels" leaves the existing levels untouched.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject) {
			this.id = dbObject.GetString("id", string.Empty);
			// GetBool returns a nullable value, and a missing flag is treated as false, which
			// moves on to the Contains check.
			if (dbObject.GetBool("influence_is_null") ?? false) {
				if (this.influence != null) {
					this.influence = null;
				}
			}
			else if (dbObject.Contains("influence")) {
				if (this.influence == null) {
					this.influence = new Influence();
				}
				this.influence.FromDatabaseObject(dbObject.GetObject("influence"));
			}
			this.action = (Common.ActionType)dbObject.GetInt("action", 0);
			if (dbObject.GetBool("projectile_influence_is_null") ?? false) {
				if (this.projectile_influence != null) {
					this.projectile_influence = null;
				}
			}
			else if (dbObject.Contains("projectile_influence")) {
				if (this.projectile_influence == null) {
					this.projectile_influence = new Influence();
				}
				this.projectile_influence.FromDatabaseObject(dbObject.GetObject("projectile_influence"));
			}
			this.charge = dbObject.GetFloat("charge", 0);
			this.recover = dbObject.GetFloat("recover", 0);
			this.cooldown = dbObject.GetFloat("cooldown", 0);
			this.noReturn = dbObject.GetFloat("noReturn", 0);
			this.trigger = dbObject.GetString("trigger", string.Empty);
			this.cost = dbObject.GetInt("cost", 0);
			// A stored list replaces the object's list.
			DatabaseArray _parameters_arr = dbObject.GetArray("parameters");
			if (_parameters_arr != null) {
				this.parameters.Clear();
				for (int i = 0; i < _parameters_arr.Count(); i++) {
					this.parameters.Add(_parameters_arr.GetString(i));
				}
			}
			DatabaseArray _unitParameter_arr = dbObject.GetArray("unitParameter");
			if (_unitParameter_arr != null) {
				this.unitParameter.Clear();
				for (int i = 0; i < _unitParameter_arr.Count(); i++) {
					// A fresh item is made for each stored entry, so no previous element state
					// carries over.
					var _unitParameter_item = new UnitDescription();
					_unitParameter_item.FromDatabaseObject(_unitParameter_arr.GetObject(i));
					this.unitParameter.Add(_unitParameter_item);
				}
			}
			if (dbObject.GetBool("chainPower_is_null") ?? false) {
				if (this.chainPower != null) {
					this.chainPower = null;
				}
			}
			else if (dbObject.Contains("chainPower")) {
				if (this.chainPower == null) {
					this.chainPower = new UnitPower();
				}
				this.chainPower.FromDatabaseObject(dbObject.GetObject("chainPower"));
			}
			DatabaseArray _levels_arr = dbObject.GetArray("levels");
			if (_levels_arr != null) {
				this.levels.Clear();
				for (int i = 0; i < _levels_arr.Count(); i++) {
					this.levels.Add(_levels_arr.GetFloat(i));
				}
			}
			DatabaseArray _visualStats_arr = dbObject.GetArray("visualStats");
			if (_visualStats_arr != null) {
				this.visualStats.Clear();
				for (int i = 0; i < _visualStats_arr.Count(); i++) {
					var _visualStats_item = new UnitPowerVisualStat();
					_visualStats_item.FromDatabaseObject(_visualStats_arr.GetObject(i));
					this.visualStats.Add(_visualStats_item);
				}
			}
		}


		/// <summary>
		/// Every key starts with _prefix. The "!" key marks that an object exists, nested objects
		/// use "name." prefixes, and lists use "name@n" for the count and "name@i" for item i. For
		/// example, a chained power's cooldown lands under "chainPower.cooldown". Dictionary.Add
		/// throws on a duplicate key, so each prefix can be written only once per dictionary.
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
			// DeserializeFromStrDictionary checks only this marker to decide whether an object
			// exists at this prefix.
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			// A null nested object writes no keys, so its "!" marker is absent and reading it back
			// gives null.
			if (this.influence != null) {
				this.influence.SerializeIntoStrDictionary(_dict, _prefix + "influence" + ".");
			}
			_dict.Add(_prefix + "action", ((int)this.action).ToString());
			if (this.projectile_influence != null) {
				this.projectile_influence.SerializeIntoStrDictionary(_dict, _prefix + "projectile_influence" + ".");
			}
			// The "R" format with invariant culture makes the text parse back to the same float
			// value on any locale.
			_dict.Add(_prefix + "charge", this.charge.ToString("R", CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "recover", this.recover.ToString("R", CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "cooldown", this.cooldown.ToString("R", CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "noReturn", this.noReturn.ToString("R", CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "trigger", this.trigger);
			_dict.Add(_prefix + "cost", this.cost.ToString());

			_dict.Add(_prefix + "parameters@n", this.parameters.Count.ToString());
			for (int _idx = 0; _idx < this.parameters.Count; _idx++) {
				_dict.Add(_prefix + "parameters@" + _idx, this.parameters[_idx]);
			}

			_dict.Add(_prefix + "unitParameter@n", this.unitParameter.Count.ToString());
			for (int _idx = 0; _idx < this.unitParameter.Count; _idx++) {
				UnitDescription _val = this.unitParameter[_idx];
				// A null item still counts in "@n" but writes no keys, so the reader still looks
				// up that index's prefix.
				if (_val != null) {
					_val.SerializeIntoStrDictionary(_dict, _prefix + "unitParameter@" + _idx + ".");
				}
			}

			if (this.chainPower != null) {
				this.chainPower.SerializeIntoStrDictionary(_dict, _prefix + "chainPower" + ".");
			}

			// Levels are stored as a single value rather than as "@" keys. The reader splits this
			// value on ';' and skips empty pieces.
			_dict.Add(_prefix + "levels", TextUtils.FormatConvert(this.levels, v => v.ToString("R", CultureInfo.InvariantCulture), string.Empty, string.Empty, ";", null));

			_dict.Add(_prefix + "visualStats@n", this.visualStats.Count.ToString());
			for (int _idx = 0; _idx < this.visualStats.Count; _idx++) {
				UnitPowerVisualStat _val = this.visualStats[_idx];
				if (_val != null) {
					_val.SerializeIntoStrDictionary(_dict, _prefix + "visualStats@" + _idx + ".");
				}
			}
		}

		/// <summary>
		/// Returns null when the "!" marker for this prefix is missing. Otherwise every scalar key
		/// and count key must be present, because the indexer throws KeyNotFoundException and Parse
		/// throws on malformed text.
		/// </summary>
		public static UnitPower DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
			if (!_dict.ContainsKey(_prefix + "!")) {
				return null;
			}
			var result = new UnitPower();
			// Lists are rebuilt from new instances here, so the result shares nothing with the
			// dictionary except the strings.
			result.id = _dict[_prefix + "id"];
			result.influence = Influence.DeserializeFromStrDictionary(_dict, _prefix + "influence" + ".");
			result.action = (Common.ActionType)Int32.Parse(_dict[_prefix + "action"]);
			result.projectile_influence = Influence.DeserializeFromStrDictionary(_dict, _prefix + "projectile_influence" + ".");
			result.charge = Single.Parse(_dict[_prefix + "charge"], CultureInfo.InvariantCulture);
			result.recover = Single.Parse(_dict[_prefix + "recover"], CultureInfo.InvariantCulture);
			result.cooldown = Single.Parse(_dict[_prefix + "cooldown"], CultureInfo.InvariantCulture);
			result.noReturn = Single.Parse(_dict[_prefix + "noReturn"], CultureInfo.InvariantCulture);
			result.trigger = _dict[_prefix + "trigger"];
			result.cost = Int32.Parse(_dict[_prefix + "cost"]);

			int parameters_count = Int32.Parse(_dict[_prefix + "parameters@n"]);
			result.parameters = new List<string>();
			for (int _idx = 0; _idx < parameters_count; _idx++) {
				result.parameters.Add(_dict[_prefix + "parameters@" + _idx]);
			}

			int unitParameter_count = Int32.Parse(_dict[_prefix + "unitParameter@n"]);
			result.unitParameter = new List<UnitDescription>();
			for (int _idx = 0; _idx < unitParameter_count; _idx++) {
				result.unitParameter.Add(UnitDescription.DeserializeFromStrDictionary(_dict, _prefix + "unitParameter@" + _idx + "."));
			}

			// This recursive call returns null when no "chainPower.!" marker exists, which matches
			// a null chainPower on the writer side.
			result.chainPower = DeserializeFromStrDictionary(_dict, _prefix + "chainPower" + ".");
			// Empty pieces are dropped, so an empty string gives an empty list. Values are parsed
			// with invariant culture to match the "R" formatting.
			result.levels = _dict[_prefix + "levels"].Split(';').Where(v => !string.IsNullOrEmpty(v)).Select(v => Single.Parse(v, CultureInfo.InvariantCulture)).ToList();

			int visualStats_count = Int32.Parse(_dict[_prefix + "visualStats@n"]);
			result.visualStats = new List<UnitPowerVisualStat>();
			for (int _idx = 0; _idx < visualStats_count; _idx++) {
				result.visualStats.Add(UnitPowerVisualStat.DeserializeFromStrDictionary(_dict, _prefix + "visualStats@" + _idx + "."));
			}

			return result;
		}

		/// <summary>
		/// Compares field by field. Two null nested objects count as equal, and lists must have the
		/// same elements in the same order, each compared with its own Equals. Float Equals treats
		/// NaN as equal to NaN, unlike ==.
		/// </summary>
		public override bool Equals(System.Object other)
		{
			UnitPower that = other as UnitPower;
			if (that == null) {
				return false;
			}
			return
				(this.id.Equals(that.id)) &&
				((this.influence == null) ? (that.influence == null) : (this.influence.Equals(that.influence))) &&
				(((System.Enum)this.action).Equals((System.Enum)that.action)) &&
				((this.projectile_influence == null) ? (that.projectile_influence == null) : (this.projectile_influence.Equals(that.projectile_influence))) &&
				(this.charge.Equals(that.charge)) &&
				(this.recover.Equals(that.recover)) &&
				(this.cooldown.Equals(that.cooldown)) &&
				(this.noReturn.Equals(that.noReturn)) &&
				(this.trigger.Equals(that.trigger)) &&
				(this.cost.Equals(that.cost)) &&
				(this.parameters.SequenceEqual(that.parameters)) &&
				(this.unitParameter.SequenceEqual(that.unitParameter)) &&
				((this.chainPower == null) ? (that.chainPower == null) : (this.chainPower.Equals(that.chainPower))) &&
				(this.levels.SequenceEqual(that.levels)) &&
				(this.visualStats.SequenceEqual(that.visualStats));
		}

		/// <summary>
		/// Starts at 13, then multiplies by 7 and adds each field's hash, in the same field order
		/// Equals uses. A null nested object adds 0. Overflow wraps in the default unchecked
		/// context and does not throw.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + this.id.GetHashCode();
			hash = (hash * 7) + (this.influence == null ? 0 : this.influence.GetHashCode());
			hash = (hash * 7) + ((System.Enum)this.action).GetHashCode();
			hash = (hash * 7) + (this.projectile_influence == null ? 0 : this.projectile_influence.GetHashCode());
			hash = (hash * 7) + this.charge.GetHashCode();
			hash = (hash * 7) + this.recover.GetHashCode();
			hash = (hash * 7) + this.cooldown.GetHashCode();
			hash = (hash * 7) + this.noReturn.GetHashCode();
			hash = (hash * 7) + this.trigger.GetHashCode();
			hash = (hash * 7) + this.cost.GetHashCode();
			hash = (hash * 7) + this.parameters.ItemsHash();
			hash = (hash * 7) + this.unitParameter.ItemsHash();
			hash = (hash * 7) + (this.chainPower == null ? 0 : this.chainPower.GetHashCode());
			hash = (hash * 7) + this.levels.ItemsHash();
			hash = (hash * 7) + this.visualStats.ItemsHash();
			return hash;
		}

		/// <summary>
		/// Makes a deep copy by serializing into a temporary message and parsing it into a new
		/// instance. The new instance has no objects to reuse, so every nested object and list in
		/// the result is newly built.
		/// </summary>
		public UnitPower Copy() {
			Message _msg = Message.Create("UnitPower");
			this.Serialize(_msg);
			UnitPower result = new UnitPower();
			uint _offset = 0;
			result.ParseFromMessage(_msg, ref _offset);
			return result;
		}
	}
}
