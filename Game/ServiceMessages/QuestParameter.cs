/*
 * Holds an enum type, a string value and two integer states, with the same Message, DatabaseObject
 * and string-dictionary conversions as the other message types. The enum is stored as its int
 * value in all three forms and cast back on reading.
 */
using System;
using System.Collections.Generic;
using Persistence;

namespace ServiceMessages
{
	public class QuestParameter : IMessage {
		//messagepack:0
		public Model.QuestParameters.Type type;

		//messagepack:1
		public string value = @"";

		//messagepack:2
		public int stateA;

		//messagepack:3
		public int stateB;

		public QuestParameter()
		{
		}

		public void Serialize( Message message) {
			// The enum travels as an int; casting back does not check that the number names a
			// defined member, so unknown values pass through unchanged.
			message.Add(((int)(this.type)));
			message.Add(this.value);
			message.Add(this.stateA);
			message.Add(this.stateB);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Reads four slots and advances offset past them, which is how QuestProgress finds the
		/// field after its parameter list.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.type = ((Model.QuestParameters.Type)(message.GetInt(offset++)));
			this.value = message.GetString(offset++);
			this.stateA = message.GetInt(offset++);
			this.stateB = message.GetInt(offset++);
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set ("type", (int)this.type);
			dbObject.Set ("value", this.value);
			dbObject.Set ("stateA", this.stateA);
			dbObject.Set ("stateB", this.stateB);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			// A missing type key yields the enum value whose number is 0.
			this.type = (Model.QuestParameters.Type)dbObject.GetInt ("type", 0);
			this.value = dbObject.GetString ("value", String.Empty);
			this.stateA = dbObject.GetInt ("stateA", 0);
			this.stateB = dbObject.GetInt ("stateB", 0);
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "type", ((int)(this.type)).ToString());
			_dict.Add(_prefix + "value", this.value);
			_dict.Add(_prefix + "stateA", this.stateA.ToString());
			_dict.Add(_prefix + "stateB", this.stateB.ToString());
		}

		public static QuestParameter DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			QuestParameter _obj = new QuestParameter();
			// Each number is parsed from text, so a non-numeric entry throws FormatException.
			_obj.type = (Model.QuestParameters.Type)int.Parse(_dict[_prefix + "type"]);
			_obj.value = _dict[_prefix + "value"];
			_obj.stateA = int.Parse(_dict[_prefix + "stateA"]);
			_obj.stateB = int.Parse(_dict[_prefix + "stateB"]);
			return _obj;
		}

		public override bool Equals(System.Object other) {
			QuestParameter other_ = other as QuestParameter;
			if(other_ == null)
				return false;
			
			return this.type.Equals(other_.type)&&this.value.Equals(other_.value)&&this.stateA.Equals(other_.stateA)&&this.stateB.Equals(other_.stateB);
		}
		
		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				// Folds the four fields in the same order Equals compares them, wrapping on
				// overflow.
				hash = (hash * 7) + this.type.GetHashCode();
				hash = (hash * 7) + this.value.GetHashCode();
				hash = (hash * 7) + this.stateA.GetHashCode();
				hash = (hash * 7) + this.stateB.GetHashCode();
			}
			return hash;
		}

		public QuestParameter Copy()
		{
			// The copy is rebuilt from a Message, so it is a separate object equal to this one.
			Message m = Message.Create("QuestParameter");
			Serialize(m);
			QuestParameter obj = new QuestParameter();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
