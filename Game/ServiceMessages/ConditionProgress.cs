/*
 * Holds an id, an ordered list of integer results and an integer value, and converts them to and
 * from a positional Message, a keyed DatabaseObject and a flat string dictionary. The Message form
 * is read back by position, so Serialize and ParseFromMessage must handle the same fields in the
 * same order. Equals and GetHashCode compare by value, and Copy builds a separate instance through
 * a Message round trip.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;
using InGame.Utils;

namespace ServiceMessages
{
    [DebuggerDisplay("{id}")]
	public class ConditionProgress : IMessage {
		//messagepack:1
		public System.Collections.Generic.List<int> results = new System.Collections.Generic.List<int>();

		//messagepack:2
		public int value;

		//messagepack:0
		public string id = @"";

		public ConditionProgress()
		{
		}

		public void Serialize( Message message) {
			message.Add(this.id);
			// The element count is written before the elements so the reader knows how many ints
			// follow; a null list is written as 0 and reads back as an empty list.
			message.Add(((this.results == null) ? 0 : this.results.Count()));
			if ((this.results != null)) {
				foreach (int result in this.results) {
					message.Add(result);
				}
			}
			message.Add(this.value);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);
			int resultsCount = message.GetInt(offset++);
			if ((this.results == null)) {
				this.results = new System.Collections.Generic.List<int>();
			} else {
				// The existing list is emptied rather than replaced, so every parsed int is
				// appended in order.
				this.results.Clear();
			}
			for (uint i = 0; (i < resultsCount); i = (i + 1)) {
				if ((this.results.Count > i)) {
					this.results[((int)(i))] = message.GetInt(offset++);
				} else {
					this.results.Add(message.GetInt(offset++));
				}
			}
			this.value = message.GetInt(offset++);
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set ("id", this.id);
			DatabaseArray results = new DatabaseArray();
			// Unlike Serialize, this needs results to be non-null, since ForEach is called on it
			// directly.
			this.results.ForEach (delegate (int o) {
				results.Add(o);
			});
			dbObject.Set ("results", results);
			dbObject.Set ("value", this.value);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.id = dbObject.GetString ("id", String.Empty);
			DatabaseArray results = dbObject.GetArray ("results");
			if (results != null) {
				for (int i=0; i<results.Count (); ++i) {
					// Values are appended to whatever results already holds; a missing array
					// leaves the list unchanged.
					this.results.Add (results.GetInt (i));
				}
			}
			this.value = dbObject.GetInt ("value", 0);
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// The '!' key, stored with a null value, marks that an object exists at this prefix;
			// DeserializeFromStrDictionary returns null when it is absent.
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			{
				string _key = _prefix + "results";
				string _val = InGame.Utils.TextUtils.FormatConvert<int>(this.results, (v) => v.ToString(), String.Empty, String.Empty, ";", null);
				_dict.Add(_key, _val);
			}
			_dict.Add(_prefix + "value", this.value.ToString());
		}

		public static ConditionProgress DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			ConditionProgress _obj = new ConditionProgress();
			_obj.id = _dict[_prefix + "id"];
			{
				string _key = _prefix + "results";
				string[] _valArranged = _dict[_key].Split(new char[]{';'});
				// Empty pieces are dropped, so an empty string gives an empty list and "3;5;"
				// gives [3, 5]; any other non-number makes int.Parse throw.
				_obj.results = _valArranged.Where((v) => !string.IsNullOrEmpty(v)).Select((v) => int.Parse(v)).ToList();
			}
			_obj.value = int.Parse(_dict[_prefix + "value"]);
			return _obj;
		}

		public override bool Equals(System.Object other) {
			ConditionProgress other_ = other as ConditionProgress;
			if(other_ == null)
				return false;
			
			return this.id.Equals(other_.id)&&this.results.SequenceEqual(other_.results)&&this.value.Equals(other_.value);
		}
		
		public override int GetHashCode() {
			// Each field is folded in as hash*7 + fieldHash from a start of 13, e.g. 91 plus the
			// id hash after the first step; unchecked lets overflow wrap instead of throwing.
			int hash = 13;
			unchecked {
				hash = (hash * 7) + this.id.GetHashCode();
				// Results are hashed element by element in order, matching Equals.
				hash = (hash * 7) + this.results.ItemsHash();
				hash = (hash * 7) + this.value.GetHashCode();
			}
			return hash;
		}

		public ConditionProgress Copy()
		{
			Message m = Message.Create("ConditionProgress");
			Serialize(m);
			ConditionProgress obj = new ConditionProgress();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
