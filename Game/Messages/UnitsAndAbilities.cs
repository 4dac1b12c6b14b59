/*
 * Defines two message types: a unit's stats and an area-attack block nested inside them. Each type
 * can be written to and read from three representations: a positional ServiceMessages.Message, a
 * name-keyed Persistence.DatabaseObject, and a flat string dictionary. Each representation has a
 * matched write and read method. UnitStats hands its nested AreaAttack, ProjectileParams and
 * HitParams to their own methods at fixed points in its field order. The positional format carries
 * no field names, so writer and reader must visit fields in the same order, while the other two
 * formats look fields up by key. Copy reuses the positional pair to build an independent object.
 */
using System.Linq;


namespace Messages
{
	/// <summary>
	/// Holds one unit's numbers plus three optional nested blocks. Any of those references may be
	/// null, and every format records whether each one is present.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay ("{name}.Stats")]
	public class UnitStats : ServiceMessages.IMessage
	{
		public string name = string.Empty;
		public float range;
		public float hysteresis;
		public int dps;
		public int magic_dps;
		public float resistance;
		public float magic_resistance;
		public float speed;
		public float attack_rate;
		public float charge;
		public float recover;
		public float radius;
		public int hp;
		public int hp_regen;
		public float mana_reload_rate;
		public float shield;
		public float shield_regen;
		public float shield_regen_time;
		public int multiplicity = 0;
		/// <summary>
		/// Kept in order. Every format writes these as a sequence, and Equals compares them
		/// position by position.
		/// </summary>
		public System.Collections.Generic.List<float> tier_cooldowns = new System.Collections.Generic.List<float>();
		public AreaAttack areaAttack = null;
		public ProjectileParams projectile_params = null;
		public HitParams hitParams = null;
		public bool continuous = false;
		public System.Collections.Generic.List<string> statModifiers = new System.Collections.Generic.List<string>();
		/// <summary>
		/// Written and stored as its int value in every format, and cast back from int when read.
		/// </summary>
		public Common.Element element;
		/// <summary>
		/// -1 is the default here and is also the fallback FromDatabaseObject uses when the key is
		/// missing.
		/// </summary>
		public float lifeTime = -1;

		public UnitStats () {}

		/// <summary>
		/// Writes each value as one positional slot, in exactly the order ParseFromMessage reads
		/// them. Adding, removing or reordering a field here without the same change there shifts
		/// every later read.
		/// </summary>
		public void Serialize (ServiceMessages.Message message)
		{
			message.Add (name);
			message.Add (range);
			message.Add (hysteresis);
			message.Add (dps);
			message.Add (magic_dps);
			message.Add (resistance);
			message.Add (magic_resistance);
			message.Add (speed);
			message.Add (attack_rate);
			message.Add (charge);
			message.Add (recover);
			message.Add (radius);
			message.Add (hp);
			message.Add (hp_regen);
			message.Add (mana_reload_rate);
			message.Add (shield);
			message.Add (shield_regen);
			message.Add (shield_regen_time);
			message.Add (multiplicity);
			// A list goes out as a count followed by its items, and a null list is written as
			// count 0. Example: [2.0, 3.5] takes three slots: 2, 2.0, 3.5.
			message.Add (tier_cooldowns == null ? 0 : tier_cooldowns.Count ());
			if (tier_cooldowns != null) {
				foreach (var __v in tier_cooldowns) {
					message.Add (__v);
				}
			}

			// Each nested block is preceded by a bool presence flag, so the reader knows whether
			// the block's own slots follow.
			if (areaAttack != null) {
				message.Add (true);
				areaAttack.Serialize (message);
			} else {
				message.Add (false);
			}


			if (projectile_params != null) {
				message.Add (true);
				projectile_params.Serialize (message);
			} else {
				message.Add (false);
			}


			if (hitParams != null) {
				message.Add (true);
				hitParams.Serialize (message);
			} else {
				message.Add (false);
			}

			message.Add (continuous);
			message.Add (statModifiers == null ? 0 : statModifiers.Count ());
			if (statModifiers != null) {
				foreach (var __v in statModifiers) {
					message.Add (__v);
				}
			}

			// The enum travels as its underlying int, matching the cast in ParseFromMessage.
			message.Add ((int)element);
			message.Add (lifeTime);
		}

