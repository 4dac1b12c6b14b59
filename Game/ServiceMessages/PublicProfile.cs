/*
 * Holds one player's public profile and converts it to and from an ordered binary Message, a
 * DatabaseObject, and a flat string dictionary, and also compares and hashes it by value.
 * Serialize and ParseFromMessage must visit the fields in the same order, because the reader finds
 * each value only by a running slot offset. Nested PlayerClan and Collectible objects read and
 * write their own slots through that shared offset. Copy builds a new profile by sending the
 * fields through that binary round trip. The dictionary forms nest child objects under dotted key
 * prefixes, so a whole profile tree fits in one dictionary.
 */
using Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceMessages;
using InGame.Utils;

namespace ServiceMessages
{
    /// <summary>
    /// The debugger shows each profile as its id, username and usercode.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{id} ({username} UID:{usercode})")]
    public class PublicProfile : global::IMessage
    {

        public PublicProfile()
		{
		}

        /// <summary>
        /// Equals and GetHashCode call methods on these strings directly, so they must not be null
        /// when a profile is compared or hashed.
        /// </summary>
        public string id = string.Empty;
        public string username = string.Empty;
        public string usercode = string.Empty;
        public string avatar = string.Empty;
        public string flag = string.Empty;
        public int rank;
        public string wish = string.Empty;
        /// <summary>
        /// Sent as a count followed by one boolean per entry, and kept in order.
        /// </summary>
        public List<bool> last_wins = new List<bool>();
        public bool is_online;
        public int xp;
        public int elo;
        public PlayerClan clan;
        public List<string> unlocked_heroes = new List<string>();
        public int season;
        public List<Collectible> collectibles = new List<Collectible>();
        /// <summary>
        /// Stored as its int value in every format, and read back with a cast.
        /// </summary>
        public Model.Season.AvatarBorder avatar_border;

        /// <summary>
        /// Each Add appends one slot in order. A list writes its count first and then its items,
        /// and a null list writes a count of 0. For example, with last_wins [true, false], id
        /// through wish fill slots 0 to 6, the count 2 goes in slot 7, the flags go in slots 8 and
        /// 9, and is_online lands in slot 10.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(id);
            message.Add(username);
            message.Add(usercode);
            message.Add(avatar);
            message.Add(flag);
            message.Add(rank);
            message.Add(wish);
            message.Add(last_wins == null ? 0 : last_wins.Count());
            if(last_wins != null) {
                foreach(var val in last_wins) {
                    message.Add(val);
                }
            }
            message.Add(is_online);
            message.Add(xp);
            message.Add(elo);
            // A presence flag comes before the clan, so the reader knows whether clan slots
            // follow.
            if(clan != null) {
                message.Add(true);
                clan.Serialize(message);
            } else {
                message.Add(false);
            }
            message.Add(unlocked_heroes == null ? 0 : unlocked_heroes.Count());
            if(unlocked_heroes != null) {
                foreach(var val in unlocked_heroes) {
                    message.Add(val);
                }
            }
            message.Add(season);
            message.Add(collectibles == null ? 0 : collectibles.Count());
            if(collectibles != null) {
                foreach(var val in collectibles) {
                    val.Serialize(message);
                }
            }
            message.Add((int)avatar_border);
        }

		/// <summary>
		/// Reads a profile that starts at slot 0 of the message.
		/// </summary>
		public void ParseFromMessage(Message message) {
			uint zero = 0;
			ParseFromMessage(message, ref zero);
		}

