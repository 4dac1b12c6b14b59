/*
 * Holds one tournament participant's id, username, avatar, flag and busy state, and converts it
 * between a positional Message, a DatabaseObject and a flat string dictionary. Tournament calls
 * these methods once per player, passing its shared message offset or an indexed key prefix such
 * as "players@0.". Field order and key names must therefore stay in step between the writers and
 * readers in this file.
 */
using System.Collections.Generic;
using Persistence;
using System;

namespace ServiceMessages
{
	public class TournamentPlayer : IMessage
	{
		 public string id = string.Empty;
		 public string username = string.Empty;
		 public string avatar = string.Empty;
		 public string flag = string.Empty;
		 public bool is_busy;

		public TournamentPlayer ()
		{
		}

		public void Serialize (Message message)
		{
			message.Add(this.id);
			message.Add(this.username);
			message.Add(this.avatar);
			message.Add(this.flag);
			message.Add(this.is_busy);

		}

		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage (Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);
			this.username = message.GetString(offset++);
			this.avatar = message.GetString(offset++);
			this.flag = message.GetString(offset++);
			// The five fields occupy five consecutive slots in Serialize's order; reordering
			// either method misaligns every field read after it, including the rest of a
			// containing Tournament.
			this.is_busy = message.GetBoolean(offset++);

		}

		public DatabaseObject ToDatabaseObject ()
		{ 	
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("id", this.id);
			dbObject.Set("username", this.username);
			dbObject.Set("avatar", this.avatar);
			dbObject.Set("flag", this.flag);
			dbObject.Set("is_busy", this.is_busy);
			return dbObject;
		}
		
		public void FromDatabaseObject (DatabaseObject dbObject)
		{	
			this.id = dbObject.GetString("id", string.Empty);
			this.username = dbObject.GetString("username", string.Empty);
			this.avatar = dbObject.GetString("avatar", string.Empty);
			this.flag = dbObject.GetString("flag", string.Empty);
			// Missing keys fall back to empty strings and false rather than failing.
			this.is_busy = dbObject.GetBool("is_busy", false);
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "username", this.username);
			_dict.Add(_prefix + "avatar", this.avatar);
			_dict.Add(_prefix + "flag", this.flag);
			// The bool is stored as "1" or "0"; the reader treats any other value, including null,
			// as false.
			_dict.Add(_prefix + "is_busy", this.is_busy ? "1" : "0");

		}
		
		public static TournamentPlayer DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey(_prefix + "!"))
				return null;
			TournamentPlayer result = new TournamentPlayer();
			result.id = (_dict[_prefix + "id"]);
			result.username = (_dict[_prefix + "username"]);
			result.avatar = (_dict[_prefix + "avatar"]);
			result.flag = (_dict[_prefix + "flag"]);
			result.is_busy = (_dict[_prefix + "is_busy"] == "1" ? true : false);

			return result;
		}

		public override bool Equals (object other)
		{
			TournamentPlayer message = other as TournamentPlayer;
			if (message == null)
				return false;
			// All five fields must match; string Equals is ordinal and case-sensitive, so
			// usernames that differ only in case are unequal.
			return 
				this.id.Equals(message.id) && 
				this.username.Equals(message.username) && 
				this.avatar.Equals(message.avatar) && 
				this.flag.Equals(message.flag) && 
				this.is_busy.Equals(message.is_busy);

		}

		public override int GetHashCode ()
		{
			unchecked
			{
				// Fields are folded in declaration order, so equal field values always give the
				// same hash, which Equals requires.
				int hash = 13;
				hash = (hash * 7) + this.id.GetHashCode();
				hash = (hash * 7) + this.username.GetHashCode();
				hash = (hash * 7) + this.avatar.GetHashCode();
				hash = (hash * 7) + this.flag.GetHashCode();
				hash = (hash * 7) + this.is_busy.GetHashCode();

				return hash;
			}
		}

		public TournamentPlayer Copy ()
		{
			Message message = Message.Create("TournamentPlayer");
			this.Serialize(message);
			TournamentPlayer val = new TournamentPlayer();
			uint offset = 0;
			val.ParseFromMessage(message, ref offset);
			return val;
		}
	}
}
