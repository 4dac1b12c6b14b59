/*
 * Holds an id and a quantity and converts them to and from a two-slot Message, a DatabaseObject
 * and a prefixed string dictionary, comparing by value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
	[DebuggerDisplay("{quantity} x {id}")]
	public class Token : IMessage {
		//messagepack:0
		public string id = @"";

		//messagepack:1
		public int quantity;

		public Token()
		{
		}

		/// <summary>
		/// Writes id, then quantity; ParseFromMessage reads the same two slots in that order.
		/// </summary>
		public void Serialize( Message message) {
			message.Add(this.id);
			message.Add(this.quantity);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);
			this.quantity = message.GetInt(offset++);
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set ("id", this.id);
			dbObject.Set ("quantity", this.quantity);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.id = dbObject.GetString ("id", String.Empty);
			// Missing keys give an empty id and a quantity of 0.
			this.quantity = dbObject.GetInt ("quantity", 0);
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// The '!' key marks presence for DeserializeFromStrDictionary; reusing a prefix in one
			// dictionary would make Dictionary.Add throw.
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "quantity", this.quantity.ToString());
		}

		public static Token DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			Token _obj = new Token();
			_obj.id = _dict[_prefix + "id"];
			// int.Parse throws if the stored quantity is not an integer.
			_obj.quantity = int.Parse(_dict[_prefix + "quantity"]);
			return _obj;
		}

		public override bool Equals(System.Object other) {
			Token other_ = other as Token;
			if(other_ == null)
				return false;
			
			return this.id.Equals(other_.id)&&this.quantity.Equals(other_.quantity);
		}
		
		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				hash = (hash * 7) + this.id.GetHashCode();
				// Example: 13*7 = 91, plus the id hash, times 7, plus the quantity's hash, which
				// for an int is the value itself.
				hash = (hash * 7) + this.quantity.GetHashCode();
			}
			return hash;
		}

		public Token Copy()
		{
			// Round-trips through a new Message to produce an equal, separate Token.
			Message m = Message.Create("Token");
			Serialize(m);
			Token obj = new Token();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
