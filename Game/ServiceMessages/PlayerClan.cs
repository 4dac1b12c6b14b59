/*
 * Holds a player's clan membership as four fields, with the role as a Credentials value, and moves
 * them through a positional Message, a DatabaseObject and a prefixed string dictionary. The role
 * is written as its int value in every form and cast back when read. ParseFromMessage consumes
 * exactly four entries, which lets the record sit inside a larger message. Copy works by a Message
 * round trip, and Equals and GetHashCode cover all four fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
	/// <summary>
	/// The clan a player belongs to, as carried in the public profile: its id, name, banner and the
	/// player's role in it.
	/// </summary>
	[DebuggerDisplay("{name} ({id}) {credentials}")]
	public class PlayerClan : IMessage {
		//messagepack:0
		public string id = @"";

		//messagepack:1
		public string name = @"";

		//messagepack:2
		public string banner = @"";

		//messagepack:3
		public Model.Clans.Credentials credentials;

		public PlayerClan()
		{
		}

		/// <summary>
		/// Four entries: id, name, banner, then the role as its int value.
		/// </summary>
		public void Serialize( Message message) {
			message.Add(this.id);
			message.Add(this.name);
			message.Add(this.banner);
			message.Add((int)this.credentials);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			// Reads from the offset it is given and leaves it four entries further on, the same
			// number Serialize writes.
			this.id = message.GetString(offset++);
			this.name = message.GetString(offset++);
			this.banner = message.GetString(offset++);
			this.credentials = (Model.Clans.Credentials)message.GetInt(offset++);
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set ("id", this.id);
			dbObject.Set ("name", this.name);
			dbObject.Set ("banner", this.banner);
			dbObject.Set ("credentials", (int)this.credentials);
			return dbObject;
		}

		/// <summary>
		/// A missing role loads as value 0 of Credentials, NOT_MEMBER.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.id = dbObject.GetString ("id", String.Empty);
			this.name = dbObject.GetString ("name", String.Empty);
			this.banner = dbObject.GetString ("banner", String.Empty);
			this.credentials = (Model.Clans.Credentials)dbObject.GetInt ("credentials", 0);
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// The marker entry tells DeserializeFromStrDictionary that a PlayerClan is present
			// under this prefix; without it, the reader returns null.
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "name", this.name);
			_dict.Add(_prefix + "banner", this.banner);
			_dict.Add(_prefix + "credentials", ((int)this.credentials).ToString());
		}

		public static PlayerClan DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			PlayerClan _obj = new PlayerClan();
			// Each field is read through the indexer, so a missing key throws
			// KeyNotFoundException, and a non-numeric role makes int.Parse throw.
			_obj.id = _dict[_prefix + "id"];
			_obj.name = _dict[_prefix + "name"];
			_obj.banner = _dict[_prefix + "banner"];
			_obj.credentials = (Model.Clans.Credentials)int.Parse(_dict[_prefix + "credentials"]);
			return _obj;
		}

		public override bool Equals(System.Object other) {
			PlayerClan other_ = other as PlayerClan;
			if(other_ == null)
				return false;

			// The role takes part in equality, so the same clan seen with a different role
			// compares unequal.
			return this.id.Equals(other_.id)&&this.name.Equals(other_.name)&&this.banner.Equals(other_.banner)&&this.credentials.Equals(other_.credentials);
		}

		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				// Starts from 13 and, for each field, multiplies by 7 before adding that field's
				// hash, taking the fields in the same order Equals checks them.
				hash = (hash * 7) + this.id.GetHashCode();
				hash = (hash * 7) + this.name.GetHashCode();
				hash = (hash * 7) + this.banner.GetHashCode();
				hash = (hash * 7) + this.credentials.GetHashCode();
			}
			return hash;
		}

		public PlayerClan Copy()
		{
			// Serialize writes into a scratch message, and a fresh instance parses it from offset
			// 0. The result is a separate PlayerClan with the same four values.
			Message m = Message.Create("PlayerClan");
			Serialize(m);
			PlayerClan obj = new PlayerClan();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