        /// <summary>
        /// Reads slots in exactly the order Serialize wrote them and advances offset past each one.
        /// On return, offset points just past avatar_border, so a caller can go on reading the next
        /// object from the same message.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
			this.id = message.GetString(offset++);
			this.username = message.GetString(offset++);
			this.usercode = message.GetString(offset++);
			this.avatar = message.GetString(offset++);
			this.flag = message.GetString(offset++);
			this.rank = message.GetInt(offset++);
			this.wish = message.GetString(offset++);
            // The existing list object is kept and cleared, then filled with exactly the number of
            // items the count says.
            int last_wins_count = message.GetInt(offset++);
            if(last_wins == null) {
                last_wins = new List<bool>();
            } else {
                last_wins.Clear();
            }
            for(uint i = 0; i < last_wins_count; ++i) {
                if(last_wins.Count > i) {
                    last_wins[(int)i] = message.GetBoolean(offset++);
                } else {
                    last_wins.Add(message.GetBoolean(offset++));
                }
            }
			this.is_online = message.GetBoolean(offset++);
			this.xp = message.GetInt(offset++);
			this.elo = message.GetInt(offset++);
            // When the flag is true, the existing clan object is reused or a new one is created,
            // and the clan then reads its own slots through the shared offset.
            bool clan_is_next = message.GetBoolean(offset++);
            if(clan_is_next) {
                if(clan == null) {
                    clan = new PlayerClan();
                }
                clan.ParseFromMessage(message, ref offset);
            }
            int unlocked_heroes_count = message.GetInt(offset++);
            if(unlocked_heroes == null) {
                unlocked_heroes = new List<string>();
            } else {
                unlocked_heroes.Clear();
            }
            for(uint i = 0; i < unlocked_heroes_count; ++i) {
                if(unlocked_heroes.Count > i) {
                    unlocked_heroes[(int)i] = message.GetString(offset++);
                } else {
                    unlocked_heroes.Add(message.GetString(offset++));
                }
            }
			this.season = message.GetInt(offset++);
			int collectibles_count = message.GetInt(offset++);
            if(collectibles == null) {
                collectibles = new List<Collectible>();
            } else {
                collectibles.Clear();
            }
            // Each collectible uses as many slots as its own ParseFromMessage reads, so the offset
            // is passed by ref, never stepped here.
            for(uint i = 0; i < collectibles_count; ++i) {
                Collectible obj = null;
                if(collectibles.Count > i) {
                    obj = collectibles[(int)i];
                } else {
                    obj = new Collectible();
                    collectibles.Add(obj);
                }
                obj.ParseFromMessage(message, ref offset);
            }
            this.avatar_border = (Model.Season.AvatarBorder)message.GetInt(offset++);
        }

		/// <summary>
		/// Writes each field under its own name. last_wins becomes an array of booleans, and
		/// collectibles becomes an array of nested database objects built by each item's
		/// ToDatabaseObject.
		/// </summary>
		public DatabaseObject ToDatabaseObject() {
			var dbObject = new DatabaseObject();
			dbObject.Set("id", id);
			dbObject.Set("username", username);
			dbObject.Set("usercode", usercode);
			dbObject.Set("avatar", avatar);
			dbObject.Set("flag", flag);
			dbObject.Set("rank", rank);
			dbObject.Set("wish", wish);
			var last_wins = new DatabaseArray();
			this.last_wins.ForEach(o => last_wins.Add(o));
			dbObject.Set("last_wins", last_wins);
			dbObject.Set("is_online", is_online);
			dbObject.Set("xp", xp);
			dbObject.Set("elo", elo);
			dbObject.Set("season", season);
			var collectibles = new DatabaseArray();
			this.collectibles.ForEach(o => collectibles.Add(o.ToDatabaseObject()));
			dbObject.Set("collectibles", collectibles);
			dbObject.Set("avatar_border", (int)avatar_border);
			return dbObject;
		}
		
		/// <summary>
		/// A missing key falls back to the default passed with it, such as an empty string or 0.
		/// Array items are appended to the lists the profile already holds rather than replacing
		/// them.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject) {
			this.id = dbObject.GetString("id", string.Empty);
			this.username = dbObject.GetString("username", string.Empty);
			this.usercode = dbObject.GetString("usercode", string.Empty);
			this.avatar = dbObject.GetString("avatar", string.Empty);
			this.flag = dbObject.GetString("flag", string.Empty);
			this.rank = dbObject.GetInt("rank", 0);
			this.wish = dbObject.GetString("wish", string.Empty);
			var last_wins = dbObject.GetArray("last_wins");
			if(last_wins != null) {
				for(int i = 0; i < last_wins.Count(); ++i)
					this.last_wins.Add(last_wins.GetBool(i));
			}
			this.is_online = dbObject.GetBool("is_online", false);
			this.xp = dbObject.GetInt("xp", 0);
			this.elo = dbObject.GetInt("elo", 0);
			this.season = dbObject.GetInt("season", 0);
			var collectibles = dbObject.GetArray("collectibles");
			if(collectibles != null) {
				for(int i = 0; i < collectibles.Count(); ++i) {
					var collectible = new Collectible();
					collectible.FromDatabaseObject(collectibles.GetObject(i));
					this.collectibles.Add(collectible);
				}
			}
			// A missing avatar_border becomes the enum value whose int is 0.
			this.avatar_border = (Model.Season.AvatarBorder)dbObject.GetInt("avatar_border", 0);
		}

        /// <summary>
        /// Every key is the prefix plus the field name. The "!" key with a null value marks that
        /// the object is present. Dictionary.Add throws on a duplicate key, so each prefix can be
        /// written only once per dictionary.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "id", id);
            _dict.Add(_prefix + "username", username);
            _dict.Add(_prefix + "usercode", usercode);
            _dict.Add(_prefix + "avatar", avatar);
            _dict.Add(_prefix + "flag", flag);
            _dict.Add(_prefix + "rank", rank.ToString());
            _dict.Add(_prefix + "wish", wish);
            // The whole win list goes into one string value of "1" and "0" characters, which
            // DeserializeFromStrDictionary reads back one character per flag.
            _dict.Add(_prefix + "last_wins", InGame.Utils.TextUtils.FormatConvert(last_wins, (b)=>(b ? "1" : "0"), string.Empty, string.Empty, string.Empty));
            _dict.Add(_prefix + "is_online", is_online ? "1" : "0");
            _dict.Add(_prefix + "xp", xp.ToString());
            _dict.Add(_prefix + "elo", elo.ToString());
            // When there is no clan, no "clan." keys are written.
            if(clan != null) {
                clan.SerializeIntoStrDictionary(_dict, _prefix + "clan.");
            }
            _dict.Add(_prefix + "season", season.ToString());
            // A collection stores its length under "@n" and each item under its index. For
            // example, with prefix "p." and two items, the keys are "p.collectibles@n" = "2", then
            // keys starting "p.collectibles@0." and "p.collectibles@1.".
            _dict.Add(_prefix + "collectibles@n", collectibles.Count.ToString());
            for(int i = 0; i < collectibles.Count; ++i) {
                var _val = collectibles[i];
                if(_val != null) {
                    _val.SerializeIntoStrDictionary(_dict, _prefix + "collectibles@" + i.ToString() + ".");
                }
            }
            _dict.Add(_prefix + "avatar_border", ((int)avatar_border).ToString());
        }

        /// <summary>
        /// Returns null only when the "!" marker for this prefix is missing. After that, a missing
        /// field key makes the indexer throw KeyNotFoundException, and a non-numeric number makes
        /// int.Parse throw FormatException.
        /// </summary>
        public static PublicProfile DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if(!_dict.ContainsKey(_prefix + "!")) {
                return null;
            }
            PublicProfile obj = new PublicProfile();
            obj.id = _dict[_prefix + "id"];
            obj.username = _dict[_prefix + "username"];
            obj.usercode = _dict[_prefix + "usercode"];
            obj.avatar = _dict[_prefix + "avatar"];
            obj.flag = _dict[_prefix + "flag"];
            obj.rank = int.Parse(_dict[_prefix + "rank"]);
            obj.wish = _dict[_prefix + "wish"];
            // Each character becomes one flag: '1' gives true and any other character gives false.
            obj.last_wins = _dict[_prefix + "last_wins"].Select(b => b == '1').ToList();
            obj.is_online = _dict[_prefix + "is_online"] == "1";
            obj.xp = int.Parse(_dict[_prefix + "xp"]);
            obj.elo = int.Parse(_dict[_prefix + "elo"]);
            obj.clan = PlayerClan.DeserializeFromStrDictionary(_dict, _prefix + "clan.");
            obj.season = int.Parse(_dict[_prefix + "season"]);
            // Reads each item from its own indexed prefix, in order from 0 up to the stored count.
            int collectibles_N = int.Parse(_dict[_prefix + "collectibles@n"]);
            obj.collectibles = new List<Collectible>();
            for(int i = 0; i < collectibles_N; ++i) {
                obj.collectibles.Add(Collectible.DeserializeFromStrDictionary(_dict, _prefix + "collectibles@" + i.ToString() + "."));
            }
            obj.avatar_border = (Model.Season.AvatarBorder)int.Parse(_dict[_prefix + "avatar_border"]);
            return obj;
        }

		/// <summary>
		/// Compares every field by value, and compares lists item by item in order with
		/// SequenceEqual.
		/// </summary>
		public override bool Equals (object other)
		{
			var v = other as PublicProfile;
			if(v == null)
				return false;
			// A null clan on this side matches only a null clan on the other side.
			return id.Equals(v.id)
			&& username.Equals(v.username)
			&& usercode.Equals(v.usercode)
			&& avatar.Equals(v.avatar)
			&& flag.Equals(v.flag)
			&& rank.Equals(v.rank)
			&& wish.Equals(v.wish)
			&& last_wins.SequenceEqual(v.last_wins)
			&& is_online.Equals(v.is_online)
			&& xp.Equals(v.xp)
			&& elo.Equals(v.elo)
			&& object.Equals(clan, v.clan)
			&& unlocked_heroes.SequenceEqual(v.unlocked_heroes)
			&& season.Equals(v.season)
			&& collectibles.SequenceEqual(v.collectibles)
			&& avatar_border.Equals(v.avatar_border);
		}

		/// <summary>
		/// Lists add a hash of their items in order, so two profiles that are Equal hash the same.
		/// </summary>
		public override int GetHashCode ()
		{
			// With unchecked, the repeated multiply-by-7 wraps around on overflow instead of
			// throwing, even inside a checked context.
			unchecked {
				int hc = 13;
				hc = hc * 7 + id.GetHashCode();
				hc = hc * 7 + username.GetHashCode();
				hc = hc * 7 + usercode.GetHashCode();
				hc = hc * 7 + avatar.GetHashCode();
				hc = hc * 7 + flag.GetHashCode();
				hc = hc * 7 + rank.GetHashCode();
				hc = hc * 7 + wish.GetHashCode();
				hc = hc * 7 + last_wins.ItemsHash();
				hc = hc * 7 + is_online.GetHashCode();
				hc = hc * 7 + xp.GetHashCode();
				hc = hc * 7 + elo.GetHashCode();
				hc = hc * 7 + (clan == null ? 0 : clan.GetHashCode());
				hc = hc * 7 + unlocked_heroes.ItemsHash();
				hc = hc * 7 + season.GetHashCode();
				hc = hc * 7 + collectibles.ItemsHash();
				hc = hc * 7 + avatar_border.GetHashCode();
				return hc;
			}
		}

		/// <summary>
		/// Writes this profile into a new message and parses it into a new profile. The copy is
		/// only as complete as the Serialize and ParseFromMessage pair.
		/// </summary>
		public PublicProfile Copy ()
		{
			var message = Message.Create("PublicProfile");
			Serialize (message);
			var ret = new PublicProfile ();
			uint zero = 0;
			ret.ParseFromMessage (message, ref zero);
			return ret;
		}

    }

}
