/*
 * Holds one tournament chat line in the three forms shared by these message classes. These are
 * four strings in a wire Message, a DatabaseObject with the same field names, and flat string keys
 * under a prefix. Equality and hashing compare all four fields by value. Because of this,
 * List.Contains in TournamentChatController matches a row's message to the same line in the
 * manager's history even when they are separate instances. Copy clones a line by serialising it to
 * a Message and parsing it back.
 */
using System.Collections.Generic;
using Persistence;
using System;

namespace ServiceMessages
{
	/// <summary>
	/// One tournament chat line as the lobby broadcasts it ("Tournament.ChatMessageBroadcast"): who
	/// wrote it, what, and when, the time as a Common.StringDate string.
	/// </summary>
	public class TournamentChatMessageBroadcast : IMessage
	{
		 public string from_user_id = string.Empty;
		 public string from_user_name = string.Empty;
		 public string chat_message = string.Empty;
		 public string timestamp = string.Empty;

		public TournamentChatMessageBroadcast ()
		{
		}

		/// <summary>
		/// Four strings: from_user_id, from_user_name, chat_message, timestamp.
		/// </summary>
		public void Serialize (Message message)
		{
			// This order must match ParseFromMessage, because fields are read back by position,
			// not by name.
			message.Add(this.from_user_id);
			message.Add(this.from_user_name);
			message.Add(this.chat_message);
			message.Add(this.timestamp);

		}

		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage (Message message, ref uint offset)
		{
			// Each read advances offset by one, so the caller's offset ends four past where it
			// began.
			this.from_user_id = message.GetString(offset++);
			this.from_user_name = message.GetString(offset++);
			this.chat_message = message.GetString(offset++);
			this.timestamp = message.GetString(offset++);

		}

		public DatabaseObject ToDatabaseObject ()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("from_user_id", this.from_user_id);
			dbObject.Set("from_user_name", this.from_user_name);
			dbObject.Set("chat_message", this.chat_message);
			dbObject.Set("timestamp", this.timestamp);
			return dbObject;
		}

		public void FromDatabaseObject (DatabaseObject dbObject)
		{
			// Missing keys fall back to empty strings, the same values the field initialisers
			// give.
			this.from_user_id = dbObject.GetString("from_user_id", string.Empty);
			this.from_user_name = dbObject.GetString("from_user_name", string.Empty);
			this.chat_message = dbObject.GetString("chat_message", string.Empty);
			this.timestamp = dbObject.GetString("timestamp", string.Empty);
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "from_user_id", this.from_user_id);
			_dict.Add(_prefix + "from_user_name", this.from_user_name);
			_dict.Add(_prefix + "chat_message", this.chat_message);
			_dict.Add(_prefix + "timestamp", this.timestamp);

		}

		public static TournamentChatMessageBroadcast DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// Without the "!" marker the line counts as absent and null is returned. With the
			// marker, every field key must exist, or the indexer throws KeyNotFoundException.
			if (!_dict.ContainsKey(_prefix + "!"))
				return null;
			TournamentChatMessageBroadcast result = new TournamentChatMessageBroadcast();
			result.from_user_id = (_dict[_prefix + "from_user_id"]);
			result.from_user_name = (_dict[_prefix + "from_user_name"]);
			result.chat_message = (_dict[_prefix + "chat_message"]);
			result.timestamp = (_dict[_prefix + "timestamp"]);

			return result;
		}

		public override bool Equals (object other)
		{
			TournamentChatMessageBroadcast message = other as TournamentChatMessageBroadcast;
			if (message == null)
				return false;
			// All four fields must match, so two identical texts from the same user are different
			// lines only when their timestamps differ.
			return
				this.from_user_id.Equals(message.from_user_id) &&
				this.from_user_name.Equals(message.from_user_name) &&
				this.chat_message.Equals(message.chat_message) &&
				this.timestamp.Equals(message.timestamp);
		}

		public override int GetHashCode ()
		{
			// unchecked lets the multiply-and-add wrap on overflow instead of throwing in a
			// checked build.
			unchecked
			{
				// Starting at 13, each step takes hash*7 and adds one field's hash. The first step
				// gives 91 plus the user id's hash, so field order changes the result.
				int hash = 13;
				hash = (hash * 7) + this.from_user_id.GetHashCode();
				hash = (hash * 7) + this.from_user_name.GetHashCode();
				hash = (hash * 7) + this.chat_message.GetHashCode();
				hash = (hash * 7) + this.timestamp.GetHashCode();

				return hash;
			}
		}

		public TournamentChatMessageBroadcast Copy ()
		{
			// ParseFromMessage reads by position and never checks the message type, so the name
			// passed here plays no part in the copy.
			Message message = Message.Create("TournamentChatMessageBroadcast");
			this.Serialize(message);
			TournamentChatMessageBroadcast val = new TournamentChatMessageBroadcast();
			uint offset = 0;
			// Parsing starts at offset 0, where Serialize placed the first field.
			val.ParseFromMessage(message, ref offset);
			return val;
		}
	}
}