		/// <summary>
		/// Starts reading at the first slot. Use the ref overload to parse a UnitStats embedded at
		/// a later offset.
		/// </summary>
		public void ParseFromMessage (ServiceMessages.Message message)
		{
			uint offset = 0;
			ParseFromMessage (message, ref offset);
		}

		/// <summary>
		/// Consumes slots starting at offset and leaves offset just past the last one read. This is
		/// how the nested blocks, and any enclosing message, continue from the right place.
		/// </summary>
		public void ParseFromMessage (ServiceMessages.Message message, ref uint offset)
		{
			name = message.GetString (offset++);
			range = message.GetFloat (offset++);
			hysteresis = message.GetFloat (offset++);
			dps = message.GetInt (offset++);
			magic_dps = message.GetInt (offset++);
			resistance = message.GetFloat (offset++);
			magic_resistance = message.GetFloat (offset++);
			speed = message.GetFloat (offset++);
			attack_rate = message.GetFloat (offset++);
			charge = message.GetFloat (offset++);
			recover = message.GetFloat (offset++);
			radius = message.GetFloat (offset++);
			hp = message.GetInt (offset++);
			hp_regen = message.GetInt (offset++);
			mana_reload_rate = message.GetFloat (offset++);
			shield = message.GetFloat (offset++);
			shield_regen = message.GetFloat (offset++);
			shield_regen_time = message.GetFloat (offset++);
			multiplicity = message.GetInt (offset++);
			{
				// Reads the count, then that many floats. The existing list instance is cleared
				// and reused, so other references to it see the new contents.
				int __count = message.GetInt (offset++);
				if (tier_cooldowns == null) {
					tier_cooldowns = new System.Collections.Generic.List<float> ();
				} else {
					tier_cooldowns.Clear ();
				}

				for (int __i = 0; __i < __count; ++__i) {
					if (tier_cooldowns.Count > __i) {
						tier_cooldowns [__i] = message.GetFloat (offset++);
					} else {
						tier_cooldowns.Add (message.GetFloat (offset++));
					}
				}
			}

			// When the flag is true, the nested object is created if needed and filled from the
			// following slots. When it is false, no slots are read and the field keeps whatever it
			// held before.
			if (message.GetBoolean (offset++)) {
				if (areaAttack == null) {
					areaAttack = new AreaAttack ();
				}

				areaAttack.ParseFromMessage (message, ref offset);
			}

			if (message.GetBoolean (offset++)) {
				if (projectile_params == null) {
					projectile_params = new ProjectileParams ();
				}

				projectile_params.ParseFromMessage (message, ref offset);
			}

			if (message.GetBoolean (offset++)) {
				if (hitParams == null) {
					hitParams = new HitParams ();
				}

				hitParams.ParseFromMessage (message, ref offset);
			}

			// Read after the three nested blocks, matching where Serialize writes it.
			continuous = message.GetBoolean (offset++);
			{
				int __count = message.GetInt (offset++);
				if (statModifiers == null) {
					statModifiers = new System.Collections.Generic.List<string> ();
				} else {
					statModifiers.Clear ();
				}

				for (int __i = 0; __i < __count; ++__i) {
					if (statModifiers.Count > __i) {
						statModifiers [__i] = message.GetString (offset++);
					} else {
						statModifiers.Add (message.GetString (offset++));
					}
				}
			}

			element = ((Common.Element)message.GetInt (offset++));
			lifeTime = message.GetFloat (offset++);
		}

