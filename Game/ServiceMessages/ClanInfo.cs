/*
 * Describes a clan as nine fixed fields and moves them through a positional Message, a
 * DatabaseObject and a prefixed string dictionary, with access carried as its int value in all
 * three. ParseFromMessage reads exactly the nine entries Serialize writes, so a ClanInfo can sit
 * inside a longer message, as ClanInfoList places it. Copy, Equals and GetHashCode all work over
 * the same nine fields, so adding a field means touching every method here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
	/// <summary>
	/// What a clan shows of itself: id, name, description, banner, country flag, who may join,
	/// how many members it holds and may hold, and its trophy points.
	/// </summary>
	[DebuggerDisplay("{name} ({id}) {currentCapacity}/{maxCapacity}")]
	public class ClanInfo : IMessage {
		//messagepack:0
		public string id = @"";

		//messagepack:1
		public string name = @"";

		//messagepack:2
		public string desc = @"";

		//messagepack:3
		public string banner = @"";

		//messagepack:4
		public string countryflag = @"";

		//messagepack:5
		public Model.Clans.Access access;

		//messagepack:6
		public int maxCapacity;

		//messagepack:7
		public int currentCapacity;

		//messagepack:8
		public int points;

		public ClanInfo()
		{
		}

		/// <summary>
		/// Nine entries in fixed order; access goes as its int value.
		/// </summary>
		public void Serialize( Message message) {
			message.Add(this.id);
			message.Add(this.name);
			message.Add(this.desc);
			message.Add(this.banner);
			message.Add(this.countryflag);
			// The enum goes as an int, so the message holds only plain kinds; ParseFromMessage
			// casts the same int back to Access.
			message.Add((int)this.access);
			message.Add(this.maxCapacity);
			message.Add(this.currentCapacity);
			message.Add(this.points);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Moves the offset forward by exactly nine, leaving it at the next record when nested.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);
			this.name = message.GetString(offset++);
			this.desc = message.GetString(offset++);
			this.banner = message.GetString(offset++);
			this.countryflag = message.GetString(offset++);
			// The cast accepts any int, so a number with no named Access member is kept as it is
			// rather than rejected.
			this.access = (Model.Clans.Access)message.GetInt(offset++);
			this.maxCapacity = message.GetInt(offset++);
			this.currentCapacity = message.GetInt(offset++);
			this.points = message.GetInt(offset++);
		}

		public DatabaseObject ToDatabaseObject()
		{
			// The keys match the field names, and FromDatabaseObject reads them back under the
			// same names, with defaults for any that are absent.
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set ("id", this.id);
			dbObject.Set ("name", this.name);
			dbObject.Set ("desc", this.desc);
			dbObject.Set ("banner", this.banner);
			dbObject.Set ("countryflag", this.countryflag);
			dbObject.Set ("access", (int)this.access);
			dbObject.Set ("maxCapacity", this.maxCapacity);
			dbObject.Set ("currentCapacity", this.currentCapacity);
			dbObject.Set ("points", this.points);
			return dbObject;
		}

		/// <summary>
		/// Missing strings load empty, missing numbers as 0 and a missing access as PUBLIC.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.id = dbObject.GetString ("id", String.Empty);
			this.name = dbObject.GetString ("name", String.Empty);
			this.desc = dbObject.GetString ("desc", String.Empty);
			this.banner = dbObject.GetString ("banner", String.Empty);
			this.countryflag = dbObject.GetString ("countryflag", String.Empty);
			this.access = (Model.Clans.Access)dbObject.GetInt ("access", 0);
			this.maxCapacity = dbObject.GetInt ("maxCapacity", 0);
			this.currentCapacity = dbObject.GetInt ("currentCapacity", 0);
			this.points = dbObject.GetInt ("points", 0);
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "name", this.name);
			_dict.Add(_prefix + "desc", this.desc);
			_dict.Add(_prefix + "banner", this.banner);
			_dict.Add(_prefix + "countryflag", this.countryflag);
			_dict.Add(_prefix + "access", ((int)this.access).ToString());
			_dict.Add(_prefix + "maxCapacity", this.maxCapacity.ToString());
			_dict.Add(_prefix + "currentCapacity", this.currentCapacity.ToString());
			_dict.Add(_prefix + "points", this.points.ToString());
		}

		public static ClanInfo DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			ClanInfo _obj = new ClanInfo();
			// Each key is read through the indexer, so a dictionary that has the marker but lacks
			// a field throws KeyNotFoundException, and int.Parse throws on non-numeric text.
			_obj.id = _dict[_prefix + "id"];
			_obj.name = _dict[_prefix + "name"];
			_obj.desc = _dict[_prefix + "desc"];
			_obj.banner = _dict[_prefix + "banner"];
			_obj.countryflag = _dict[_prefix + "countryflag"];
			_obj.access = (Model.Clans.Access)int.Parse(_dict[_prefix + "access"]);
			_obj.maxCapacity = int.Parse(_dict[_prefix + "maxCapacity"]);
			_obj.currentCapacity = int.Parse(_dict[_prefix + "currentCapacity"]);
			_obj.points = int.Parse(_dict[_prefix + "points"]);
			return _obj;
		}

		public override bool Equals(System.Object other) {
			ClanInfo other_ = other as ClanInfo;
			if(other_ == null)
				return false;

			// All nine fields must match, so two records of the same clan that differ in points or
			// member count are unequal.
			return this.id.Equals(other_.id)&&this.name.Equals(other_.name)&&this.desc.Equals(other_.desc)&&this.banner.Equals(other_.banner)&&this.countryflag.Equals(other_.countryflag)&&this.access.Equals(other_.access)&&this.maxCapacity.Equals(other_.maxCapacity)&&this.currentCapacity.Equals(other_.currentCapacity)&&this.points.Equals(other_.points);
		}

		public override int GetHashCode() {
			// Each step multiplies the running value by 7 before adding the next field's hash, so
			// the order of the fields matters. The unchecked block lets the product wrap instead
			// of throwing.
			int hash = 13;
			unchecked {
				hash = (hash * 7) + this.id.GetHashCode();
				hash = (hash * 7) + this.name.GetHashCode();
				hash = (hash * 7) + this.desc.GetHashCode();
				hash = (hash * 7) + this.banner.GetHashCode();
				hash = (hash * 7) + this.countryflag.GetHashCode();
				hash = (hash * 7) + this.access.GetHashCode();
				hash = (hash * 7) + this.maxCapacity.GetHashCode();
				hash = (hash * 7) + this.currentCapacity.GetHashCode();
				hash = (hash * 7) + this.points.GetHashCode();
			}
			return hash;
		}

		public ClanInfo Copy()
		{
			// The message serves only as a buffer: Serialize fills it, and a fresh instance parses
			// it from offset 0. The result is a separate ClanInfo whose fields equal this one's,
			// field by field.
			Message m = Message.Create("ClanInfo");
			Serialize(m);
			ClanInfo obj = new ClanInfo();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
