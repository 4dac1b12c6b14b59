/*
 * Wraps an ordered list of ClanInfo records and writes it as a count followed by each record, in a
 * Message, a DatabaseObject array or prefixed dictionary keys. Each element is handed to
 * ClanInfo's own methods, so the list adds only the count and the prefix for each index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;

namespace ServiceMessages
{
	/// <summary>
	/// The clans a search or a suggestion returns, in the server's order.
	/// </summary>
	public class ClanInfoList : IMessage {
		public List<ClanInfo> clan_info = new List<ClanInfo>();

		public ClanInfoList()
		{
		}

		/// <summary>
		/// The count, then each clan's fields; a null list goes as count 0.
		/// </summary>
		public void Serialize( Message message) {
			message.Add(this.clan_info == null ? 0 : this.clan_info.Count());
			if (this.clan_info != null)
				foreach(var item in this.clan_info)
					item.Serialize(message);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			// The count is read first, and each ClanInfo then consumes nine entries. Two clans
			// therefore move the offset 1 + 9 + 9 = 19 places.
			var clan_infoCount = message.GetInt(offset++);
			// The list is created or cleared here, so parsing replaces what the instance held
			// rather than adding to it.
			if(clan_info == null) {
				clan_info = new List<ClanInfo>();
			} else {
				clan_info.Clear();
			}
			for(uint i=0;i<clan_infoCount;++i) {
				ClanInfo tmp_ClanInfo = new ClanInfo();
				clan_info.Add(tmp_ClanInfo);
				tmp_ClanInfo.ParseFromMessage(message, ref offset);
			}
		}

		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			DatabaseArray clan_info_Collection = new DatabaseArray();
			// Each clan becomes a nested object inside one DatabaseArray, which is stored under
			// the "clan_info" key.
			this.clan_info.ForEach( o => clan_info_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("clan_info", clan_info_Collection);
			return dbObject;
		}

		/// <summary>
		/// Stored clans are appended to the list already held; a missing array leaves it as it is.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			DatabaseArray clan_info_Array = dbObject.GetArray("clan_info");
			if(clan_info_Array != null){
				for(int i=0; i<clan_info_Array.Count(); i++) {
					var tmpClanInfo = new ClanInfo();
					tmpClanInfo.FromDatabaseObject (clan_info_Array.GetObject(i));
					clan_info.Add(tmpClanInfo);
				}
			}
		}

		public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			_dict.Add(_prefix + "!", null);
			// The count covers every slot, null ones included, so the indexes in the keys stay in
			// step with positions in the list.
			_dict.Add(_prefix + "clan_info@n", this.clan_info.Count.ToString());
			for(int i=0; i<this.clan_info.Count; i++) {
				var item = this.clan_info[i];
				// A null entry writes no keys and reads back as null.
				if(item != null)
					item.SerializeIntoStrDictionary(_dict, _prefix + "clan_info@"+i+".");
			}
		}

		public static ClanInfoList DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix="")
		{
			if (!_dict.ContainsKey (_prefix + "!"))
				return null;

			ClanInfoList _obj = new ClanInfoList();
			int _clan_info_n = int.Parse(_dict[_prefix + "clan_info@n"]);
			_obj.clan_info = new List<ClanInfo>();
			// Slot i is read under the prefix "clan_info@i.". A slot whose marker is missing comes
			// back as null, which keeps the list as long as the count.
			for(int i=0; i<_clan_info_n; i++) {
				_obj.clan_info.Add(ClanInfo.DeserializeFromStrDictionary(_dict, _prefix + "clan_info@" + i + "."));
			}
			return _obj;
		}

		public override bool Equals(System.Object other) {
			ClanInfoList other_ = other as ClanInfoList;
			if(other_ == null)
				return false;

			// Compares element by element with ClanInfo.Equals, so a list holding the same clans
			// in another order is unequal.
			return this.clan_info.SequenceEqual(other_.clan_info);
		}

		public override int GetHashCode() {
			int hash = 13;
			unchecked {
				// Folds in each element's hash in list order, using 0 for a null slot; an empty
				// list hashes to 13.
				foreach (var item in this.clan_info)
					hash = (hash * 7) + (item == null ? 0 : item.GetHashCode());
			}
			return hash;
		}

		public ClanInfoList Copy()
		{
			Message m = Message.Create("ClanInfoList");
			Serialize(m);
			ClanInfoList obj = new ClanInfoList();
			uint offset = 0;
			obj.ParseFromMessage(m, ref offset);
			return obj;
		}
	}
}