		/// <summary>
		/// Builds a name-keyed object. Field order does not matter here, but every key string must
		/// match the one FromDatabaseObject reads.
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject ()
		{
			var __object = new Persistence.DatabaseObject ();
			__object.Set ("name", name);
			__object.Set ("range", range);
			__object.Set ("hysteresis", hysteresis);
			__object.Set ("dps", dps);
			__object.Set ("magic_dps", magic_dps);
			__object.Set ("resistance", resistance);
			__object.Set ("magic_resistance", magic_resistance);
			__object.Set ("speed", speed);
			__object.Set ("attack_rate", attack_rate);
			__object.Set ("charge", charge);
			__object.Set ("recover", recover);
			__object.Set ("radius", radius);
			__object.Set ("hp", hp);
			__object.Set ("hp_regen", hp_regen);
			__object.Set ("mana_reload_rate", mana_reload_rate);
			__object.Set ("shield", shield);
			__object.Set ("shield_regen", shield_regen);
			__object.Set ("shield_regen_time", shield_regen_time);
			__object.Set ("multiplicity", multiplicity);
			// This local array shadows the field, which is why the next line uses
			// this.tier_cooldowns.
			var tier_cooldowns = new Persistence.DatabaseArray ();
			this.tier_cooldowns.ForEach (o => tier_cooldowns.Add (o));
			__object.Set ("tier_cooldowns", tier_cooldowns);
			// Stores an explicit _is_null flag beside each nested object, so a reader can tell a
			// null block apart from a missing key.
			__object.Set ("areaAttack_is_null", areaAttack == null);
			if (areaAttack != null) {
				__object.Set ("areaAttack", areaAttack.ToDatabaseObject ());
			}

			__object.Set ("projectile_params_is_null", projectile_params == null);
			if (projectile_params != null) {
				__object.Set ("projectile_params", projectile_params.ToDatabaseObject ());
			}

			__object.Set ("hitParams_is_null", hitParams == null);
			if (hitParams != null) {
				__object.Set ("hitParams", hitParams.ToDatabaseObject ());
			}

			__object.Set ("continuous", continuous);
			var statModifiers = new Persistence.DatabaseArray ();
			this.statModifiers.ForEach (o => statModifiers.Add (o));
			__object.Set ("statModifiers", statModifiers);
			__object.Set ("element", (int)element);
			__object.Set ("lifeTime", lifeTime);
			return __object;
		}

		/// <summary>
		/// Reads each field by key, with a default for missing keys: 0 for numbers, an empty string
		/// for name, false for continuous and -1 for lifeTime.
		/// </summary>
		public void FromDatabaseObject (Persistence.DatabaseObject dbObject)
		{
			bool __true = true;
			System.Nullable<bool> __b;
			name = dbObject.GetString ("name", string.Empty);
			range = dbObject.GetFloat ("range", 0.0f);
			hysteresis = dbObject.GetFloat ("hysteresis", 0.0f);
			dps = dbObject.GetInt ("dps", 0);
			magic_dps = dbObject.GetInt ("magic_dps", 0);
			resistance = dbObject.GetFloat ("resistance", 0.0f);
			magic_resistance = dbObject.GetFloat ("magic_resistance", 0.0f);
			speed = dbObject.GetFloat ("speed", 0.0f);
			attack_rate = dbObject.GetFloat ("attack_rate", 0.0f);
			charge = dbObject.GetFloat ("charge", 0.0f);
			recover = dbObject.GetFloat ("recover", 0.0f);
			radius = dbObject.GetFloat ("radius", 0.0f);
			hp = dbObject.GetInt ("hp", 0);
			hp_regen = dbObject.GetInt ("hp_regen", 0);
			mana_reload_rate = dbObject.GetFloat ("mana_reload_rate", 0.0f);
			shield = dbObject.GetFloat ("shield", 0.0f);
			shield_regen = dbObject.GetFloat ("shield_regen", 0.0f);
			shield_regen_time = dbObject.GetFloat ("shield_regen_time", 0.0f);
			multiplicity = dbObject.GetInt ("multiplicity", 0);
			{
				// Appends each stored float to the current list. A missing array leaves the list
				// as it was.
				var __a = dbObject.GetArray ("tier_cooldowns");
				if (__a != null) {
					for (int __i = 0; __i < __a.Count (); ++__i) {
						tier_cooldowns.Add (__a.GetFloat (__i));
					}
				}
			}

			// Each nested block has three outcomes. A true flag sets the field to null. Otherwise,
			// a stored object is read into the existing or a new instance. If neither key exists,
			// the field is left unchanged.
			if ((__b = dbObject.GetBool ("areaAttack_is_null")) != null && __b.Value == __true && __b.HasValue) {
				if (areaAttack != null) {
					areaAttack = null;
				}
			} else if (dbObject.Contains ("areaAttack")) {
				if (areaAttack == null) {
					areaAttack = new AreaAttack ();
				}

				areaAttack.FromDatabaseObject (dbObject.GetObject ("areaAttack"));
			}

			if ((__b = dbObject.GetBool ("projectile_params_is_null")) != null && __b.Value == __true && __b.HasValue) {
				if (projectile_params != null) {
					projectile_params = null;
				}
			} else if (dbObject.Contains ("projectile_params")) {
				if (projectile_params == null) {
					projectile_params = new ProjectileParams ();
				}

				projectile_params.FromDatabaseObject (dbObject.GetObject ("projectile_params"));
			}

			if ((__b = dbObject.GetBool ("hitParams_is_null")) != null && __b.Value == __true && __b.HasValue) {
				if (hitParams != null) {
					hitParams = null;
				}
			} else if (dbObject.Contains ("hitParams")) {
				if (hitParams == null) {
					hitParams = new HitParams ();
				}

				hitParams.FromDatabaseObject (dbObject.GetObject ("hitParams"));
			}

			continuous = dbObject.GetBool ("continuous", false);
			{
				var __a = dbObject.GetArray ("statModifiers");
				if (__a != null) {
					for (int __i = 0; __i < __a.Count (); ++__i) {
						statModifiers.Add (__a.GetString (__i));
					}
				}
			}

			// A missing element key gives the enum value whose int is 0.
			element = ((Common.Element)dbObject.GetInt ("element", 0));
			lifeTime = dbObject.GetFloat ("lifeTime", -1.0f);
		}

