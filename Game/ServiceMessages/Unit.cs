using System;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
	/// <summary>
	/// One hero the player owns: its name, level, power level, how often it has fought and whether
	/// it is still marked new, and the skin it wears ("" for none). Model.Unit holds the rules that
	/// change it.
	/// </summary>
	[DebuggerDisplay("{name} lvl {level} pow {power_level}")]
	public class Unit : IMessage {
		//messagepack:0
		public string name = @"";

		//messagepack:1
		public int level;

		//messagepack:2
		public int power_level;

		//messagepack:3
		public int times_used;

		//messagepack:4
		public bool isNew;

		//messagepack:5
		public string skin = @"";

		public Unit()
		{
		}

		/// <summary>
		/// Six entries in fixed order: name, level, power_level, times_used, isNew, skin.
		/// </summary>
		public void Serialize( Message message) {
			message.Add(this.name);
			message.Add(this.level);
			message.Add(this.power_level);
			message.Add(this.times_used);
			message.Add(this.isNew);
			message.Add(this.skin);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Moves the offset forward by exactly six, leaving it at the next record when nested.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.name = message.GetString(offset++);
			this.level = message.GetInt(offset++);
			this.power_level = message.GetInt(offset++);
			this.times_used = message.GetInt(offset++);
			this.isNew = message.GetBoolean(offset++);
			this.skin = message.GetString(offset++);
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set ("name", this.name);
			dbObject.Set ("level", this.level);
			dbObject.Set ("power_level", this.power_level);
			dbObject.Set ("times_used", this.times_used);
			dbObject.Set ("isNew", this.isNew);
			dbObject.Set ("skin", this.skin);
			return dbObject;
		}

		/// <summary>
		/// Missing keys give an empty name and skin, zero counts and a unit that is not new.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.name = dbObject.GetString ("name", String.Empty);
			this.level = dbObject.GetInt ("level", 0);
			this.power_level = dbObject.GetInt ("power_level", 0);
			this.times_used = dbObject.GetInt ("times_used", 0);
			this.isNew = dbObject.GetBool ("isNew", false);
			this.skin = dbObject.GetString ("skin", String.Empty);
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "name", this.name);
			_dict.Add(_prefix + "level", this.level.ToString());
			_dict.Add(_prefix + "power_level", this.power_level.ToString());
			_dict.Add(_prefix + "times_used", this.times_used.ToString());
			_dict.Add(_prefix + "isNew", this.isNew.ToString());
			_dict.Add(_prefix + "skin", this.skin);
		}

		/// <summary>
		/// Returns null when the presence marker is missing, which is how null list entries
		/// round-trip.
		/// </summary>
		public static Unit DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			Unit _obj = new Unit();
			_obj.name = _dict[_prefix + "name"];
			_obj.level = int.Parse(_dict[_prefix + "level"]);
			_obj.power_level = int.Parse(_dict[_prefix + "power_level"]);
			_obj.times_used = int.Parse(_dict[_prefix + "times_used"]);
			_obj.isNew = bool.Parse(_dict[_prefix + "isNew"]);
			_obj.skin = _dict[_prefix + "skin"];
			return _obj;
		}

		public override bool Equals(System.Object other) {
			Unit other_ = other as Unit;
			if(other_ == null)
				return false;

			return this.name.Equals(other_.name)&&this.level.Equals(other_.level)&&this.power_level.Equals(other_.power_level)&&this.times_used.Equals(other_.times_used)&&this.isNew.Equals(other_.isNew)&&this.skin.Equals(other_.skin);
		}

		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				hash = (hash * 7) + this.name.GetHashCode();
				hash = (hash * 7) + this.level.GetHashCode();
				hash = (hash * 7) + this.power_level.GetHashCode();
				hash = (hash * 7) + this.times_used.GetHashCode();
				hash = (hash * 7) + this.isNew.GetHashCode();
				hash = (hash * 7) + this.skin.GetHashCode();
			}
			return hash;
		}

		/// <summary>
		/// Copies through a Message round trip, so the source and copy share no state.
		/// </summary>
		public Unit Copy()
		{
			Message m = Message.Create("Unit");
			Serialize(m);
			Unit obj = new Unit();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
