/*
 * Holds a collectible's id and amount and converts it between a positional Message, a
 * DatabaseObject keyed by field name, and a flat string dictionary with prefixed keys. The Message
 * and dictionary readers must use the writers' field order and key names. Copy relies on this by
 * writing to a Message and parsing it back into a new instance.
 */
using System.Collections.Generic;
using Persistence;
using System;

namespace ServiceMessages
{
	public class Collectible : IMessage
	{
		 public string id = string.Empty;
		 public int amount;

		public Collectible ()
		{
		}

		public void Serialize (Message message)
		{
			message.Add(this.id);
			message.Add(this.amount);

		}

		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage (Message message, ref uint offset)
		{
			// Each field takes one slot, and offset is advanced past both so a caller parsing a
			// containing message can continue after this object.
			this.id = message.GetString(offset++);
			this.amount = message.GetInt(offset++);

		}

		public DatabaseObject ToDatabaseObject ()
		{ 	
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("id", this.id);
			dbObject.Set("amount", this.amount);
			return dbObject;
		}
		
		public void FromDatabaseObject (DatabaseObject dbObject)
		{	
			this.id = dbObject.GetString("id", string.Empty);
			this.amount = dbObject.GetInt("amount", 0);
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// The "!" key with a null value marks that an object exists under this prefix; Add
			// throws if the same prefix is written twice.
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "amount", this.amount.ToString());

		}
		
		public static Collectible DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// A missing marker yields null, which is how a skipped null entry in a parent list
			// reads back.
			if (!_dict.ContainsKey(_prefix + "!"))
				return null;
			Collectible result = new Collectible();
			result.id = (_dict[_prefix + "id"]);
			result.amount = int.Parse(_dict[_prefix + "amount"]);

			return result;
		}

		public override bool Equals (object other)
		{
			Collectible message = other as Collectible;
			if (message == null)
				return false;
			return 
				this.id.Equals(message.id) && 
				this.amount.Equals(message.amount);

		}

		public override int GetHashCode ()
		{
			unchecked
			{
				int hash = 13;
				hash = (hash * 7) + this.id.GetHashCode();
				hash = (hash * 7) + this.amount.GetHashCode();

				return hash;
			}
		}

		public Collectible Copy ()
		{
			Message message = Message.Create("Collectible");
			this.Serialize(message);
			Collectible val = new Collectible();
			uint offset = 0;
			val.ParseFromMessage(message, ref offset);
			return val;
		}
	}
}
