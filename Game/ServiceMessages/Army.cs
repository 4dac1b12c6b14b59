using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;

namespace ServiceMessages
{
	/// <summary>
	/// One team of heroes, by unit name, slot by slot. An empty slot holds null. Model.Army holds
	/// the rules that fill and check it.
	/// </summary>
	public class Army : IMessage {
		public List<string> heroes = new List<string>();

		public Army()
		{
		}

		/// <summary>
		/// The heroes go as their count followed by the names; a null list goes as count 0.
		/// </summary>
		public void Serialize( Message message) {
			message.Add(this.heroes == null ? 0 : this.heroes.Count());
			if (this.heroes != null)
				foreach(var item in this.heroes)
					message.Add(item);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Leaves the offset just past the last hero name, so a parent can read on.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			var heroesCount = message.GetInt(offset++);
			if(heroes == null) {
				heroes = new List<string>();
			} else {
				heroes.Clear();
			}
			for(uint i=0;i<heroesCount;++i) {
				heroes.Add(message.GetString(offset++));
			}
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			DatabaseArray heroes_Collection = new DatabaseArray();
			this.heroes.ForEach( o => heroes_Collection.Add(o));
			dbObject.Set("heroes", heroes_Collection);
			return dbObject;
		}

		/// <summary>
		/// The stored names are appended to the list the army already holds; a missing array leaves
		/// it as it is.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			DatabaseArray heroes_Array = dbObject.GetArray("heroes");
			if(heroes_Array != null){
				for(int i=0; i<heroes_Array.Count(); i++) {
					heroes.Add(heroes_Array.GetString(i));
				}
			}
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "heroes@n", this.heroes.Count.ToString());
			for(int i=0; i<this.heroes.Count; i++) {
				_dict.Add(_prefix + "heroes@" + i, this.heroes[i]);
			}
		}

		public static Army DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// empty object in arrays are NULL already
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			Army _obj = new Army();
			int _heroes_n = int.Parse(_dict[_prefix + "heroes@n"]);
			_obj.heroes = new List<string>();
			for(int i=0; i<_heroes_n; i++) {
				_obj.heroes.Add(_dict[_prefix + "heroes@" + i]);
			}
			return _obj;
		}

		/// <summary>
		/// Heroes are compared slot by slot, so the same names in another order are unequal.
		/// </summary>
		public override bool Equals(System.Object other) {
			Army other_ = other as Army;
			if(other_ == null)
				return false;

			return this.heroes.SequenceEqual(other_.heroes);
		}

		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				foreach (var hero in this.heroes)
					hash = (hash * 7) + (hero == null ? 0 : hero.GetHashCode());
			}
			return hash;
		}

		/// <summary>
		/// Copies through a Message round trip, so the source and copy share no list.
		/// </summary>
		public Army Copy()
		{
			Message m = Message.Create("Army");
			Serialize(m);
			Army obj = new Army();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
