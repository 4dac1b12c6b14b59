/*
 * Carries an ordered list of PublicProfile objects through the same binary, database and
 * string-dictionary forms and gives it the same Equals and Copy. Each form hands every element to
 * the matching PublicProfile method. In the binary form the list is a count followed by each
 * profile's slots back to back. That works because PublicProfile.ParseFromMessage moves the shared
 * offset past exactly the slots it reads.
 */
using Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceMessages;

namespace ServiceMessages
{
    public class PublicProfileList : global::IMessage
    {

        public PublicProfileList()
		{
		}

        /// <summary>
        /// Order matters: it sets the order of the serialized output, and Equals compares the lists
        /// in order.
        /// </summary>
        public List<PublicProfile> profiles = new List<PublicProfile>();

        /// <summary>
        /// A null list is written as a count of 0 with no profiles after it.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(profiles == null ? 0 : profiles.Count());
            if(profiles != null) {
                foreach(var val in profiles) {
                    val.Serialize(message);
                }
            }
        }

		public void ParseFromMessage(Message message) {
			uint zero = 0;
			ParseFromMessage(message, ref zero);
		}

        /// <summary>
        /// The profile count is read first, then each profile reads its own run of slots and leaves
        /// offset at the start of the next one.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
			int profiles_count = message.GetInt(offset++);
            if(profiles == null) {
                profiles = new List<ServiceMessages.PublicProfile>();
            } else {
                profiles.Clear();
            }
            for(uint i = 0; i < profiles_count; ++i) {
                PublicProfile obj = null;
                if(profiles.Count > i) {
                    obj = profiles[(int)i];
                } else {
                    obj = new PublicProfile();
                    profiles.Add(obj);
                }
                obj.ParseFromMessage(message, ref offset);
            }
        }

		public DatabaseObject ToDatabaseObject() {
			var dbObject = new DatabaseObject();
			var profiles = new DatabaseArray();
			this.profiles.ForEach(o => profiles.Add(o.ToDatabaseObject()));
			dbObject.Set("profiles", profiles);
			return dbObject;
		}
		
		/// <summary>
		/// Each array element becomes a new profile appended to the current list. A missing
		/// "profiles" key adds nothing.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject) {
			var profiles = dbObject.GetArray("profiles");
			if(profiles != null) {
				for(int i = 0; i < profiles.Count(); ++i) {
					var profile = new ServiceMessages.PublicProfile();
					profile.FromDatabaseObject(profiles.GetObject(i));
					this.profiles.Add(profile);
				}
			}
		}

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "profiles@n", profiles.Count.ToString());
            for(int i = 0; i < profiles.Count; ++i) {
                var _val = profiles[i];
                if(_val != null) {
                    _val.SerializeIntoStrDictionary(_dict, _prefix + "profiles@" + i.ToString() + ".");
                }
            }
        }

        /// <summary>
        /// Returns null when this prefix's "!" marker is missing. Otherwise it rebuilds exactly the
        /// counted number of profiles, and each reads its own prefixed keys.
        /// </summary>
        public static PublicProfileList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "") {
            if(!_dict.ContainsKey(_prefix + "!")) {
                return null;
            }
            PublicProfileList obj = new PublicProfileList();
            int profiles_N = int.Parse(_dict[_prefix + "profiles@n"]);
            obj.profiles = new List<PublicProfile>();
            for(int i = 0; i < profiles_N; ++i) {
                obj.profiles.Add(PublicProfile.DeserializeFromStrDictionary(_dict, _prefix + "profiles@" + i.ToString() + "."));
            }
            return obj;
        }

		/// <summary>
		/// Two lists are equal when they hold equal profiles in the same order.
		/// </summary>
		public override bool Equals (object other)
		{
			var v = other as PublicProfileList;
			if(v == null)
				return false;
			return profiles.SequenceEqual(v.profiles);
		}

		public override int GetHashCode ()
		{
			unchecked {
				int hc = 13;
				hc = hc * 7 + profiles.GetHashCode();
				return hc;
			}
		}

		/// <summary>
		/// Builds an independent list by serializing into a new message and parsing the result into
		/// a fresh PublicProfileList.
		/// </summary>
		public PublicProfileList Copy ()
		{
			var message = Message.Create("PublicProfileList");
			Serialize (message);
			var ret = new PublicProfileList ();
			uint zero = 0;
			ret.ParseFromMessage (message, ref zero);
			return ret;
		}

    }

}
