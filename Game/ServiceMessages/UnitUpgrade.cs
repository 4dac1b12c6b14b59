using System;
using System.Collections.Generic;
using System.Diagnostics;
using Common;
using Persistence;

namespace ServiceMessages
{
	/// <summary>
	/// The hero upgrade under way: which unit, which upgrade row it pays for, and when it started.
	/// The upgrade ends once the row's time has passed since started.
	/// </summary>
	[DebuggerDisplay("{unit} {upgrade_id} @ {started}")]
	public class UnitUpgrade : IMessage {
		//messagepack:0
		public string unit = @"";

		//messagepack:1
		public string upgrade_id = @"";

		//messagepack:2
		public DateTime started = DateTime.UtcNow;

		public UnitUpgrade()
		{
		}

		/// <summary>
		/// Three entries: unit, upgrade_id, then started as a StringDate string.
		/// </summary>
		public void Serialize( Message message) {
			message.Add(this.unit);
			message.Add(this.upgrade_id);
			message.Add(StringDate.String(this.started));
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.unit = message.GetString(offset++);
			this.upgrade_id = message.GetString(offset++);
			this.started = StringDate.DateTime(message.GetString(offset++));
		}

		/// <summary>
		/// The start is stored as a DateTime value, not through StringDate.
		/// </summary>
		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set ("unit", this.unit);
			dbObject.Set ("upgrade_id", this.upgrade_id);
			dbObject.Set ("started", this.started);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.unit = dbObject.GetString ("unit", String.Empty);
			this.upgrade_id = dbObject.GetString ("upgrade_id", String.Empty);
			this.started = dbObject.GetDateTime ("started", DateTime.UtcNow);
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "unit", this.unit);
			_dict.Add(_prefix + "upgrade_id", this.upgrade_id);
			_dict.Add(_prefix + "started", StringDate.String(this.started));
		}

		public static UnitUpgrade DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			UnitUpgrade _obj = new UnitUpgrade();
			_obj.unit = _dict[_prefix + "unit"];
			_obj.upgrade_id = _dict[_prefix + "upgrade_id"];
			_obj.started = StringDate.DateTime(_dict[_prefix + "started"]);
			return _obj;
		}

		public override bool Equals(System.Object other) {
			UnitUpgrade other_ = other as UnitUpgrade;
			if(other_ == null)
				return false;

			return this.unit.Equals(other_.unit)&&this.upgrade_id.Equals(other_.upgrade_id)&&this.started.Equals(other_.started);
		}

		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				hash = (hash * 7) + this.unit.GetHashCode();
				hash = (hash * 7) + this.upgrade_id.GetHashCode();
				hash = (hash * 7) + this.started.GetHashCode();
			}
			return hash;
		}

		/// <summary>
		/// Copies through a Message round trip; the start passes through its string form.
		/// </summary>
		public UnitUpgrade Copy()
		{
			Message m = Message.Create("UnitUpgrade");
			Serialize(m);
			UnitUpgrade obj = new UnitUpgrade();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
