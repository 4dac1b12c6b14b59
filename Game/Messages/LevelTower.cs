/*
 * Carries a float posx plus team, lane and subteam integers and converts them between a four-slot
 * service message, a database object, a prefixed string dictionary and the meta content parser's
 * tower type. LevelData calls these methods for each entry of its tower list with its running
 * offset or key prefix, and Copy round-trips through a new message.
 */
namespace Messages {
    using System.Collections.Generic;
    using System;
	using System.Globalization;
	using InGame.Utils;

    public class LevelTower : ServiceMessages.IMessage {
		public float posx;
		public int team;
		public int lane;
		public int subteam;

        public LevelTower() {
		}

		public void Serialize(ServiceMessages.Message message) {
			message.Add(this.posx);
			message.Add(this.team);
			message.Add(this.lane);
			message.Add(this.subteam);
		}

		public void ParseFromMessage(ServiceMessages.Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Consumes four slots, a float then three ints, in Serialize's order. Changing either
		/// method alone shifts every later slot a parent LevelData reads, starting with its spawner
		/// count.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			this.posx = message.GetFloat(offset++);
			this.team = message.GetInt(offset++);
			this.lane = message.GetInt(offset++);
			this.subteam = message.GetInt(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("posx", this.posx);
			dbObject.Set("team", this.team);
			dbObject.Set("lane", this.lane);
			dbObject.Set("subteam", this.subteam);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.posx = dbObject.GetFloat("posx", 0.0f);
			this.team = dbObject.GetInt("team", 0);
			this.lane = dbObject.GetInt("lane", 0);
			this.subteam = dbObject.GetInt("subteam", 0);
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
			_dict.Add(_prefix + "!", null);

			// The round-trip format with invariant culture lets DeserializeFromStrDictionary parse
			// back the same float under any locale.
			_dict.Add(_prefix + "posx", this.posx.ToString("R", CultureInfo.InvariantCulture));
			_dict.Add(_prefix + "team", this.team.ToString());
			_dict.Add(_prefix + "lane", this.lane.ToString());
			_dict.Add(_prefix + "subteam", this.subteam.ToString());
		}

		/// <summary>
		/// A missing "!" marker returns null. When the marker is present but a field key is
		/// missing, the dictionary indexer throws.
		/// </summary>
		public static LevelTower DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
			if (!_dict.ContainsKey(_prefix + "!"))
				return null;

			LevelTower instance = new LevelTower();

			instance.posx = float.Parse(_dict[_prefix + "posx"], CultureInfo.InvariantCulture);
			instance.team = int.Parse(_dict[_prefix + "team"]);
			instance.lane = int.Parse(_dict[_prefix + "lane"]);
			instance.subteam = int.Parse(_dict[_prefix + "subteam"]);
			
			return instance;
		}

        public override bool Equals(object other) {
			LevelTower convertFrom = other as LevelTower;
			if (convertFrom == null)
				return false;
			// True only when all four fields match; float.Equals treats NaN as equal to NaN and
			// 0.0 as equal to -0.0.
			return (((((false || !posx.Equals(convertFrom.posx)) || !team.Equals(convertFrom.team)) || !lane.Equals(convertFrom.lane)) || !subteam.Equals(convertFrom.subteam)) == false);
		}

		public override int GetHashCode() {
			int hash = 13;
			hash = hash * 7 + posx.GetHashCode();
			hash = hash * 7 + team.GetHashCode();
			hash = hash * 7 + lane.GetHashCode();
			hash = hash * 7 + subteam.GetHashCode();
			return hash;
		}

        /// <summary>
        /// The copy is a separate instance whose four fields equal this one's.
        /// </summary>
        public LevelTower Copy() {
            ServiceMessages.Message message = ServiceMessages.Message.Create("LevelTower", new object[0]);
            this.Serialize(message);
            LevelTower copy = new LevelTower();
            uint offset = 0;
            copy.ParseFromMessage(message, ref offset);
            return copy;
        }

		static public implicit operator LevelTower(Lanes.MetaContentParser.LevelData.Tower content) {
			LevelTower instance = new LevelTower();
			instance.posx = content.posx;
			instance.lane = content.lane;
			instance.team = content.team;
			instance.subteam = content.subteam;
			return instance;
		}
    }
}
