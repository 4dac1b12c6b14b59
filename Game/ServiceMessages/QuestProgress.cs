/*
 * Holds one quest's progress: an id, a list of QuestParameter, a list of QuestStage (each with its
 * own ConditionProgress list), a locked flag, a timestamp string and a seenNextReady flag. Each
 * conversion walks down this tree, handing every nested item to that item's own method of the same
 * form. In the Message form nested items are written inline with no separators, so every nested
 * ParseFromMessage must advance the shared offset by exactly what its Serialize wrote. Copy
 * therefore yields a deep copy with new nested objects.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Persistence;

namespace ServiceMessages
{
	[DebuggerDisplay("{id}")]
	public class QuestProgress : IMessage {
		//messagepack:0
		public string id = @"";

		//messagepack:1
		public System.Collections.Generic.List<QuestParameter> parameters = new System.Collections.Generic.List<QuestParameter>();

		//messagepack:2
		public System.Collections.Generic.List<QuestStage> stages = new System.Collections.Generic.List<QuestStage>();

		//messagepack:3
		public bool locked;

		//messagepack:4
		public string timestamp = @"";

		//messagepack:5
		public bool seenNextReady;

		public QuestProgress()
		{
		}

		public void Serialize( Message message) {
			message.Add(this.id);
			// A count precedes each list; e.g. with id at slot 0 and two parameters, the parameter
			// count sits at slot 1, the parameters fill slots 2 to 9 at four slots each, and the
			// stage count is at slot 10.
			message.Add(((this.parameters == null) ? 0 : this.parameters.Count()));
			if ((this.parameters != null)) {
				foreach (QuestParameter parameter in this.parameters) {
					parameter.Serialize(message);
				}
			}
			message.Add(((this.stages == null) ? 0 : this.stages.Count()));
			if ((this.stages != null)) {
				foreach (QuestStage stage in this.stages) {
					stage.Serialize(message);
				}
			}
			message.Add(this.locked);
			message.Add(this.timestamp);
			message.Add(this.seenNextReady);
		}

		/// <summary>
		/// Reading from offset 0 treats the whole message as one QuestProgress; the ref overload is
		/// used when it sits inside a larger message.
		/// </summary>
		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);
			int parametersCount = message.GetInt(offset++);
			if ((this.parameters == null)) {
				this.parameters = new System.Collections.Generic.List<QuestParameter>();
			} else {
				// The list is emptied, so each item below is a new object appended in order and
				// parsed in place.
				this.parameters.Clear();
			}
			for (uint i = 0; (i < parametersCount); i = (i + 1)) {
				QuestParameter parameter = null;
				if ((this.parameters.Count > i)) {
					parameter = this.parameters[((int)(i))];
				} else {
					parameter = new QuestParameter();
					this.parameters.Add(parameter);
				}
				// The shared ref offset is what lets the next item start where this one ended.
				parameter.ParseFromMessage(message, ref offset);
			}
			int stagesCount = message.GetInt(offset++);
			if ((this.stages == null)) {
				this.stages = new System.Collections.Generic.List<QuestStage>();
			} else {
				this.stages.Clear();
			}
			for (uint i = 0; (i < stagesCount); i = (i + 1)) {
				QuestStage stage = null;
				if ((this.stages.Count > i)) {
					stage = this.stages[((int)(i))];
				} else {
					stage = new QuestStage();
					this.stages.Add(stage);
				}
				stage.ParseFromMessage(message, ref offset);
			}
			this.locked = message.GetBoolean(offset++);
			this.timestamp = message.GetString(offset++);
			this.seenNextReady = message.GetBoolean(offset++);
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set ("id", this.id);
			DatabaseArray parameters = new DatabaseArray();
			// Each item becomes a nested DatabaseObject; both lists must be non-null here, as
			// ForEach is called on them directly.
			this.parameters.ForEach (delegate (QuestParameter o) {
				parameters.Add(o.ToDatabaseObject());
			});
			dbObject.Set ("parameters", parameters);
			DatabaseArray stages = new DatabaseArray();
			this.stages.ForEach (delegate (QuestStage o) {
				stages.Add(o.ToDatabaseObject());
			});
			dbObject.Set ("stages", stages);
			dbObject.Set ("locked", this.locked);
			dbObject.Set ("timestamp", this.timestamp);
			dbObject.Set ("seenNextReady", this.seenNextReady);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.id = dbObject.GetString ("id", String.Empty);
			DatabaseArray parameters = dbObject.GetArray ("parameters");
			if (parameters != null) {
				for (int i=0; i<parameters.Count (); ++i) {
					// Items are built from fresh objects and appended to the existing lists.
					QuestParameter newObj = new QuestParameter ();
					newObj.FromDatabaseObject (parameters.GetObject (i));
					this.parameters.Add (newObj);
				}
			}
			DatabaseArray stages = dbObject.GetArray ("stages");
			if (stages != null) {
				for (int i=0; i<stages.Count (); ++i) {
					QuestStage newObj = new QuestStage ();
					newObj.FromDatabaseObject (stages.GetObject (i));
					this.stages.Add (newObj);
				}
			}
			this.locked = dbObject.GetBool ("locked", false);
			this.timestamp = dbObject.GetString ("timestamp", String.Empty);
			this.seenNextReady = dbObject.GetBool ("seenNextReady", false);
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "parameters@n", this.parameters.Count.ToString());
			for (int i=0; i<this.parameters.Count; ++i)
			{
				QuestParameter _item = this.parameters[i];
				// A null item writes no keys, but the count still includes it; on reading, its
				// missing '!' marker turns back into a null entry at the same index.
				if (_item != null)
					_item.SerializeIntoStrDictionary(_dict, _prefix + "parameters" + "@" + i + ".");
			}
			_dict.Add(_prefix + "stages@n", this.stages.Count.ToString());
			for (int i=0; i<this.stages.Count; ++i)
			{
				QuestStage _item = this.stages[i];
				if (_item != null)
					_item.SerializeIntoStrDictionary(_dict, _prefix + "stages" + "@" + i + ".");
			}
			// Flags are written as "1" or "0".
			_dict.Add(_prefix + "locked", (this.locked ? 1 : 0).ToString() );
			_dict.Add(_prefix + "timestamp", this.timestamp);
			_dict.Add(_prefix + "seenNextReady", (this.seenNextReady ? 1 : 0).ToString() );
		}

		public static QuestProgress DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			QuestProgress _obj = new QuestProgress();
			_obj.id = _dict[_prefix + "id"];
			int parametersCount = int.Parse(_dict[_prefix + "parameters@n"]);
			_obj.parameters = new System.Collections.Generic.List<QuestParameter>();
			for (int i=0; i<parametersCount; ++i)
				_obj.parameters.Add(QuestParameter.DeserializeFromStrDictionary(_dict, _prefix + "parameters" + "@" + i + "."));
			int stagesCount = int.Parse(_dict[_prefix + "stages@n"]);
			_obj.stages = new System.Collections.Generic.List<QuestStage>();
			for (int i=0; i<stagesCount; ++i)
				_obj.stages.Add(QuestStage.DeserializeFromStrDictionary(_dict, _prefix + "stages" + "@" + i + "."));
			// Only the exact text "1" reads as true; any other value gives false.
			_obj.locked = _dict[_prefix + "locked"] == "1";
			_obj.timestamp = _dict[_prefix + "timestamp"];
			_obj.seenNextReady = _dict[_prefix + "seenNextReady"] == "1";
			return _obj;
		}

		public override bool Equals(System.Object other) {
			QuestProgress other_ = other as QuestProgress;
			if(other_ == null)
				return false;
			
			// SequenceEqual compares the lists item by item in order, using the Equals overrides
			// of QuestParameter and QuestStage.
			return this.id.Equals(other_.id)&&this.parameters.SequenceEqual(other_.parameters)&&this.stages.SequenceEqual(other_.stages)&&this.locked.Equals(other_.locked)&&this.timestamp.Equals(other_.timestamp)&&this.seenNextReady.Equals(other_.seenNextReady);
		}
		
		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				hash = (hash * 7) + this.id.GetHashCode();
				hash = (hash * 7) + this.parameters.GetHashCode();
				hash = (hash * 7) + this.stages.GetHashCode();
				hash = (hash * 7) + this.locked.GetHashCode();
				hash = (hash * 7) + this.timestamp.GetHashCode();
				hash = (hash * 7) + this.seenNextReady.GetHashCode();
			}
			return hash;
		}

		public QuestProgress Copy()
		{
			// Because parsing creates new QuestParameter and QuestStage objects, the copy shares
			// no nested items with this instance.
			Message m = Message.Create("QuestProgress");
			Serialize(m);
			QuestProgress obj = new QuestProgress();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