		/// <summary>
		/// Flattens the object into string entries whose keys start with _prefix. Nested blocks add
		/// their own entries under the prefix plus their field name and a dot, for example
		/// areaAttack.radius. Dictionary.Add throws on a duplicate key, so a given prefix can be
		/// written only once into one dictionary.
		/// </summary>
		public void SerializeIntoStrDictionary (System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "")
		{
			// The '!' key, with a null value, marks that an object exists at this prefix.
			// DeserializeFromStrDictionary returns null when this key is absent.
			_dict.Add (_prefix + "!", null);
			_dict.Add (_prefix + "name", name);
			// The 'R' format with the invariant culture produces text that float.Parse, also with
			// the invariant culture, turns back into the same value whatever the machine's locale.
			_dict.Add (_prefix + "range", range.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "hysteresis", hysteresis.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "dps", dps.ToString ());
			_dict.Add (_prefix + "magic_dps", magic_dps.ToString ());
			_dict.Add (_prefix + "resistance", resistance.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "magic_resistance", magic_resistance.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "speed", speed.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "attack_rate", attack_rate.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "charge", charge.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "recover", recover.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "radius", radius.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "hp", hp.ToString ());
			_dict.Add (_prefix + "hp_regen", hp_regen.ToString ());
			_dict.Add (_prefix + "mana_reload_rate", mana_reload_rate.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "shield", shield.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "shield_regen", shield_regen.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "shield_regen_time", shield_regen_time.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "multiplicity", multiplicity.ToString ());
			// The reader splits this entry on ';' and drops empty pieces, so the formatted values
			// must come out ';'-separated.
			_dict.Add (_prefix + "tier_cooldowns", InGame.Utils.TextUtils.FormatConvert (tier_cooldowns, (float v) => {
				return v.ToString ("R", System.Globalization.CultureInfo.InvariantCulture);
			}, string.Empty, string.Empty, ";", null));
			// A null nested block writes nothing, so its '!' marker is absent and the reader gets
			// null back for it.
			if (areaAttack != null) {
				(areaAttack).SerializeIntoStrDictionary (_dict, _prefix + "areaAttack.");
			}

			if (projectile_params != null) {
				(projectile_params).SerializeIntoStrDictionary (_dict, _prefix + "projectile_params.");
			}

			if (hitParams != null) {
				(hitParams).SerializeIntoStrDictionary (_dict, _prefix + "hitParams.");
			}

			// Booleans are written as "1" or "0". The reader treats only "1" as true.
			_dict.Add (_prefix + "continuous", continuous ? "1" : "0");
			// Each string gets its own key instead of a joined entry. For two modifiers this
			// writes statModifiers@n = "2", then statModifiers@0 and statModifiers@1.
			_dict.Add (_prefix + "statModifiers@n", statModifiers.Count.ToString ());
			for (int i = 0; i < statModifiers.Count; ++i) {
				_dict.Add (_prefix + "statModifiers@" + i.ToString (), statModifiers [i]);
			}

			_dict.Add (_prefix + "element", ((int)element).ToString ());
			_dict.Add (_prefix + "lifeTime", lifeTime.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Returns null when the '!' marker for this prefix is missing. Otherwise every other key
		/// is read through the indexer, so a missing key throws KeyNotFoundException and malformed
		/// number text throws from Parse.
		/// </summary>
		public static UnitStats DeserializeFromStrDictionary (System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey (_prefix + "!")) {
				return null;
			}
			var __message = new UnitStats ();
			__message.name = _dict [_prefix + "name"];
			__message.range = float.Parse (_dict [_prefix + "range"], System.Globalization.CultureInfo.InvariantCulture);
			__message.hysteresis = float.Parse (_dict [_prefix + "hysteresis"], System.Globalization.CultureInfo.InvariantCulture);
			__message.dps = int.Parse (_dict [_prefix + "dps"]);
			__message.magic_dps = int.Parse (_dict [_prefix + "magic_dps"]);
			__message.resistance = float.Parse (_dict [_prefix + "resistance"], System.Globalization.CultureInfo.InvariantCulture);
			__message.magic_resistance = float.Parse (_dict [_prefix + "magic_resistance"], System.Globalization.CultureInfo.InvariantCulture);
			__message.speed = float.Parse (_dict [_prefix + "speed"], System.Globalization.CultureInfo.InvariantCulture);
			__message.attack_rate = float.Parse (_dict [_prefix + "attack_rate"], System.Globalization.CultureInfo.InvariantCulture);
			__message.charge = float.Parse (_dict [_prefix + "charge"], System.Globalization.CultureInfo.InvariantCulture);
			__message.recover = float.Parse (_dict [_prefix + "recover"], System.Globalization.CultureInfo.InvariantCulture);
			__message.radius = float.Parse (_dict [_prefix + "radius"], System.Globalization.CultureInfo.InvariantCulture);
			__message.hp = int.Parse (_dict [_prefix + "hp"]);
			__message.hp_regen = int.Parse (_dict [_prefix + "hp_regen"]);
			__message.mana_reload_rate = float.Parse (_dict [_prefix + "mana_reload_rate"], System.Globalization.CultureInfo.InvariantCulture);
			__message.shield = float.Parse (_dict [_prefix + "shield"], System.Globalization.CultureInfo.InvariantCulture);
			__message.shield_regen = float.Parse (_dict [_prefix + "shield_regen"], System.Globalization.CultureInfo.InvariantCulture);
			__message.shield_regen_time = float.Parse (_dict [_prefix + "shield_regen_time"], System.Globalization.CultureInfo.InvariantCulture);
			__message.multiplicity = int.Parse (_dict [_prefix + "multiplicity"]);
			// Example: "2;3.5" splits into "2" and "3.5" and parses to [2, 3.5]. An empty entry
			// gives an empty list.
			__message.tier_cooldowns = _dict [_prefix + "tier_cooldowns"].Split (new [] {
				';'
			}).Where (v => {
				return !string.IsNullOrEmpty (v);
			}).Select (v => {
				return float.Parse (v, System.Globalization.CultureInfo.InvariantCulture);
			}).ToList ();
			// Each nested reader returns null on its own when its marker is absent, which restores
			// blocks that were null when written.
			__message.areaAttack = AreaAttack.DeserializeFromStrDictionary (_dict, _prefix + "areaAttack.");
			__message.projectile_params = ProjectileParams.DeserializeFromStrDictionary (_dict, _prefix + "projectile_params.");
			__message.hitParams = HitParams.DeserializeFromStrDictionary (_dict, _prefix + "hitParams.");
			__message.continuous = _dict [_prefix + "continuous"] == "1";
			// Reads exactly the announced count of indexed keys, from @0 up to @(n-1).
			int __n_statModifiers = int.Parse (_dict [_prefix + "statModifiers@n"]);
			__message.statModifiers = new System.Collections.Generic.List<string> ();
			for (int i = 0; i < __n_statModifiers; ++i) {
				__message.statModifiers.Add (_dict [_prefix + "statModifiers@" + i.ToString ()]);
			}

			__message.element = (Common.Element)int.Parse (_dict [_prefix + "element"]);
			__message.lifeTime = float.Parse (_dict [_prefix + "lifeTime"], System.Globalization.CultureInfo.InvariantCulture);
			return __message;
		}

		/// <summary>
		/// Compares fields by value. Floats use float.Equals, and the two lists are compared
		/// element by element in order.
		/// </summary>
		public override bool Equals (object other)
		{
			var __other = other as UnitStats;
			return __other != null && name.Equals (__other.name) && range.Equals (__other.range) && hysteresis.Equals (__other.hysteresis) && dps.Equals (__other.dps) && magic_dps.Equals (__other.magic_dps) && resistance.Equals (__other.resistance) && magic_resistance.Equals (__other.magic_resistance) && speed.Equals (__other.speed) && attack_rate.Equals (__other.attack_rate) && charge.Equals (__other.charge) && recover.Equals (__other.recover) && radius.Equals (__other.radius) && hp.Equals (__other.hp) && hp_regen.Equals (__other.hp_regen) && mana_reload_rate.Equals (__other.mana_reload_rate) && shield.Equals (__other.shield) && shield_regen.Equals (__other.shield_regen) && shield_regen_time.Equals (__other.shield_regen_time) && multiplicity.Equals (__other.multiplicity) && tier_cooldowns.SequenceEqual (__other.tier_cooldowns) && (areaAttack == null || areaAttack.Equals (__other.areaAttack)) && (projectile_params == null || projectile_params.Equals (__other.projectile_params)) && (hitParams == null || hitParams.Equals (__other.hitParams)) && continuous.Equals (__other.continuous) && statModifiers.SequenceEqual (__other.statModifiers) && element.Equals (__other.element) && lifeTime.Equals (__other.lifeTime);
		}


		/// <summary>
		/// Folds field hashes as h = h*7 + hash, starting from 13, in the same field order as
		/// Serialize. A null nested block contributes 0.
		/// </summary>
		public override int GetHashCode ()
		{
			int __h = 13;
			__h = (__h * 7) + name.GetHashCode ();
			__h = (__h * 7) + range.GetHashCode ();
			__h = (__h * 7) + hysteresis.GetHashCode ();
			__h = (__h * 7) + dps.GetHashCode ();
			__h = (__h * 7) + magic_dps.GetHashCode ();
			__h = (__h * 7) + resistance.GetHashCode ();
			__h = (__h * 7) + magic_resistance.GetHashCode ();
			__h = (__h * 7) + speed.GetHashCode ();
			__h = (__h * 7) + attack_rate.GetHashCode ();
			__h = (__h * 7) + charge.GetHashCode ();
			__h = (__h * 7) + recover.GetHashCode ();
			__h = (__h * 7) + radius.GetHashCode ();
			__h = (__h * 7) + hp.GetHashCode ();
			__h = (__h * 7) + hp_regen.GetHashCode ();
			__h = (__h * 7) + mana_reload_rate.GetHashCode ();
			__h = (__h * 7) + shield.GetHashCode ();
			__h = (__h * 7) + shield_regen.GetHashCode ();
			__h = (__h * 7) + shield_regen_time.GetHashCode ();
			__h = (__h * 7) + multiplicity.GetHashCode ();
			__h = (__h * 7) + tier_cooldowns.GetHashCode ();
			__h = (__h * 7) + (areaAttack == null ? 0 : areaAttack.GetHashCode ());
			__h = (__h * 7) + (projectile_params == null ? 0 : projectile_params.GetHashCode ());
			__h = (__h * 7) + (hitParams == null ? 0 : hitParams.GetHashCode ());
			__h = (__h * 7) + continuous.GetHashCode ();
			__h = (__h * 7) + statModifiers.GetHashCode ();
			__h = (__h * 7) + element.GetHashCode ();
			__h = (__h * 7) + lifeTime.GetHashCode ();
			return __h;
		}


		/// <summary>
		/// Makes a deep copy by writing this object into a fresh message and parsing it into a new
		/// instance, so nested blocks and lists are rebuilt rather than shared. A field that
		/// Serialize and ParseFromMessage do not handle is not carried into the copy.
		/// </summary>
		public UnitStats Copy ()
		{
			var __message_copy = ServiceMessages.Message.Create ("UnitStats");
			Serialize (__message_copy);
			var __copy = new UnitStats ();
			uint offset = 0;
			__copy.ParseFromMessage (__message_copy, ref offset);
			return __copy;
		}

		/// <summary>
		/// Derived on each read, never stored or serialized. Example: attack_rate 1.5, charge 0.5
		/// and recover 0.25 give 0.75. The result is negative when charge plus recover exceed
		/// attack_rate.
		/// </summary>
		public float attack_idle
		{
			get {
				return attack_rate - charge - recover;
			}
		}
	}

