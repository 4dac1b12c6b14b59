/*
 * Carries a minion spawner's team, lane and subteam integers and converts them between a
 * three-slot service message, a database object, a prefixed string dictionary and the meta content
 * parser's spawner type. LevelData calls these methods for each entry of its spawn list, passing
 * its running offset or key prefix, and Copy round-trips through a new message.
 */
namespace Messages {
    using System.Collections.Generic;
    using System;
	using InGame.Utils;

    public class LevelMinionSpawner : ServiceMessages.IMessage {
		public int team;
		public int lane;
		public int subteam;

        public LevelMinionSpawner() {
		}

		public void Serialize(ServiceMessages.Message message) {
			message.Add(this.team);
			message.Add(this.lane);
			message.Add(this.subteam);
		}

		public void ParseFromMessage(ServiceMessages.Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Consumes exactly three slots in Serialize's order, leaving offset just past subteam so a
		/// parent LevelData can keep reading.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			this.team = message.GetInt(offset++);
			this.lane = message.GetInt(offset++);
			this.subteam = message.GetInt(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("team", this.team);
			dbObject.Set("lane", this.lane);
			dbObject.Set("subteam", this.subteam);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.team = dbObject.GetInt("team", 0);
			this.lane = dbObject.GetInt("lane", 0);
			this.subteam = dbObject.GetInt("subteam", 0);
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
			_dict.Add(_prefix + "!", null);

			_dict.Add(_prefix + "team", this.team.ToString());
			_dict.Add(_prefix + "lane", this.lane.ToString());
			_dict.Add(_prefix + "subteam", this.subteam.ToString());
		}

		/// <summary>
		/// Returns null when the prefix has no "!" marker, so a null entry in a parent's spawn list
		/// is restored as null.
		/// </summary>
		public static LevelMinionSpawner DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
			if (!_dict.ContainsKey(_prefix + "!"))
				return null;

			LevelMinionSpawner instance = new LevelMinionSpawner();

			instance.team = int.Parse(_dict[_prefix + "team"]);
			instance.lane = int.Parse(_dict[_prefix + "lane"]);
			instance.subteam = int.Parse(_dict[_prefix + "subteam"]);
			
			return instance;
		}

        public override bool Equals(object other) {
			LevelMinionSpawner convertFrom = other as LevelMinionSpawner;
			if (convertFrom == null)
				return false;
			return ((((false || !team.Equals(convertFrom.team)) || !lane.Equals(convertFrom.lane)) || !subteam.Equals(convertFrom.subteam)) == false);
		}

		/// <summary>
		/// Example: team 1, lane 2, subteam 0 give 13*7+1 = 92, then 92*7+2 = 646, then 646*7+0 =
		/// 4522, since an int hashes to its own value.
		/// </summary>
		public override int GetHashCode() {
			int hash = 13;
			hash = hash * 7 + team.GetHashCode();
			hash = hash * 7 + lane.GetHashCode();
			hash = hash * 7 + subteam.GetHashCode();
			return hash;
		}

        /// <summary>
        /// The copy is a separate instance whose three fields equal this one's.
        /// </summary>
        public LevelMinionSpawner Copy() {
            ServiceMessages.Message message = ServiceMessages.Message.Create("LevelMinionSpawner", new object[0]);
            this.Serialize(message);
            LevelMinionSpawner copy = new LevelMinionSpawner();
            uint offset = 0;
            copy.ParseFromMessage(message, ref offset);
            return copy;
        }

		static public implicit operator LevelMinionSpawner(Lanes.MetaContentParser.LevelData.MinionSpawner content) {
			LevelMinionSpawner instance = new LevelMinionSpawner();
			instance.lane = content.lane;
			instance.team = content.team;
			instance.subteam = content.subteam;
			return instance;
		}
    }
}
