using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Persistence;

namespace ServiceMessages
{
	/// <summary>
	/// One message in a clan inbox: its kind (msg, e.g. "Request", "Invite", "Gems"), when it was
	/// posted as seconds since the Unix epoch, who sent it, and a number some kinds carry (the gem
	/// amount of a "Gems" message).
	/// </summary>
	[DebuggerDisplay("{msg} @ {timestamp}")]
	public class ClanInboxMessage : IMessage {
		//messagepack:0
		public string msg = @"";

		//messagepack:1
		public double timestamp;

		//messagepack:2
		public PublicProfile sender;

		//messagepack:3
		public int paramInt;

		public ClanInboxMessage()
		{
		}

		/// <summary>
		/// Names this message among the ones of its kind: the sender's id and the time it was
		/// posted. An answer (ClanInboxMessageAnswerResult.key) names the message it answers by
		/// this key.
		/// </summary>
		public string Key
		{
			get { return (sender != null ? sender.id : string.Empty) + "@" + timestamp.ToString("R", CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// The key the message is stored under in the clan's inbox: its kind and its Key.
		/// </summary>
		public string DBKey
		{
			get { return msg + ":" + Key; }
		}

		/// <summary>
		/// msg, timestamp, a presence flag with the sender's fields when there is one, then paramInt.
		/// </summary>
		public void Serialize( Message message) {
			message.Add(this.msg);
			message.Add(this.timestamp);
			if(this.sender != null) {
				message.Add(true);
				this.sender.Serialize(message);
			} else {
				message.Add(false);
			}
			message.Add(this.paramInt);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// With a false flag the sender is set to null, so a reused instance keeps no earlier sender.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.msg = message.GetString(offset++);
			this.timestamp = message.GetDouble(offset++);
			if(message.GetBoolean(offset++)) {
				if(this.sender == null) {
					this.sender = new PublicProfile();
				}
				this.sender.ParseFromMessage(message, ref offset);
			} else {
				this.sender = null;
			}
			this.paramInt = message.GetInt(offset++);
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set ("msg", this.msg);
			dbObject.Set ("timestamp", this.timestamp);
			dbObject.Set ("sender_is_null", this.sender == null);
			if(this.sender != null) {
				dbObject.Set ("sender", this.sender.ToDatabaseObject());
			}
			dbObject.Set ("paramInt", this.paramInt);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.msg = dbObject.GetString ("msg", String.Empty);
			this.timestamp = dbObject.GetDouble ("timestamp", 0);
			if(dbObject.GetBool ("sender_is_null") == true) {
				this.sender = null;
			} else if(dbObject.Contains ("sender")) {
				if(this.sender == null) {
					this.sender = new PublicProfile();
				}
				this.sender.FromDatabaseObject(dbObject.GetObject("sender"));
			}
			this.paramInt = dbObject.GetInt ("paramInt", 0);
		}

		/// <summary>
		/// The timestamp is written with "R" and the invariant culture, so it parses back to the same
		/// double on any machine.
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "msg", this.msg);
			_dict.Add(_prefix + "timestamp", this.timestamp.ToString("R", CultureInfo.InvariantCulture));
			if(this.sender != null) {
				this.sender.SerializeIntoStrDictionary(_dict, _prefix + "sender.");
			}
			_dict.Add(_prefix + "paramInt", this.paramInt.ToString());
		}

		public static ClanInboxMessage DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			ClanInboxMessage _obj = new ClanInboxMessage();
			_obj.msg = _dict[_prefix + "msg"];
			_obj.timestamp = double.Parse(_dict[_prefix + "timestamp"], CultureInfo.InvariantCulture);
			_obj.sender = PublicProfile.DeserializeFromStrDictionary(_dict, _prefix + "sender.");
			_obj.paramInt = int.Parse(_dict[_prefix + "paramInt"]);
			return _obj;
		}

		/// <summary>
		/// Two messages are equal when kind, time, sender and number all match; the inbox finds a
		/// message's slot by this.
		/// </summary>
		public override bool Equals(System.Object other) {
			ClanInboxMessage other_ = other as ClanInboxMessage;
			if(other_ == null)
				return false;

			return this.msg.Equals(other_.msg)&&this.timestamp.Equals(other_.timestamp)&&(this.sender == null ? other_.sender == null : this.sender.Equals(other_.sender))&&this.paramInt.Equals(other_.paramInt);
		}

		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				hash = (hash * 7) + this.msg.GetHashCode();
				hash = (hash * 7) + this.timestamp.GetHashCode();
				// Only the sender's id: PublicProfile hashes its lists by reference, and equal messages
				// must hash alike.
				hash = (hash * 7) + (this.sender == null ? 0 : this.sender.id.GetHashCode());
				hash = (hash * 7) + this.paramInt.GetHashCode();
			}
			return hash;
		}

		/// <summary>
		/// Copies through a Message round trip, sender included.
		/// </summary>
		public ClanInboxMessage Copy()
		{
			Message m = Message.Create("ClanInboxMessage");
			Serialize(m);
			ClanInboxMessage obj = new ClanInboxMessage();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