	/// <summary>
	/// Three floats nested inside UnitStats. It follows the same set of write and read pairs, and
	/// each field takes one slot in the positional message.
	/// </summary>
	public class AreaAttack : ServiceMessages.IMessage
	{
		public float radius;
		public float first;
		public float others;

		public AreaAttack () {}

		/// <summary>
		/// Writes three slots (radius, first, others) in the order ParseFromMessage reads them.
		/// UnitStats relies on exactly these slots following its presence flag.
		/// </summary>
		public void Serialize (ServiceMessages.Message message)
		{
			message.Add (radius);
			message.Add (first);
			message.Add (others);
		}

		public void ParseFromMessage (ServiceMessages.Message message)
		{
			uint offset = 0;
			ParseFromMessage (message, ref offset);
		}

		/// <summary>
		/// Advances offset by three, so the parent's read continues at its next field.
		/// </summary>
		public void ParseFromMessage (ServiceMessages.Message message, ref uint offset)
		{
			radius = message.GetFloat (offset++);
			first = message.GetFloat (offset++);
			others = message.GetFloat (offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject ()
		{
			var __object = new Persistence.DatabaseObject ();
			__object.Set ("radius", radius);
			__object.Set ("first", first);
			__object.Set ("others", others);
			return __object;
		}

		/// <summary>
		/// Missing keys read as 0.
		/// </summary>
		public void FromDatabaseObject (Persistence.DatabaseObject dbObject)
		{
			radius = dbObject.GetFloat ("radius", 0.0f);
			first = dbObject.GetFloat ("first", 0.0f);
			others = dbObject.GetFloat ("others", 0.0f);
		}

		public void SerializeIntoStrDictionary (System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "")
		{
			// Marks presence at this prefix, the same way UnitStats does, so a null AreaAttack
			// round-trips as null.
			_dict.Add (_prefix + "!", null);
			_dict.Add (_prefix + "radius", radius.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "first", first.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
			_dict.Add (_prefix + "others", others.ToString ("R", System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Returns null without the marker. Otherwise all three keys must be present, or the
		/// indexer throws.
		/// </summary>
		public static AreaAttack DeserializeFromStrDictionary (System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey (_prefix + "!")) {
				return null;
			}
			var __message = new AreaAttack ();
			__message.radius = float.Parse (_dict [_prefix + "radius"], System.Globalization.CultureInfo.InvariantCulture);
			__message.first = float.Parse (_dict [_prefix + "first"], System.Globalization.CultureInfo.InvariantCulture);
			__message.others = float.Parse (_dict [_prefix + "others"], System.Globalization.CultureInfo.InvariantCulture);
			return __message;
		}

		public override bool Equals (object other)
		{
			var __other = other as AreaAttack;
			return __other != null && radius.Equals (__other.radius) && first.Equals (__other.first) && others.Equals (__other.others);
		}


		/// <summary>
		/// With field hashes a, b and c the result is ((13*7 + a)*7 + b)*7 + c, which equals 4459 +
		/// 49a + 7b + c.
		/// </summary>
		public override int GetHashCode ()
		{
			int __h = 13;
			__h = (__h * 7) + radius.GetHashCode ();
			__h = (__h * 7) + first.GetHashCode ();
			__h = (__h * 7) + others.GetHashCode ();
			return __h;
		}


		/// <summary>
		/// Same round-trip copy as UnitStats.Copy, through a message created with the name
		/// AreaAttack.
		/// </summary>
		public AreaAttack Copy ()
		{
			var __message_copy = ServiceMessages.Message.Create ("AreaAttack");
			Serialize (__message_copy);
			var __copy = new AreaAttack ();
			uint offset = 0;
			__copy.ParseFromMessage (__message_copy, ref offset);
			return __copy;
		}
	}

}
