/*
 * Holds five strings and an integer quantity, and converts them to and from a positional Message,
 * a keyed DatabaseObject and a prefixed string dictionary. Each form handles the six fields in one
 * fixed order, and Equals, GetHashCode and Copy work on all of them by value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
	[DebuggerDisplay("{quantity} x {id}")]
	public class Material : IMessage {
		//messagepack:0
		public string id = @"";

		//messagepack:1
		public string element = @"";

		//messagepack:2
		public string icon = @"";

		//messagepack:3
		public string tid_name = @"";

		//messagepack:4
		public string text_long = @"";

		//messagepack:5
		public int quantity;

		public Material()
		{
		}

		/// <summary>
		/// Fields are written without names, so this order is the wire format; ParseFromMessage
		/// reads them back from exactly the same six slots.
		/// </summary>
		public void Serialize( Message message) {
			message.Add(this.id);
			message.Add(this.element);
			message.Add(this.icon);
			message.Add(this.tid_name);
			message.Add(this.text_long);
			message.Add(this.quantity);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Consumes six consecutive slots and leaves offset just past them, so an enclosing parser
		/// can continue with its next field.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);
			this.element = message.GetString(offset++);
			this.icon = message.GetString(offset++);
			this.tid_name = message.GetString(offset++);
			this.text_long = message.GetString(offset++);
			this.quantity = message.GetInt(offset++);
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set ("id", this.id);
			dbObject.Set ("element", this.element);
			dbObject.Set ("icon", this.icon);
			dbObject.Set ("tid_name", this.tid_name);
			dbObject.Set ("text_long", this.text_long);
			dbObject.Set ("quantity", this.quantity);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			// Missing keys fall back to an empty string or 0, so a partial record still loads.
			this.id = dbObject.GetString ("id", String.Empty);
			this.element = dbObject.GetString ("element", String.Empty);
			this.icon = dbObject.GetString ("icon", String.Empty);
			this.tid_name = dbObject.GetString ("tid_name", String.Empty);
			this.text_long = dbObject.GetString ("text_long", String.Empty);
			this.quantity = dbObject.GetInt ("quantity", 0);
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// _prefix lets this object share one dictionary with others; since Dictionary.Add
			// throws on a duplicate key, each object needs its own prefix.
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "element", this.element);
			_dict.Add(_prefix + "icon", this.icon);
			_dict.Add(_prefix + "tid_name", this.tid_name);
			_dict.Add(_prefix + "text_long", this.text_long);
			_dict.Add(_prefix + "quantity", this.quantity.ToString());
		}

		public static Material DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			Material _obj = new Material();
			_obj.id = _dict[_prefix + "id"];
			_obj.element = _dict[_prefix + "element"];
			_obj.icon = _dict[_prefix + "icon"];
			_obj.tid_name = _dict[_prefix + "tid_name"];
			_obj.text_long = _dict[_prefix + "text_long"];
			// Quantity is stored as text, so int.Parse throws if the value is not a valid integer,
			// and a missing key throws KeyNotFoundException.
			_obj.quantity = int.Parse(_dict[_prefix + "quantity"]);
			return _obj;
		}

		public override bool Equals(System.Object other) {
			Material other_ = other as Material;
			if(other_ == null)
				return false;
			
			// All six fields, including the display strings, must match for two materials to be
			// equal.
			return this.id.Equals(other_.id)&&this.element.Equals(other_.element)&&this.icon.Equals(other_.icon)&&this.tid_name.Equals(other_.tid_name)&&this.text_long.Equals(other_.text_long)&&this.quantity.Equals(other_.quantity);
		}
		
		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				hash = (hash * 7) + this.id.GetHashCode();
				hash = (hash * 7) + this.element.GetHashCode();
				hash = (hash * 7) + this.icon.GetHashCode();
				hash = (hash * 7) + this.tid_name.GetHashCode();
				hash = (hash * 7) + this.text_long.GetHashCode();
				hash = (hash * 7) + this.quantity.GetHashCode();
			}
			return hash;
		}

		public Material Copy()
		{
			// Serializing and parsing back gives a new Material whose fields are set from the
			// message rather than from this instance.
			Message m = Message.Create("Material");
			Serialize(m);
			Material obj = new Material();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
