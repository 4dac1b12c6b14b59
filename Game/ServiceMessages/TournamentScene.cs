/*
 * Holds one tournament scene id and moves it through the same three forms as the other message
 * classes. These are one string on the wire, an "id" key in a DatabaseObject, and prefixed keys in
 * a string dictionary. Equals and GetHashCode depend only on id, and Copy round-trips the id
 * through a Message.
 */
using System.Collections.Generic;
using Persistence;
using System;

namespace ServiceMessages
{
	/// <summary>
	/// The arena a tournament round is fought in, by scene id.
	/// </summary>
	public class TournamentScene : IMessage
	{
		 public string id = string.Empty;

		public TournamentScene ()
		{
		}

		public void Serialize (Message message)
		{
			message.Add(this.id);

		}

		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Reads one value and leaves offset just past it, so a parent record can read the next item.
		/// </summary>
		public void ParseFromMessage (Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);

		}

		public DatabaseObject ToDatabaseObject ()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("id", this.id);
			return dbObject;
		}

		public void FromDatabaseObject (DatabaseObject dbObject)
		{
			// A missing key gives an empty id, the same value a new instance has.
			this.id = dbObject.GetString("id", string.Empty);
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// DeserializeFromStrDictionary looks for this marker; without it the scene reads back
			// as null.
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);

		}

		public static TournamentScene DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey(_prefix + "!"))
				return null;
			TournamentScene result = new TournamentScene();
			// Throws KeyNotFoundException if the marker is present but the "id" key is not.
			result.id = (_dict[_prefix + "id"]);

			return result;
		}

		public override bool Equals (object other)
		{
			TournamentScene message = other as TournamentScene;
			if (message == null)
				return false;
			// Two scenes are equal when their ids match by ordinal string comparison.
			return this.id.Equals(message.id);
		}

		public override int GetHashCode ()
		{
			unchecked
			{
				int hash = 13;
				// With one field the hash is 13*7 = 91 plus the id's hash, wrapping on overflow.
				hash = (hash * 7) + this.id.GetHashCode();

				return hash;
			}
		}

		public TournamentScene Copy ()
		{
			Message message = Message.Create("TournamentScene");
			this.Serialize(message);
			TournamentScene val = new TournamentScene();
			uint offset = 0;
			val.ParseFromMessage(message, ref offset);
			return val;
		}
	}
}
