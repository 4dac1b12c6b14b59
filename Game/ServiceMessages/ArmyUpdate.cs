/*
 * Holds which heroes an army index has and moves that pair through three encodings: a positional
 * Message, a DatabaseObject, and a flat string dictionary under a key prefix. Each reader depends
 * on its writer's order or key names, so a change to one side of a pair needs the same change on
 * the other. Equals and GetHashCode both take the order of the heroes into account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;

namespace ServiceMessages
{
	/// <summary>
	/// The "ArmyUpdate" request: which of the player's armies (index) now holds which heroes.
	/// Model.Army.OnArmyUpdate applies it to the profile.
	/// </summary>
	public class ArmyUpdate : IMessage {
		public int index;
		public List<string> heroes = new List<string>();

		public ArmyUpdate()
		{
		}

		/// <summary>
		/// index, then the hero count and names; a null list goes as count 0.
		/// </summary>
		public void Serialize( Message message) {
			message.Add(this.index);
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

		public void ParseFromMessage(Message message, ref uint offset)
		{
			// Reads at the offset the caller passes and advances it by one entry per value. For
			// index 3 and heroes "a", "b", the entries are 3, 2, "a", "b", and the offset ends
			// four past where it began.
			this.index = message.GetInt(offset++);
			var heroesCount = message.GetInt(offset++);
			// Reusing the existing list, cleared, keeps a parsed instance from carrying names left
			// over from an earlier parse.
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
			dbObject.Set("index", this.index);
			DatabaseArray heroes_Collection = new DatabaseArray();
			this.heroes.ForEach( o => heroes_Collection.Add(o));
			dbObject.Set("heroes", heroes_Collection);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.index = dbObject.GetInt("index", 0);
			DatabaseArray heroes_Array = dbObject.GetArray("heroes");
			if(heroes_Array != null){
				for(int i=0; i<heroes_Array.Count(); i++) {
					heroes.Add(heroes_Array.GetString(i));
				}
			}
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			// The "!" entry marks that an object was written under this prefix, and
			// DeserializeFromStrDictionary returns null when it is absent. Dictionary.Add throws
			// on a key already present, so a prefix can be written only once per dictionary.
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "index", this.index.ToString());
			_dict.Add(_prefix + "heroes@n", this.heroes.Count.ToString());
			for(int i=0; i<this.heroes.Count; i++) {
				_dict.Add(_prefix + "heroes@" + i, this.heroes[i]);
			}
		}

		public static ArmyUpdate DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			ArmyUpdate _obj = new ArmyUpdate();
			_obj.index = int.Parse(_dict[_prefix + "index"]);
			int _heroes_n = int.Parse(_dict[_prefix + "heroes@n"]);
			_obj.heroes = new List<string>();
			for(int i=0; i<_heroes_n; i++) {
				_obj.heroes.Add(_dict[_prefix + "heroes@" + i]);
			}
			return _obj;
		}

		public override bool Equals(System.Object other) {
			ArmyUpdate other_ = other as ArmyUpdate;
			if(other_ == null)
				return false;

			return this.index.Equals(other_.index)&&this.heroes.SequenceEqual(other_.heroes);
		}

		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				hash = (hash * 7) + this.index.GetHashCode();
				foreach (var hero in this.heroes)
					hash = (hash * 7) + (hero == null ? 0 : hero.GetHashCode());
			}
			return hash;
		}
	}
}
