/*
 * Holds one quest stage: an ordered list of ConditionProgress and a completed flag. Every
 * conversion handles the condition list first, passing each item to ConditionProgress, then the
 * flag. QuestProgress nests a list of these, so in the Message form a stage's width depends on how
 * many conditions and results it carries.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Persistence;
using InGame.Utils;

namespace ServiceMessages
{
	public class QuestStage : IMessage {
		//messagepack:0
		public System.Collections.Generic.List<ConditionProgress> conditions = new System.Collections.Generic.List<ConditionProgress>();

		//messagepack:1
		public bool completed;

		public QuestStage()
		{
		}

		public void Serialize( Message message) {
			// For example, a stage with one condition holding results [4, 9] writes 1, then that
			// condition's id, 2, 4, 9 and its value, then completed: seven slots in all.
			message.Add(((this.conditions == null) ? 0 : this.conditions.Count()));
			if ((this.conditions != null)) {
				foreach (ConditionProgress condition in this.conditions) {
					condition.Serialize(message);
				}
			}
			message.Add(this.completed);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			int conditionsCount = message.GetInt(offset++);
			if ((this.conditions == null)) {
				this.conditions = new System.Collections.Generic.List<ConditionProgress>();
			} else {
				// The list is emptied, so each condition parsed below is a new object appended in
				// order.
				this.conditions.Clear();
			}
			for (uint i = 0; (i < conditionsCount); i = (i + 1)) {
				ConditionProgress condition = null;
				if ((this.conditions.Count > i)) {
					condition = this.conditions[((int)(i))];
				} else {
					condition = new ConditionProgress();
					this.conditions.Add(condition);
				}
				// The ref offset moves past this condition's variable-length data, so the next
				// condition, and finally completed, are read from the right slot.
				condition.ParseFromMessage(message, ref offset);
			}
			this.completed = message.GetBoolean(offset++);
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			DatabaseArray conditions = new DatabaseArray();
			// conditions must be non-null here, as ForEach is called on it directly.
			this.conditions.ForEach (delegate (ConditionProgress o) {
				conditions.Add(o.ToDatabaseObject());
			});
			dbObject.Set ("conditions", conditions);
			dbObject.Set ("completed", this.completed);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			DatabaseArray conditions = dbObject.GetArray ("conditions");
			if (conditions != null) {
				for (int i=0; i<conditions.Count (); ++i) {
					ConditionProgress newObj = new ConditionProgress ();
					newObj.FromDatabaseObject (conditions.GetObject (i));
					// Conditions are appended to the existing list; a missing array leaves it
					// unchanged, and completed defaults to false.
					this.conditions.Add (newObj);
				}
			}
			this.completed = dbObject.GetBool ("completed", false);
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "conditions@n", this.conditions.Count.ToString());
			for (int i=0; i<this.conditions.Count; ++i)
			{
				ConditionProgress _item = this.conditions[i];
				if (_item != null)
					_item.SerializeIntoStrDictionary(_dict, _prefix + "conditions" + "@" + i + ".");
			}
			_dict.Add(_prefix + "completed", (this.completed ? 1 : 0).ToString() );
		}

		public static QuestStage DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			QuestStage _obj = new QuestStage();
			int conditionsCount = int.Parse(_dict[_prefix + "conditions@n"]);
			_obj.conditions = new System.Collections.Generic.List<ConditionProgress>();
			for (int i=0; i<conditionsCount; ++i)
				_obj.conditions.Add(ConditionProgress.DeserializeFromStrDictionary(_dict, _prefix + "conditions" + "@" + i + "."));
			// Only "1" reads as true.
			_obj.completed = _dict[_prefix + "completed"] == "1";
			return _obj;
		}

		public override bool Equals(System.Object other) {
			QuestStage other_ = other as QuestStage;
			if(other_ == null)
				return false;
			
			// Equal only when the conditions match item by item in order and completed matches.
			return this.conditions.SequenceEqual(other_.conditions)&&this.completed.Equals(other_.completed);
		}
		
		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				// Hashes each condition in order, matching the element-wise comparison in Equals.
				hash = (hash * 7) + this.conditions.ItemsHash();
				hash = (hash * 7) + this.completed.GetHashCode();
			}
			return hash;
		}

		public QuestStage Copy()
		{
			Message m = Message.Create("QuestStage");
			Serialize(m);
			QuestStage obj = new QuestStage();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
