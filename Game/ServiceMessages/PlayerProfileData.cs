/*
 * Holds a player's whole saved state as one mutable record and converts it between live objects
 * and three stored forms: a positional Message, a Persistence.DatabaseObject keyed by field name,
 * and a flat string dictionary. Serialize and ParseFromMessage walk the fields in exactly the same
 * order, because the message carries no names, only slots read at an advancing offset. Copy relies
 * on that pairing to clone a profile. The database and dictionary pairs look values up by key, so
 * their order is free but key spelling must match on both sides. Equals, GetHashCode and two unit
 * queries work directly on the same fields.
 */
namespace ServiceMessages {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
    using Common;
    
	/// <summary>
	/// Only affects how the debugger summarises an instance: device_id followed by id, username and
	/// usercode read from pub. No running code reads this attribute.
	/// </summary>
	[DebuggerDisplay("{device_id} pub[{pub.id} ({pub.username} UID:{pub.usercode})]")]
	public class PlayerProfileData : IMessage {
		/// <summary>
		/// Nothing happens here. Every starting value comes from the field initializers below:
		/// empty strings, empty lists, null nested objects, and the per-field timestamps.
		/// </summary>
		public PlayerProfileData() {
		}
		
		/// <summary>
		/// String fields start as string.Empty rather than null. Equals and GetHashCode call
		/// methods on them directly, so they are expected to stay non-null.
		/// </summary>
		public string device_id = string.Empty;
		public string facebook_id = string.Empty;
		public string gameservice_id = string.Empty;
		/// <summary>
		/// Nested objects start null. Each serializer records whether they are present: a bool slot
		/// in the message, a name_is_null key in the database object, or the absence of their guard
		/// key in the string dictionary.
		/// </summary>
		public PublicProfile pub;
		public AccumulatedScore accumulatedScore;
		public SkullBox skull_box;
		public int numBattles;
		public int currentArmy;
		/// <summary>
		/// Lists start empty rather than null. ToDatabaseObject, SerializeIntoStrDictionary, Equals
		/// and GetHashCode all use them without a null check. Serialize instead writes a count of 0
		/// for a null list.
		/// </summary>
		public List<Army> armies = new List<Army>();
		public List<Unit> units = new List<Unit>();
		public List<Unit> totem_units = new List<Unit>();
		/// <summary>
		/// Internal rather than public, yet every format in this class writes and reads it like the
		/// other unit lists, and Equals compares it.
		/// </summary>
		internal List<Unit> disabled_units = new List<Unit>();
		public UnitUpgrade unit_upgrade;
		public int gems;
		public List<Material> materials = new List<Material>();
		public List<Token> tokens = new List<Token>();
		public bool xp_level_up;
		public int xp_level_up_nlevels;
		public List<Gacha> gachas = new List<Gacha>();
		/// <summary>
		/// Initialised to the moment the instance is built. FromDatabaseObject uses the current UTC
		/// time as its fallback for this key too, so a fresh profile and one loaded without the key
		/// both start at "now".
		/// </summary>
		public DateTime last_free_gacha = DateTime.UtcNow;
		public int unlock_preset;
		public int gacha_unlocker_throws;
		public DateTime last_unlock_date = DateTime.UtcNow;
		public GuaranteedGacha guaranteed_box;
		public int tournament_energy;
		/// <summary>
		/// Starts at DateTime.MinValue, the same fallback FromDatabaseObject uses when the key is
		/// absent.
		/// </summary>
		public DateTime last_tournament_energy_refresh = DateTime.MinValue;
		public bool new_season;
		public int last_season_rank;
		public int last_season_pos_solo;
		public int last_season_pos_clan;
		public List<QuestProgress> quests = new List<QuestProgress>();
		public List<Achievement> achievements = new List<Achievement>();
		public List<string> questRegister = new List<string>();
		public DateTime last_feed = DateTime.UtcNow;
		/// <summary>
		/// Stored and compared as plain text, never parsed as a date by any code here.
		/// </summary>
		public string timestamp = string.Empty;
		public int numSessions;
		public bool has_purchased;
		public DateTime last_purchase = DateTime.UtcNow;
		public string last_purchase_sku = string.Empty;
		public List<string> completed_tutorials = new List<string>();
		public string notification_token = string.Empty;
		public SponsoredHeroes sponsored;
		public string server_version = string.Empty;
		public List<string> patches = new List<string>();
		public List<string> devices = new List<string>();
		/// <summary>
		/// These four check times start at DateTime.MinValue, and FromDatabaseObject falls back to
		/// the same value for each.
		/// </summary>
		public DateTime last_inbox_check = DateTime.MinValue;
		public DateTime last_clan_inbox_check = DateTime.MinValue;
		public DateTime last_chat_check = DateTime.MinValue;
		public DateTime last_tournament_chat_check = DateTime.MinValue;
		/// <summary>
		/// Unlike the check times above, this one starts at construction time, and its database
		/// fallback is also the current UTC time.
		/// </summary>
		public DateTime last_sucessful_login = DateTime.UtcNow;
		public List<string> clanRequests = new List<string>();
		public List<string> dismissed_global_messages = new List<string>();
		public List<CampaignBattle> campaignBattles = new List<CampaignBattle>();
		public ShopBundle starter_pack;
		public ShopBundle current_bundle;
		public List<ClanCoins> clanCoins = new List<ClanCoins>();
		public ClanShopping clanShopping;
		public ClanQuestProgress clanQuest;
		/// <summary>
		/// The clan quest and clan box times here and below start at DateTime.MinValue, which is
		/// also their fallback in FromDatabaseObject.
		/// </summary>
		public DateTime clanQuestLastTaken = DateTime.MinValue;
		public bool wentOnClanQuest;
		public int clanQuestBattles;
		public DateTime clanQuestLastCheck = DateTime.MinValue;
		public DateTime clanJoinDate = DateTime.MinValue;
		public GemsSubscription gems_subscription;
		public Bundle shop_delivery;
		public CurrentBattle currentBattle;
		public ShopOffersList shopOffers;
		public SlotBoxes slot_boxes;
		public ClanBox clanBox;
		public int clanBoxLastSkulls;
		public DateTime clanBoxLastCheck = DateTime.MinValue;
		public DateTime clanBoxLastClaim = DateTime.MinValue;
		public bool migrated_v2_0;
		public bool seenElitePopup;
		/// <summary>
		/// Last field in every format. A new field has to be added to Serialize and
		/// ParseFromMessage at the same position. It also belongs in the database, dictionary,
		/// Equals and GetHashCode code.
		/// </summary>
		public List<string> beeps = new List<string>();
		
		#region Serialization
        
		/// <summary>
		/// Appends every field to message as positional slots, in declaration order. Strings, ints
		/// and bools take one slot each, and a date becomes one string slot through
		/// Common.StringDate.String. A nested object takes a bool slot, then its own slots when
		/// present. A list takes a count slot, then its items. ParseFromMessage reads this exact
		/// sequence back, so any insertion, removal or reordering here must be matched there.
		/// </summary>
		public void Serialize(Message message) {
			message.Add(this.device_id);
			message.Add(this.facebook_id);
			message.Add(this.gameservice_id);
			// Presence flag first. A lone false stands for null; true is followed by whatever
			// slots the object's own Serialize appends. Example: a null pub adds one slot, while a
			// present one adds a true slot plus its fields.
			if(this.pub != null) {
				message.Add(true);
				this.pub.Serialize (message);
			} else {
				message.Add(false);
			}
			if(this.accumulatedScore != null) {
				message.Add(true);
				this.accumulatedScore.Serialize (message);
			} else {
				message.Add(false);
			}
			if(this.skull_box != null) {
				message.Add(true);
				this.skull_box.Serialize (message);
			} else {
				message.Add(false);
			}
			// Plain ints take one slot each and are read back with GetInt at the matching offset.
			message.Add(this.numBattles);
			message.Add(this.currentArmy);
			// The count goes before the items so the reader knows how many to parse. A null list
			// is sent as 0 with no items, which reads back as an empty list. Example: two armies
			// give the slots 2, then army 0's slots, then army 1's slots.
			message.Add(this.armies == null ? 0 : this.armies.Count());
			if (this.armies != null)
				foreach(var item in this.armies)
					item.Serialize(message);
			message.Add(this.units == null ? 0 : this.units.Count());
			if (this.units != null)
				foreach(var item in this.units)
					item.Serialize(message);
			message.Add(this.totem_units == null ? 0 : this.totem_units.Count());
			if (this.totem_units != null)
				foreach(var item in this.totem_units)
					item.Serialize(message);
			// The internal disabled_units list travels like the public ones, so a copy or reload
			// keeps it.
			message.Add(this.disabled_units == null ? 0 : this.disabled_units.Count());
			if (this.disabled_units != null)
				foreach(var item in this.disabled_units)
					item.Serialize(message);
			if(this.unit_upgrade != null) {
				message.Add(true);
				this.unit_upgrade.Serialize (message);
			} else {
				message.Add(false);
			}
			message.Add(this.gems);
			message.Add(this.materials == null ? 0 : this.materials.Count());
			if (this.materials != null)
				foreach(var item in this.materials)
					item.Serialize(message);
			message.Add(this.tokens == null ? 0 : this.tokens.Count());
			if (this.tokens != null)
				foreach(var item in this.tokens)
					item.Serialize(message);
			// The bool flag and its companion int are independent slots. Nothing here keeps them
			// consistent with each other.
			message.Add(this.xp_level_up);
			message.Add(this.xp_level_up_nlevels);
			message.Add(this.gachas == null ? 0 : this.gachas.Count());
			if (this.gachas != null)
				foreach(var item in this.gachas)
					item.Serialize(message);
			// Dates travel as strings. ParseFromMessage converts them back with
			// Common.StringDate.DateTime, so both sides must keep using that pair for a value to
			// come back unchanged.
			message.Add(Common.StringDate.String(this.last_free_gacha));
			message.Add(this.unlock_preset);
			message.Add(this.gacha_unlocker_throws);
			message.Add(Common.StringDate.String(this.last_unlock_date));
			if(this.guaranteed_box != null) {
				message.Add(true);
				this.guaranteed_box.Serialize (message);
			} else {
				message.Add(false);
			}
			message.Add(this.tournament_energy);
			message.Add(Common.StringDate.String(this.last_tournament_energy_refresh));
			message.Add(this.new_season);
			message.Add(this.last_season_rank);
			message.Add(this.last_season_pos_solo);
			message.Add(this.last_season_pos_clan);
			message.Add(this.quests == null ? 0 : this.quests.Count());
			if (this.quests != null)
				foreach(var item in this.quests)
					item.Serialize(message);
			message.Add(this.achievements == null ? 0 : this.achievements.Count());
			if (this.achievements != null)
				foreach(var item in this.achievements)
					item.Serialize(message);
			message.Add(this.questRegister == null ? 0 : this.questRegister.Count());
			// String lists write each entry directly as one string slot, not through a nested
			// Serialize. Example: two entries give the slots 2, entry 0, entry 1.
			if (this.questRegister != null)
				foreach(var item in this.questRegister)
					message.Add(item);
			message.Add(Common.StringDate.String(this.last_feed));
			// timestamp is a plain string slot, unlike the DateTime fields around it, which go
			// through Common.StringDate.
			message.Add(this.timestamp);
			message.Add(this.numSessions);
			message.Add(this.has_purchased);
			message.Add(Common.StringDate.String(this.last_purchase));
			message.Add(this.last_purchase_sku);
			message.Add(this.completed_tutorials == null ? 0 : this.completed_tutorials.Count());
			if (this.completed_tutorials != null)
				foreach(var item in this.completed_tutorials)
					message.Add(item);
			message.Add(this.notification_token);
			if(this.sponsored != null) {
				message.Add(true);
				this.sponsored.Serialize (message);
			} else {
				message.Add(false);
			}
			message.Add(this.server_version);
			message.Add(this.patches == null ? 0 : this.patches.Count());
			if (this.patches != null)
				foreach(var item in this.patches)
					message.Add(item);
			message.Add(this.devices == null ? 0 : this.devices.Count());
			if (this.devices != null)
				foreach(var item in this.devices)
					message.Add(item);
			message.Add(Common.StringDate.String(this.last_inbox_check));
			message.Add(Common.StringDate.String(this.last_clan_inbox_check));
			message.Add(Common.StringDate.String(this.last_chat_check));
			message.Add(Common.StringDate.String(this.last_tournament_chat_check));
			message.Add(Common.StringDate.String(this.last_sucessful_login));
			message.Add(this.clanRequests == null ? 0 : this.clanRequests.Count());
			if (this.clanRequests != null)
				foreach(var item in this.clanRequests)
					message.Add(item);
			message.Add(this.dismissed_global_messages == null ? 0 : this.dismissed_global_messages.Count());
			if (this.dismissed_global_messages != null)
				foreach(var item in this.dismissed_global_messages)
					message.Add(item);
			message.Add(this.campaignBattles == null ? 0 : this.campaignBattles.Count());
			if (this.campaignBattles != null)
				foreach(var item in this.campaignBattles)
					item.Serialize(message);
			// The two ShopBundle fields each carry their own flag, so either one can be absent
			// without affecting the other.
			if(this.starter_pack != null) {
				message.Add(true);
				this.starter_pack.Serialize (message);
			} else {
				message.Add(false);
			}
			if(this.current_bundle != null) {
				message.Add(true);
				this.current_bundle.Serialize (message);
			} else {
				message.Add(false);
			}
			message.Add(this.clanCoins == null ? 0 : this.clanCoins.Count());
			if (this.clanCoins != null)
				foreach(var item in this.clanCoins)
					item.Serialize(message);
			if(this.clanShopping != null) {
				message.Add(true);
				this.clanShopping.Serialize (message);
			} else {
				message.Add(false);
			}
			if(this.clanQuest != null) {
				message.Add(true);
				this.clanQuest.Serialize (message);
			} else {
				message.Add(false);
			}
			// Five clan quest and clan join slots sit between the clanQuest object and
			// gems_subscription. The reader expects them in this order: date, bool, int, date,
			// date.
			message.Add(Common.StringDate.String(this.clanQuestLastTaken));
			message.Add(this.wentOnClanQuest);
			message.Add(this.clanQuestBattles);
			message.Add(Common.StringDate.String(this.clanQuestLastCheck));
			message.Add(Common.StringDate.String(this.clanJoinDate));
			if(this.gems_subscription != null) {
				message.Add(true);
				this.gems_subscription.Serialize (message);
			} else {
				message.Add(false);
			}
			if(this.shop_delivery != null) {
				message.Add(true);
				this.shop_delivery.Serialize (message);
			} else {
				message.Add(false);
			}
			if(this.currentBattle != null) {
				message.Add(true);
				this.currentBattle.Serialize (message);
			} else {
				message.Add(false);
			}
			if(this.shopOffers != null) {
				message.Add(true);
				this.shopOffers.Serialize (message);
			} else {
				message.Add(false);
			}
			if(this.slot_boxes != null) {
				message.Add(true);
				this.slot_boxes.Serialize (message);
			} else {
				message.Add(false);
			}
			// clanBox is the last optional object; the remaining slots are plain values and the
			// beeps list.
			if(this.clanBox != null) {
				message.Add(true);
				this.clanBox.Serialize (message);
			} else {
				message.Add(false);
			}
			message.Add(this.clanBoxLastSkulls);
			message.Add(Common.StringDate.String(this.clanBoxLastCheck));
			message.Add(Common.StringDate.String(this.clanBoxLastClaim));
			// Two bools, then the beeps count and entries, close the message. ParseFromMessage
			// ends on the same slots.
			message.Add(this.migrated_v2_0);
			message.Add(this.seenElitePopup);
			message.Add(this.beeps == null ? 0 : this.beeps.Count());
			if (this.beeps != null)
				foreach(var item in this.beeps)
					message.Add(item);
		}
		
		/// <summary>
		/// Convenience entry that starts at the first slot. The final offset is discarded, so when
		/// this profile is embedded in a larger message, call the ref overload instead.
		/// </summary>
		public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }
		/// <summary>
		/// Reads the slots Serialize wrote, starting at offset and leaving offset just past the
		/// last slot it used, so a caller can go on reading whatever follows. Each offset++ reads
		/// the current slot before advancing. Nested objects and list items advance offset through
		/// the ref. Fields on this instance are overwritten in place rather than a new instance
		/// being built.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset) {
			// Starting from zero, these three strings use slots 0, 1 and 2, leaving offset at 3
			// for pub's presence flag.
			this.device_id = message.GetString(offset++);
			this.facebook_id = message.GetString(offset++);
			this.gameservice_id = message.GetString(offset++);
			// When the flag is true, pub is created only if it is null, then filled from the
			// message. When the flag is false nothing is assigned, so a pub this instance already
			// held keeps its old contents.
			if (message.GetBoolean(offset++)) {
				if(this.pub == null) {
					this.pub = new PublicProfile();
				}
				this.pub.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++)) {
				if(this.accumulatedScore == null) {
					this.accumulatedScore = new AccumulatedScore();
				}
				this.accumulatedScore.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++)) {
				if(this.skull_box == null) {
					this.skull_box = new SkullBox();
				}
				this.skull_box.ParseFromMessage(message, ref offset);
			}
			// These two ints follow the three optional objects. If a nested reader uses a
			// different number of slots than its writer produced, these reads land on the wrong
			// slot.
			this.numBattles = message.GetInt(offset++);
			this.currentArmy = message.GetInt(offset++);
			// The loop compares the uint index with this int count, so a count of 0 or a negative
			// count yields an empty list.
			var armiesCount = message.GetInt(offset++);
			// A null list is replaced by a new one. An existing list is emptied, so nothing from
			// before this call survives in it.
			if(armies == null) {
				armies = new List<Army>();
			} else {
				armies.Clear();
			}
			for(uint i=0;i<armiesCount;++i) {
				Army tmp_Army = null;
				// The list was cleared just above, so Count is 0 and every element takes the else
				// branch: a new Army is appended, then filled from the message.
				if(armies.Count > i) {
					tmp_Army = armies[(int)i];
				} else {
					tmp_Army = new Army();
					armies.Add(tmp_Army);
				}
				// Each Army uses its own run of slots and advances offset past them, so the next
				// element starts right after.
				tmp_Army.ParseFromMessage(message, ref offset);
			}
			var unitsCount = message.GetInt(offset++);
			if(units == null) {
				units = new List<Unit>();
			} else {
				units.Clear();
			}
			for(uint i=0;i<unitsCount;++i) {
				Unit tmp_Unit = null;
				if(units.Count > i) {
					tmp_Unit = units[(int)i];
				} else {
					tmp_Unit = new Unit();
					units.Add(tmp_Unit);
				}
				tmp_Unit.ParseFromMessage(message, ref offset);
			}
			var totem_unitsCount = message.GetInt(offset++);
			if(totem_units == null) {
				totem_units = new List<Unit>();
			} else {
				totem_units.Clear();
			}
			for(uint i=0;i<totem_unitsCount;++i) {
				Unit tmp_Unit = null;
				if(totem_units.Count > i) {
					tmp_Unit = totem_units[(int)i];
				} else {
					tmp_Unit = new Unit();
					totem_units.Add(tmp_Unit);
				}
				tmp_Unit.ParseFromMessage(message, ref offset);
			}
			var disabled_unitsCount = message.GetInt(offset++);
			if(disabled_units == null) {
				disabled_units = new List<Unit>();
			} else {
				disabled_units.Clear();
			}
			for(uint i=0;i<disabled_unitsCount;++i) {
				Unit tmp_Unit = null;
				if(disabled_units.Count > i) {
					tmp_Unit = disabled_units[(int)i];
				} else {
					tmp_Unit = new Unit();
					disabled_units.Add(tmp_Unit);
				}
				tmp_Unit.ParseFromMessage(message, ref offset);
			}
			// Same presence-flag handling as pub. A false flag leaves any existing unit_upgrade
			// untouched.
			if (message.GetBoolean(offset++)) {
				if(this.unit_upgrade == null) {
					this.unit_upgrade = new UnitUpgrade();
				}
				this.unit_upgrade.ParseFromMessage(message, ref offset);
			}
			this.gems = message.GetInt(offset++);
			var materialsCount = message.GetInt(offset++);
			if(materials == null) {
				materials = new List<Material>();
			} else {
				materials.Clear();
			}
			for(uint i=0;i<materialsCount;++i) {
				Material tmp_Material = null;
				if(materials.Count > i) {
					tmp_Material = materials[(int)i];
				} else {
					tmp_Material = new Material();
					materials.Add(tmp_Material);
				}
				tmp_Material.ParseFromMessage(message, ref offset);
			}
			var tokensCount = message.GetInt(offset++);
			if(tokens == null) {
				tokens = new List<Token>();
			} else {
				tokens.Clear();
			}
			for(uint i=0;i<tokensCount;++i) {
				Token tmp_Token = null;
				if(tokens.Count > i) {
					tmp_Token = tokens[(int)i];
				} else {
					tmp_Token = new Token();
					tokens.Add(tmp_Token);
				}
				tmp_Token.ParseFromMessage(message, ref offset);
			}
			// Bools are read with GetBoolean from one slot, matching the single slot Serialize
			// wrote.
			this.xp_level_up = message.GetBoolean(offset++);
			this.xp_level_up_nlevels = message.GetInt(offset++);
			var gachasCount = message.GetInt(offset++);
			if(gachas == null) {
				gachas = new List<Gacha>();
			} else {
				gachas.Clear();
			}
			for(uint i=0;i<gachasCount;++i) {
				Gacha tmp_Gacha = null;
				if(gachas.Count > i) {
					tmp_Gacha = gachas[(int)i];
				} else {
					tmp_Gacha = new Gacha();
					gachas.Add(tmp_Gacha);
				}
				tmp_Gacha.ParseFromMessage(message, ref offset);
			}
			// Turns the date string back into a DateTime with the counterpart of the
			// Common.StringDate.String call in Serialize.
			this.last_free_gacha = Common.StringDate.DateTime (message.GetString(offset++));
			this.unlock_preset = message.GetInt(offset++);
			this.gacha_unlocker_throws = message.GetInt(offset++);
			this.last_unlock_date = Common.StringDate.DateTime (message.GetString(offset++));
			if (message.GetBoolean(offset++)) {
				if(this.guaranteed_box == null) {
					this.guaranteed_box = new GuaranteedGacha();
				}
				this.guaranteed_box.ParseFromMessage(message, ref offset);
			}
			this.tournament_energy = message.GetInt(offset++);
			// A date written from DateTime.MinValue comes back through the same converter, so the
			// "never" default round-trips as a string like any other date.
			this.last_tournament_energy_refresh = Common.StringDate.DateTime (message.GetString(offset++));
			this.new_season = message.GetBoolean(offset++);
			this.last_season_rank = message.GetInt(offset++);
			this.last_season_pos_solo = message.GetInt(offset++);
			this.last_season_pos_clan = message.GetInt(offset++);
			var questsCount = message.GetInt(offset++);
			if(quests == null) {
				quests = new List<QuestProgress>();
			} else {
				quests.Clear();
			}
			for(uint i=0;i<questsCount;++i) {
				QuestProgress tmp_QuestProgress = null;
				if(quests.Count > i) {
					tmp_QuestProgress = quests[(int)i];
				} else {
					tmp_QuestProgress = new QuestProgress();
					quests.Add(tmp_QuestProgress);
				}
				tmp_QuestProgress.ParseFromMessage(message, ref offset);
			}
			var achievementsCount = message.GetInt(offset++);
			if(achievements == null) {
				achievements = new List<Achievement>();
			} else {
				achievements.Clear();
			}
			for(uint i=0;i<achievementsCount;++i) {
				Achievement tmp_Achievement = null;
				if(achievements.Count > i) {
					tmp_Achievement = achievements[(int)i];
				} else {
					tmp_Achievement = new Achievement();
					achievements.Add(tmp_Achievement);
				}
				tmp_Achievement.ParseFromMessage(message, ref offset);
			}
			var questRegisterCount = message.GetInt(offset++);
			if(questRegister == null) {
				questRegister = new List<string>();
			} else {
				questRegister.Clear();
			}
			// String items are read straight from the next slot. After the Clear above, each one
			// is appended.
			for(uint i=0;i<questRegisterCount;++i) {
				if(questRegister.Count > i) {
					questRegister[(int)i] = message.GetString(offset++);
				} else {
					questRegister.Add(message.GetString(offset++));
				}
			}
			// Dates, then the plain timestamp string, then session and purchase fields, in the
			// order Serialize wrote them.
			this.last_feed = Common.StringDate.DateTime (message.GetString(offset++));
			this.timestamp = message.GetString(offset++);
			this.numSessions = message.GetInt(offset++);
			this.has_purchased = message.GetBoolean(offset++);
			this.last_purchase = Common.StringDate.DateTime (message.GetString(offset++));
			this.last_purchase_sku = message.GetString(offset++);
			var completed_tutorialsCount = message.GetInt(offset++);
			if(completed_tutorials == null) {
				completed_tutorials = new List<string>();
			} else {
				completed_tutorials.Clear();
			}
			for(uint i=0;i<completed_tutorialsCount;++i) {
				if(completed_tutorials.Count > i) {
					completed_tutorials[(int)i] = message.GetString(offset++);
				} else {
					completed_tutorials.Add(message.GetString(offset++));
				}
			}
			// notification_token sits between the tutorial list and the sponsored flag, so its
			// slot also marks where the sponsored object starts.
			this.notification_token = message.GetString(offset++);
			if (message.GetBoolean(offset++)) {
				if(this.sponsored == null) {
					this.sponsored = new SponsoredHeroes();
				}
				this.sponsored.ParseFromMessage(message, ref offset);
			}
			this.server_version = message.GetString(offset++);
			var patchesCount = message.GetInt(offset++);
			if(patches == null) {
				patches = new List<string>();
			} else {
				patches.Clear();
			}
			for(uint i=0;i<patchesCount;++i) {
				if(patches.Count > i) {
					patches[(int)i] = message.GetString(offset++);
				} else {
					patches.Add(message.GetString(offset++));
				}
			}
			var devicesCount = message.GetInt(offset++);
			if(devices == null) {
				devices = new List<string>();
			} else {
				devices.Clear();
			}
			for(uint i=0;i<devicesCount;++i) {
				if(devices.Count > i) {
					devices[(int)i] = message.GetString(offset++);
				} else {
					devices.Add(message.GetString(offset++));
				}
			}
			this.last_inbox_check = Common.StringDate.DateTime (message.GetString(offset++));
			this.last_clan_inbox_check = Common.StringDate.DateTime (message.GetString(offset++));
			this.last_chat_check = Common.StringDate.DateTime (message.GetString(offset++));
			this.last_tournament_chat_check = Common.StringDate.DateTime (message.GetString(offset++));
			this.last_sucessful_login = Common.StringDate.DateTime (message.GetString(offset++));
			var clanRequestsCount = message.GetInt(offset++);
			if(clanRequests == null) {
				clanRequests = new List<string>();
			} else {
				clanRequests.Clear();
			}
			for(uint i=0;i<clanRequestsCount;++i) {
				if(clanRequests.Count > i) {
					clanRequests[(int)i] = message.GetString(offset++);
				} else {
					clanRequests.Add(message.GetString(offset++));
				}
			}
			var dismissed_global_messagesCount = message.GetInt(offset++);
			if(dismissed_global_messages == null) {
				dismissed_global_messages = new List<string>();
			} else {
				dismissed_global_messages.Clear();
			}
			for(uint i=0;i<dismissed_global_messagesCount;++i) {
				if(dismissed_global_messages.Count > i) {
					dismissed_global_messages[(int)i] = message.GetString(offset++);
				} else {
					dismissed_global_messages.Add(message.GetString(offset++));
				}
			}
			var campaignBattlesCount = message.GetInt(offset++);
			if(campaignBattles == null) {
				campaignBattles = new List<CampaignBattle>();
			} else {
				campaignBattles.Clear();
			}
			for(uint i=0;i<campaignBattlesCount;++i) {
				CampaignBattle tmp_CampaignBattle = null;
				if(campaignBattles.Count > i) {
					tmp_CampaignBattle = campaignBattles[(int)i];
				} else {
					tmp_CampaignBattle = new CampaignBattle();
					campaignBattles.Add(tmp_CampaignBattle);
				}
				tmp_CampaignBattle.ParseFromMessage(message, ref offset);
			}
			// Two ShopBundle fields are read back to back, each guarded by its own flag slot.
			if (message.GetBoolean(offset++)) {
				if(this.starter_pack == null) {
					this.starter_pack = new ShopBundle();
				}
				this.starter_pack.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++)) {
				if(this.current_bundle == null) {
					this.current_bundle = new ShopBundle();
				}
				this.current_bundle.ParseFromMessage(message, ref offset);
			}
			var clanCoinsCount = message.GetInt(offset++);
			if(clanCoins == null) {
				clanCoins = new List<ClanCoins>();
			} else {
				clanCoins.Clear();
			}
			for(uint i=0;i<clanCoinsCount;++i) {
				ClanCoins tmp_ClanCoins = null;
				if(clanCoins.Count > i) {
					tmp_ClanCoins = clanCoins[(int)i];
				} else {
					tmp_ClanCoins = new ClanCoins();
					clanCoins.Add(tmp_ClanCoins);
				}
				tmp_ClanCoins.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++)) {
				if(this.clanShopping == null) {
					this.clanShopping = new ClanShopping();
				}
				this.clanShopping.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++)) {
				if(this.clanQuest == null) {
					this.clanQuest = new ClanQuestProgress();
				}
				this.clanQuest.ParseFromMessage(message, ref offset);
			}
			// The clan quest scalars and clanJoinDate follow the clanQuest object: date, bool,
			// int, date, date.
			this.clanQuestLastTaken = Common.StringDate.DateTime (message.GetString(offset++));
			this.wentOnClanQuest = message.GetBoolean(offset++);
			this.clanQuestBattles = message.GetInt(offset++);
			this.clanQuestLastCheck = Common.StringDate.DateTime (message.GetString(offset++));
			this.clanJoinDate = Common.StringDate.DateTime (message.GetString(offset++));
			if (message.GetBoolean(offset++)) {
				if(this.gems_subscription == null) {
					this.gems_subscription = new GemsSubscription();
				}
				this.gems_subscription.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++)) {
				if(this.shop_delivery == null) {
					this.shop_delivery = new Bundle();
				}
				this.shop_delivery.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++)) {
				if(this.currentBattle == null) {
					this.currentBattle = new CurrentBattle();
				}
				this.currentBattle.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++)) {
				if(this.shopOffers == null) {
					this.shopOffers = new ShopOffersList();
				}
				this.shopOffers.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++)) {
				if(this.slot_boxes == null) {
					this.slot_boxes = new SlotBoxes();
				}
				this.slot_boxes.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++)) {
				if(this.clanBox == null) {
					this.clanBox = new ClanBox();
				}
				this.clanBox.ParseFromMessage(message, ref offset);
			}
			// After the last optional object come one int, two dates and two bools, then the beeps
			// list closes the read.
			this.clanBoxLastSkulls = message.GetInt(offset++);
			this.clanBoxLastCheck = Common.StringDate.DateTime (message.GetString(offset++));
			this.clanBoxLastClaim = Common.StringDate.DateTime (message.GetString(offset++));
			this.migrated_v2_0 = message.GetBoolean(offset++);
			this.seenElitePopup = message.GetBoolean(offset++);
			var beepsCount = message.GetInt(offset++);
			if(beeps == null) {
				beeps = new List<string>();
			} else {
				beeps.Clear();
			}
			// When this loop ends, offset points one past the last beeps entry, where any
			// enclosing message continues.
			for(uint i=0;i<beepsCount;++i) {
				if(beeps.Count > i) {
					beeps[(int)i] = message.GetString(offset++);
				} else {
					beeps.Add(message.GetString(offset++));
				}
			}
		}
		
		#endregion
		
		#region Persistence

		/// <summary>
		/// Builds a document with named keys. Scalars are stored under their field names, and dates
		/// are stored as DateTime values rather than strings. Nested objects become their own
		/// DatabaseObject, and lists become a DatabaseArray. FromDatabaseObject looks everything up
		/// by name, so the order of Set calls does not matter.
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject(){
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("device_id", device_id);
			dbObject.Set("facebook_id", facebook_id);
			dbObject.Set("gameservice_id", gameservice_id);
			// Each nested object gets a companion name_is_null bool, and the object key itself is
			// set only when the object exists. FromDatabaseObject checks the flag first, so a
			// stored true makes the field null on load.
			dbObject.Set("pub_is_null",  this.pub == null);
			if(this.pub != null) {
				dbObject.Set("pub", pub.ToDatabaseObject());
			}
			dbObject.Set("accumulatedScore_is_null",  this.accumulatedScore == null);
			if(this.accumulatedScore != null) {
				dbObject.Set("accumulatedScore", accumulatedScore.ToDatabaseObject());
			}
			dbObject.Set("skull_box_is_null",  this.skull_box == null);
			if(this.skull_box != null) {
				dbObject.Set("skull_box", skull_box.ToDatabaseObject());
			}
			// Ints and bools are stored as their own values, with no text conversion.
			dbObject.Set("numBattles", numBattles);
			dbObject.Set("currentArmy", currentArmy);
			Persistence.DatabaseArray armies_Collection = new Persistence.DatabaseArray();
			// ForEach is called on each list directly, so every list must be non-null here. The
			// field initializers provide that; assigning null to a list would make this throw
			// NullReferenceException.
			this.armies.ForEach( o => armies_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("armies", armies_Collection);
			Persistence.DatabaseArray units_Collection = new Persistence.DatabaseArray();
			this.units.ForEach( o => units_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("units", units_Collection);
			Persistence.DatabaseArray totem_units_Collection = new Persistence.DatabaseArray();
			this.totem_units.ForEach( o => totem_units_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("totem_units", totem_units_Collection);
			Persistence.DatabaseArray disabled_units_Collection = new Persistence.DatabaseArray();
			this.disabled_units.ForEach( o => disabled_units_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("disabled_units", disabled_units_Collection);
			dbObject.Set("unit_upgrade_is_null",  this.unit_upgrade == null);
			if(this.unit_upgrade != null) {
				dbObject.Set("unit_upgrade", unit_upgrade.ToDatabaseObject());
			}
			dbObject.Set("gems", gems);
			Persistence.DatabaseArray materials_Collection = new Persistence.DatabaseArray();
			this.materials.ForEach( o => materials_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("materials", materials_Collection);
			Persistence.DatabaseArray tokens_Collection = new Persistence.DatabaseArray();
			this.tokens.ForEach( o => tokens_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("tokens", tokens_Collection);
			dbObject.Set("xp_level_up", xp_level_up);
			dbObject.Set("xp_level_up_nlevels", xp_level_up_nlevels);
			Persistence.DatabaseArray gachas_Collection = new Persistence.DatabaseArray();
			this.gachas.ForEach( o => gachas_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("gachas", gachas_Collection);
			// DateTime values go to Set unchanged, unlike Serialize, which converts them to
			// strings first.
			dbObject.Set("last_free_gacha", last_free_gacha);
			dbObject.Set("unlock_preset", unlock_preset);
			dbObject.Set("gacha_unlocker_throws", gacha_unlocker_throws);
			dbObject.Set("last_unlock_date", last_unlock_date);
			dbObject.Set("guaranteed_box_is_null",  this.guaranteed_box == null);
			if(this.guaranteed_box != null) {
				dbObject.Set("guaranteed_box", guaranteed_box.ToDatabaseObject());
			}
			dbObject.Set("tournament_energy", tournament_energy);
			dbObject.Set("last_tournament_energy_refresh", last_tournament_energy_refresh);
			dbObject.Set("new_season", new_season);
			dbObject.Set("last_season_rank", last_season_rank);
			dbObject.Set("last_season_pos_solo", last_season_pos_solo);
			dbObject.Set("last_season_pos_clan", last_season_pos_clan);
			Persistence.DatabaseArray quests_Collection = new Persistence.DatabaseArray();
			this.quests.ForEach( o => quests_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("quests", quests_Collection);
			Persistence.DatabaseArray achievements_Collection = new Persistence.DatabaseArray();
			this.achievements.ForEach( o => achievements_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("achievements", achievements_Collection);
			Persistence.DatabaseArray questRegister_Collection = new Persistence.DatabaseArray();
			// String lists store the raw strings instead of nested documents, and
			// FromDatabaseObject reads them back with GetString(i).
			this.questRegister.ForEach( o => questRegister_Collection.Add(o));
			dbObject.Set("questRegister", questRegister_Collection);
			dbObject.Set("last_feed", last_feed);
			dbObject.Set("timestamp", timestamp);
			dbObject.Set("numSessions", numSessions);
			dbObject.Set("has_purchased", has_purchased);
			dbObject.Set("last_purchase", last_purchase);
			dbObject.Set("last_purchase_sku", last_purchase_sku);
			Persistence.DatabaseArray completed_tutorials_Collection = new Persistence.DatabaseArray();
			this.completed_tutorials.ForEach( o => completed_tutorials_Collection.Add(o));
			dbObject.Set("completed_tutorials", completed_tutorials_Collection);
			dbObject.Set("notification_token", notification_token);
			dbObject.Set("sponsored_is_null",  this.sponsored == null);
			if(this.sponsored != null) {
				dbObject.Set("sponsored", sponsored.ToDatabaseObject());
			}
			dbObject.Set("server_version", server_version);
			Persistence.DatabaseArray patches_Collection = new Persistence.DatabaseArray();
			this.patches.ForEach( o => patches_Collection.Add(o));
			dbObject.Set("patches", patches_Collection);
			Persistence.DatabaseArray devices_Collection = new Persistence.DatabaseArray();
			this.devices.ForEach( o => devices_Collection.Add(o));
			dbObject.Set("devices", devices_Collection);
			dbObject.Set("last_inbox_check", last_inbox_check);
			dbObject.Set("last_clan_inbox_check", last_clan_inbox_check);
			dbObject.Set("last_chat_check", last_chat_check);
			dbObject.Set("last_tournament_chat_check", last_tournament_chat_check);
			dbObject.Set("last_sucessful_login", last_sucessful_login);
			Persistence.DatabaseArray clanRequests_Collection = new Persistence.DatabaseArray();
			this.clanRequests.ForEach( o => clanRequests_Collection.Add(o));
			dbObject.Set("clanRequests", clanRequests_Collection);
			Persistence.DatabaseArray dismissed_global_messages_Collection = new Persistence.DatabaseArray();
			this.dismissed_global_messages.ForEach( o => dismissed_global_messages_Collection.Add(o));
			dbObject.Set("dismissed_global_messages", dismissed_global_messages_Collection);
			Persistence.DatabaseArray campaignBattles_Collection = new Persistence.DatabaseArray();
			this.campaignBattles.ForEach( o => campaignBattles_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("campaignBattles", campaignBattles_Collection);
			dbObject.Set("starter_pack_is_null",  this.starter_pack == null);
			if(this.starter_pack != null) {
				dbObject.Set("starter_pack", starter_pack.ToDatabaseObject());
			}
			dbObject.Set("current_bundle_is_null",  this.current_bundle == null);
			if(this.current_bundle != null) {
				dbObject.Set("current_bundle", current_bundle.ToDatabaseObject());
			}
			Persistence.DatabaseArray clanCoins_Collection = new Persistence.DatabaseArray();
			this.clanCoins.ForEach( o => clanCoins_Collection.Add(o.ToDatabaseObject()));
			dbObject.Set("clanCoins", clanCoins_Collection);
			dbObject.Set("clanShopping_is_null",  this.clanShopping == null);
			if(this.clanShopping != null) {
				dbObject.Set("clanShopping", clanShopping.ToDatabaseObject());
			}
			dbObject.Set("clanQuest_is_null",  this.clanQuest == null);
			if(this.clanQuest != null) {
				dbObject.Set("clanQuest", clanQuest.ToDatabaseObject());
			}
			// The clan quest times and counters are plain keys beside the optional clanQuest
			// document.
			dbObject.Set("clanQuestLastTaken", clanQuestLastTaken);
			dbObject.Set("wentOnClanQuest", wentOnClanQuest);
			dbObject.Set("clanQuestBattles", clanQuestBattles);
			dbObject.Set("clanQuestLastCheck", clanQuestLastCheck);
			dbObject.Set("gems_subscription_is_null",  this.gems_subscription == null);
			if(this.gems_subscription != null) {
				dbObject.Set("gems_subscription", gems_subscription.ToDatabaseObject());
			}
			dbObject.Set("shop_delivery_is_null",  this.shop_delivery == null);
			if(this.shop_delivery != null) {
				dbObject.Set("shop_delivery", shop_delivery.ToDatabaseObject());
			}
			dbObject.Set("currentBattle_is_null",  this.currentBattle == null);
			if(this.currentBattle != null) {
				dbObject.Set("currentBattle", currentBattle.ToDatabaseObject());
			}
			dbObject.Set("shopOffers_is_null",  this.shopOffers == null);
			if(this.shopOffers != null) {
				dbObject.Set("shopOffers", shopOffers.ToDatabaseObject());
			}
			dbObject.Set("slot_boxes_is_null",  this.slot_boxes == null);
			if(this.slot_boxes != null) {
				dbObject.Set("slot_boxes", slot_boxes.ToDatabaseObject());
			}
			dbObject.Set("clanBox_is_null",  this.clanBox == null);
			if(this.clanBox != null) {
				dbObject.Set("clanBox", clanBox.ToDatabaseObject());
			}
			// Closing scalar keys come before the beeps array. Once these are set, the document
			// holds every key FromDatabaseObject asks for.
			dbObject.Set("clanBoxLastSkulls", clanBoxLastSkulls);
			dbObject.Set("clanBoxLastCheck", clanBoxLastCheck);
			dbObject.Set("clanBoxLastClaim", clanBoxLastClaim);
			dbObject.Set("migrated_v2_0", migrated_v2_0);
			dbObject.Set("seenElitePopup", seenElitePopup);
			Persistence.DatabaseArray beeps_Collection = new Persistence.DatabaseArray();
			this.beeps.ForEach( o => beeps_Collection.Add(o));
			dbObject.Set("beeps", beeps_Collection);
			return dbObject;
		}
		
		/// <summary>
		/// Loads fields from a document written by ToDatabaseObject. Scalars use typed getters with
		/// a fallback for absent keys (empty string, 0, false, or the date shown), so a document
		/// lacking a field still loads. Lists are appended to, not replaced, so this expects a
		/// fresh instance with empty lists; a second call on the same profile repeats every list
		/// item.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject){
			device_id = dbObject.GetString("device_id", string.Empty);
			facebook_id = dbObject.GetString("facebook_id", string.Empty);
			gameservice_id = dbObject.GetString("gameservice_id", string.Empty);
			// There are three outcomes. If the stored _is_null flag is true, pub becomes null.
			// Otherwise, if a pub key exists, pub is created if needed and filled from it. With
			// neither, pub keeps whatever it held.
			if(dbObject.GetBool("pub_is_null")== true && dbObject.GetBool("pub_is_null") != null){
				if(this.pub != null) {
					this.pub = null;
				}
			}else if(dbObject.Contains("pub")) {
				if(this.pub == null) {
					this.pub = new PublicProfile();
				}
				pub.FromDatabaseObject(dbObject.GetObject("pub"));
			}
			if(dbObject.GetBool("accumulatedScore_is_null")== true && dbObject.GetBool("accumulatedScore_is_null") != null){
				if(this.accumulatedScore != null) {
					this.accumulatedScore = null;
				}
			}else if(dbObject.Contains("accumulatedScore")) {
				if(this.accumulatedScore == null) {
					this.accumulatedScore = new AccumulatedScore();
				}
				accumulatedScore.FromDatabaseObject(dbObject.GetObject("accumulatedScore"));
			}
			if(dbObject.GetBool("skull_box_is_null")== true && dbObject.GetBool("skull_box_is_null") != null){
				if(this.skull_box != null) {
					this.skull_box = null;
				}
			}else if(dbObject.Contains("skull_box")) {
				if(this.skull_box == null) {
					this.skull_box = new SkullBox();
				}
				skull_box.FromDatabaseObject(dbObject.GetObject("skull_box"));
			}
			// Absent numeric keys fall back to 0.
			numBattles = dbObject.GetInt("numBattles", 0);
			currentArmy = dbObject.GetInt("currentArmy", 0);
			// When the array is null the list is left unchanged. Otherwise each element is built
			// as a new Army from the array's object at index i and appended after any items
			// already in the list.
			Persistence.DatabaseArray armies_Array = dbObject.GetArray("armies");
			if(armies_Array != null){
				for(int i=0; i<armies_Array.Count(); i++) {
					var tmpArmy = new Army();
					tmpArmy.FromDatabaseObject (armies_Array.GetObject(i));
					armies.Add(tmpArmy);
				}
			}
			Persistence.DatabaseArray units_Array = dbObject.GetArray("units");
			if(units_Array != null){
				for(int i=0; i<units_Array.Count(); i++) {
					var tmpUnit = new Unit();
					tmpUnit.FromDatabaseObject (units_Array.GetObject(i));
					units.Add(tmpUnit);
				}
			}
			Persistence.DatabaseArray totem_units_Array = dbObject.GetArray("totem_units");
			if(totem_units_Array != null){
				for(int i=0; i<totem_units_Array.Count(); i++) {
					var tmpUnit = new Unit();
					tmpUnit.FromDatabaseObject (totem_units_Array.GetObject(i));
					totem_units.Add(tmpUnit);
				}
			}
			Persistence.DatabaseArray disabled_units_Array = dbObject.GetArray("disabled_units");
			if(disabled_units_Array != null){
				for(int i=0; i<disabled_units_Array.Count(); i++) {
					var tmpUnit = new Unit();
					tmpUnit.FromDatabaseObject (disabled_units_Array.GetObject(i));
					disabled_units.Add(tmpUnit);
				}
			}
			// Same three-way handling as pub: a true flag nulls unit_upgrade, a present key fills
			// it, and neither leaves it alone.
			if(dbObject.GetBool("unit_upgrade_is_null")== true && dbObject.GetBool("unit_upgrade_is_null") != null){
				if(this.unit_upgrade != null) {
					this.unit_upgrade = null;
				}
			}else if(dbObject.Contains("unit_upgrade")) {
				if(this.unit_upgrade == null) {
					this.unit_upgrade = new UnitUpgrade();
				}
				unit_upgrade.FromDatabaseObject(dbObject.GetObject("unit_upgrade"));
			}
			gems = dbObject.GetInt("gems", 0);
			Persistence.DatabaseArray materials_Array = dbObject.GetArray("materials");
			if(materials_Array != null){
				for(int i=0; i<materials_Array.Count(); i++) {
					var tmpMaterial = new Material();
					tmpMaterial.FromDatabaseObject (materials_Array.GetObject(i));
					materials.Add(tmpMaterial);
				}
			}
			Persistence.DatabaseArray tokens_Array = dbObject.GetArray("tokens");
			if(tokens_Array != null){
				for(int i=0; i<tokens_Array.Count(); i++) {
					var tmpToken = new Token();
					tmpToken.FromDatabaseObject (tokens_Array.GetObject(i));
					tokens.Add(tmpToken);
				}
			}
			xp_level_up = dbObject.GetBool("xp_level_up", false);
			xp_level_up_nlevels = dbObject.GetInt("xp_level_up_nlevels", 0);
			Persistence.DatabaseArray gachas_Array = dbObject.GetArray("gachas");
			if(gachas_Array != null){
				for(int i=0; i<gachas_Array.Count(); i++) {
					var tmpGacha = new Gacha();
					tmpGacha.FromDatabaseObject (gachas_Array.GetObject(i));
					gachas.Add(tmpGacha);
				}
			}
			// Absent dates fall back field by field. Those that start at construction time fall
			// back to the current UTC time, and the rest to DateTime.MinValue, matching the field
			// initializers.
			last_free_gacha = dbObject.GetDateTime("last_free_gacha", DateTime.UtcNow);
			unlock_preset = dbObject.GetInt("unlock_preset", 0);
			gacha_unlocker_throws = dbObject.GetInt("gacha_unlocker_throws", 0);
			last_unlock_date = dbObject.GetDateTime("last_unlock_date", DateTime.UtcNow);
			if(dbObject.GetBool("guaranteed_box_is_null")== true && dbObject.GetBool("guaranteed_box_is_null") != null){
				if(this.guaranteed_box != null) {
					this.guaranteed_box = null;
				}
			}else if(dbObject.Contains("guaranteed_box")) {
				if(this.guaranteed_box == null) {
					this.guaranteed_box = new GuaranteedGacha();
				}
				guaranteed_box.FromDatabaseObject(dbObject.GetObject("guaranteed_box"));
			}
			tournament_energy = dbObject.GetInt("tournament_energy", 0);
			last_tournament_energy_refresh = dbObject.GetDateTime("last_tournament_energy_refresh", DateTime.MinValue);
			new_season = dbObject.GetBool("new_season", false);
			last_season_rank = dbObject.GetInt("last_season_rank", 0);
			last_season_pos_solo = dbObject.GetInt("last_season_pos_solo", 0);
			last_season_pos_clan = dbObject.GetInt("last_season_pos_clan", 0);
			Persistence.DatabaseArray quests_Array = dbObject.GetArray("quests");
			if(quests_Array != null){
				for(int i=0; i<quests_Array.Count(); i++) {
					var tmpQuestProgress = new QuestProgress();
					tmpQuestProgress.FromDatabaseObject (quests_Array.GetObject(i));
					quests.Add(tmpQuestProgress);
				}
			}
			Persistence.DatabaseArray achievements_Array = dbObject.GetArray("achievements");
			if(achievements_Array != null){
				for(int i=0; i<achievements_Array.Count(); i++) {
					var tmpAchievement = new Achievement();
					tmpAchievement.FromDatabaseObject (achievements_Array.GetObject(i));
					achievements.Add(tmpAchievement);
				}
			}
			// String arrays are read entry by entry with GetString(i) and appended.
			Persistence.DatabaseArray questRegister_Array = dbObject.GetArray("questRegister");
			if(questRegister_Array != null){
				for(int i=0; i<questRegister_Array.Count(); i++) {
					questRegister.Add(questRegister_Array.GetString(i));
				}
			}
			// last_feed and last_purchase fall back to now; timestamp and the SKU fall back to an
			// empty string.
			last_feed = dbObject.GetDateTime("last_feed", DateTime.UtcNow);
			timestamp = dbObject.GetString("timestamp", string.Empty);
			numSessions = dbObject.GetInt("numSessions", 0);
			has_purchased = dbObject.GetBool("has_purchased", false);
			last_purchase = dbObject.GetDateTime("last_purchase", DateTime.UtcNow);
			last_purchase_sku = dbObject.GetString("last_purchase_sku", string.Empty);
			Persistence.DatabaseArray completed_tutorials_Array = dbObject.GetArray("completed_tutorials");
			if(completed_tutorials_Array != null){
				for(int i=0; i<completed_tutorials_Array.Count(); i++) {
					completed_tutorials.Add(completed_tutorials_Array.GetString(i));
				}
			}
			notification_token = dbObject.GetString("notification_token", string.Empty);
			// A true sponsored_is_null flag makes sponsored null, which also stops
			// AllAvailableUnits from adding sponsored units.
			if(dbObject.GetBool("sponsored_is_null")== true && dbObject.GetBool("sponsored_is_null") != null){
				if(this.sponsored != null) {
					this.sponsored = null;
				}
			}else if(dbObject.Contains("sponsored")) {
				if(this.sponsored == null) {
					this.sponsored = new SponsoredHeroes();
				}
				sponsored.FromDatabaseObject(dbObject.GetObject("sponsored"));
			}
			server_version = dbObject.GetString("server_version", string.Empty);
			Persistence.DatabaseArray patches_Array = dbObject.GetArray("patches");
			if(patches_Array != null){
				for(int i=0; i<patches_Array.Count(); i++) {
					patches.Add(patches_Array.GetString(i));
				}
			}
			Persistence.DatabaseArray devices_Array = dbObject.GetArray("devices");
			if(devices_Array != null){
				for(int i=0; i<devices_Array.Count(); i++) {
					devices.Add(devices_Array.GetString(i));
				}
			}
			last_inbox_check = dbObject.GetDateTime("last_inbox_check", DateTime.MinValue);
			last_clan_inbox_check = dbObject.GetDateTime("last_clan_inbox_check", DateTime.MinValue);
			last_chat_check = dbObject.GetDateTime("last_chat_check", DateTime.MinValue);
			last_tournament_chat_check = dbObject.GetDateTime("last_tournament_chat_check", DateTime.MinValue);
			last_sucessful_login = dbObject.GetDateTime("last_sucessful_login", DateTime.UtcNow);
			Persistence.DatabaseArray clanRequests_Array = dbObject.GetArray("clanRequests");
			if(clanRequests_Array != null){
				for(int i=0; i<clanRequests_Array.Count(); i++) {
					clanRequests.Add(clanRequests_Array.GetString(i));
				}
			}
			Persistence.DatabaseArray dismissed_global_messages_Array = dbObject.GetArray("dismissed_global_messages");
			if(dismissed_global_messages_Array != null){
				for(int i=0; i<dismissed_global_messages_Array.Count(); i++) {
					dismissed_global_messages.Add(dismissed_global_messages_Array.GetString(i));
				}
			}
			Persistence.DatabaseArray campaignBattles_Array = dbObject.GetArray("campaignBattles");
			if(campaignBattles_Array != null){
				for(int i=0; i<campaignBattles_Array.Count(); i++) {
					var tmpCampaignBattle = new CampaignBattle();
					tmpCampaignBattle.FromDatabaseObject (campaignBattles_Array.GetObject(i));
					campaignBattles.Add(tmpCampaignBattle);
				}
			}
			// The two ShopBundle fields are restored independently, each under its own key and
			// flag.
			if(dbObject.GetBool("starter_pack_is_null")== true && dbObject.GetBool("starter_pack_is_null") != null){
				if(this.starter_pack != null) {
					this.starter_pack = null;
				}
			}else if(dbObject.Contains("starter_pack")) {
				if(this.starter_pack == null) {
					this.starter_pack = new ShopBundle();
				}
				starter_pack.FromDatabaseObject(dbObject.GetObject("starter_pack"));
			}
			if(dbObject.GetBool("current_bundle_is_null")== true && dbObject.GetBool("current_bundle_is_null") != null){
				if(this.current_bundle != null) {
					this.current_bundle = null;
				}
			}else if(dbObject.Contains("current_bundle")) {
				if(this.current_bundle == null) {
					this.current_bundle = new ShopBundle();
				}
				current_bundle.FromDatabaseObject(dbObject.GetObject("current_bundle"));
			}
			Persistence.DatabaseArray clanCoins_Array = dbObject.GetArray("clanCoins");
			if(clanCoins_Array != null){
				for(int i=0; i<clanCoins_Array.Count(); i++) {
					var tmpClanCoins = new ClanCoins();
					tmpClanCoins.FromDatabaseObject (clanCoins_Array.GetObject(i));
					clanCoins.Add(tmpClanCoins);
				}
			}
			if(dbObject.GetBool("clanShopping_is_null")== true && dbObject.GetBool("clanShopping_is_null") != null){
				if(this.clanShopping != null) {
					this.clanShopping = null;
				}
			}else if(dbObject.Contains("clanShopping")) {
				if(this.clanShopping == null) {
					this.clanShopping = new ClanShopping();
				}
				clanShopping.FromDatabaseObject(dbObject.GetObject("clanShopping"));
			}
			if(dbObject.GetBool("clanQuest_is_null")== true && dbObject.GetBool("clanQuest_is_null") != null){
				if(this.clanQuest != null) {
					this.clanQuest = null;
				}
			}else if(dbObject.Contains("clanQuest")) {
				if(this.clanQuest == null) {
					this.clanQuest = new ClanQuestProgress();
				}
				clanQuest.FromDatabaseObject(dbObject.GetObject("clanQuest"));
			}
			// Absent clan quest keys give DateTime.MinValue, false and 0.
			clanQuestLastTaken = dbObject.GetDateTime("clanQuestLastTaken", DateTime.MinValue);
			wentOnClanQuest = dbObject.GetBool("wentOnClanQuest", false);
			clanQuestBattles = dbObject.GetInt("clanQuestBattles", 0);
			clanQuestLastCheck = dbObject.GetDateTime("clanQuestLastCheck", DateTime.MinValue);
			if(dbObject.GetBool("gems_subscription_is_null")== true && dbObject.GetBool("gems_subscription_is_null") != null){
				if(this.gems_subscription != null) {
					this.gems_subscription = null;
				}
			}else if(dbObject.Contains("gems_subscription")) {
				if(this.gems_subscription == null) {
					this.gems_subscription = new GemsSubscription();
				}
				gems_subscription.FromDatabaseObject(dbObject.GetObject("gems_subscription"));
			}
			if(dbObject.GetBool("shop_delivery_is_null")== true && dbObject.GetBool("shop_delivery_is_null") != null){
				if(this.shop_delivery != null) {
					this.shop_delivery = null;
				}
			}else if(dbObject.Contains("shop_delivery")) {
				if(this.shop_delivery == null) {
					this.shop_delivery = new Bundle();
				}
				shop_delivery.FromDatabaseObject(dbObject.GetObject("shop_delivery"));
			}
			if(dbObject.GetBool("currentBattle_is_null")== true && dbObject.GetBool("currentBattle_is_null") != null){
				if(this.currentBattle != null) {
					this.currentBattle = null;
				}
			}else if(dbObject.Contains("currentBattle")) {
				if(this.currentBattle == null) {
					this.currentBattle = new CurrentBattle();
				}
				currentBattle.FromDatabaseObject(dbObject.GetObject("currentBattle"));
			}
			if(dbObject.GetBool("shopOffers_is_null")== true && dbObject.GetBool("shopOffers_is_null") != null){
				if(this.shopOffers != null) {
					this.shopOffers = null;
				}
			}else if(dbObject.Contains("shopOffers")) {
				if(this.shopOffers == null) {
					this.shopOffers = new ShopOffersList();
				}
				shopOffers.FromDatabaseObject(dbObject.GetObject("shopOffers"));
			}
			if(dbObject.GetBool("slot_boxes_is_null")== true && dbObject.GetBool("slot_boxes_is_null") != null){
				if(this.slot_boxes != null) {
					this.slot_boxes = null;
				}
			}else if(dbObject.Contains("slot_boxes")) {
				if(this.slot_boxes == null) {
					this.slot_boxes = new SlotBoxes();
				}
				slot_boxes.FromDatabaseObject(dbObject.GetObject("slot_boxes"));
			}
			if(dbObject.GetBool("clanBox_is_null")== true && dbObject.GetBool("clanBox_is_null") != null){
				if(this.clanBox != null) {
					this.clanBox = null;
				}
			}else if(dbObject.Contains("clanBox")) {
				if(this.clanBox == null) {
					this.clanBox = new ClanBox();
				}
				clanBox.FromDatabaseObject(dbObject.GetObject("clanBox"));
			}
			// Absent clan box keys give 0 and DateTime.MinValue; the two flags give false.
			clanBoxLastSkulls = dbObject.GetInt("clanBoxLastSkulls", 0);
			clanBoxLastCheck = dbObject.GetDateTime("clanBoxLastCheck", DateTime.MinValue);
			clanBoxLastClaim = dbObject.GetDateTime("clanBoxLastClaim", DateTime.MinValue);
			migrated_v2_0 = dbObject.GetBool("migrated_v2_0", false);
			seenElitePopup = dbObject.GetBool("seenElitePopup", false);
			// beeps is appended last, like every other list in this method, onto whatever the list
			// already held.
			Persistence.DatabaseArray beeps_Array = dbObject.GetArray("beeps");
			if(beeps_Array != null){
				for(int i=0; i<beeps_Array.Count(); i++) {
					beeps.Add(beeps_Array.GetString(i));
				}
			}
		}
		
		/// <summary>
		/// Flattens the profile into string pairs in _dict, each key starting with _prefix. Ints
		/// use ToString, bools become "1" or "0", and dates go through Common.StringDate.String.
		/// Nested objects recurse under prefix + name + ".". Lists store a count under name@n.
		/// Dictionary.Add throws ArgumentException on a duplicate key, so _dict must not already
		/// hold keys under this prefix. Example: prefix "p." yields "p.!", "p.device_id" and
		/// "p.armies@n" = "2", then the subtrees "p.armies@0." and "p.armies@1.".
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// beginning guard
			_dict.Add(_prefix + "!", null);
			// Strings are stored unchanged, so DeserializeFromStrDictionary reads them back
			// without parsing.
			_dict.Add(_prefix + "device_id", this.device_id);
			_dict.Add(_prefix + "facebook_id", this.facebook_id);
			_dict.Add(_prefix + "gameservice_id", this.gameservice_id);
			// A null nested object writes no keys at all, so nothing exists under "pub." here, not
			// even a guard key.
			if(this.pub != null) {
				this.pub.SerializeIntoStrDictionary(_dict, _prefix + "pub.");
			}
			if(this.accumulatedScore != null) {
				this.accumulatedScore.SerializeIntoStrDictionary(_dict, _prefix + "accumulatedScore.");
			}
			if(this.skull_box != null) {
				this.skull_box.SerializeIntoStrDictionary(_dict, _prefix + "skull_box.");
			}
			_dict.Add(_prefix + "numBattles", this.numBattles.ToString());
			_dict.Add(_prefix + "currentArmy", this.currentArmy.ToString());
			// The count is the full list length, but a null element writes no keys. Its index is
			// therefore counted without having a subtree.
			_dict.Add(_prefix + "armies@n", this.armies.Count.ToString());
			for(int i=0; i<this.armies.Count; i++) {
				var item = this.armies[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "armies@"+i+".");
				}
			}
			_dict.Add(_prefix + "units@n", this.units.Count.ToString());
			for(int i=0; i<this.units.Count; i++) {
				var item = this.units[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "units@"+i+".");
				}
			}
			_dict.Add(_prefix + "totem_units@n", this.totem_units.Count.ToString());
			for(int i=0; i<this.totem_units.Count; i++) {
				var item = this.totem_units[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "totem_units@"+i+".");
				}
			}
			_dict.Add(_prefix + "disabled_units@n", this.disabled_units.Count.ToString());
			for(int i=0; i<this.disabled_units.Count; i++) {
				var item = this.disabled_units[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "disabled_units@"+i+".");
				}
			}
			if(this.unit_upgrade != null) {
				this.unit_upgrade.SerializeIntoStrDictionary(_dict, _prefix + "unit_upgrade.");
			}
			_dict.Add(_prefix + "gems", this.gems.ToString());
			_dict.Add(_prefix + "materials@n", this.materials.Count.ToString());
			for(int i=0; i<this.materials.Count; i++) {
				var item = this.materials[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "materials@"+i+".");
				}
			}
			_dict.Add(_prefix + "tokens@n", this.tokens.Count.ToString());
			for(int i=0; i<this.tokens.Count; i++) {
				var item = this.tokens[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "tokens@"+i+".");
				}
			}
			// Bools become "1" or "0"; the reader treats only "1" as true.
			_dict.Add(_prefix + "xp_level_up", this.xp_level_up ? "1" : "0");
			_dict.Add(_prefix + "xp_level_up_nlevels", this.xp_level_up_nlevels.ToString());
			_dict.Add(_prefix + "gachas@n", this.gachas.Count.ToString());
			for(int i=0; i<this.gachas.Count; i++) {
				var item = this.gachas[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "gachas@"+i+".");
				}
			}
			// Dates use the same string converter as Serialize, and the reader parses them with
			// Common.StringDate.DateTime.
			_dict.Add(_prefix + "last_free_gacha", Common.StringDate.String(this.last_free_gacha));
			_dict.Add(_prefix + "unlock_preset", this.unlock_preset.ToString());
			_dict.Add(_prefix + "gacha_unlocker_throws", this.gacha_unlocker_throws.ToString());
			_dict.Add(_prefix + "last_unlock_date", Common.StringDate.String(this.last_unlock_date));
			if(this.guaranteed_box != null) {
				this.guaranteed_box.SerializeIntoStrDictionary(_dict, _prefix + "guaranteed_box.");
			}
			_dict.Add(_prefix + "tournament_energy", this.tournament_energy.ToString());
			_dict.Add(_prefix + "last_tournament_energy_refresh", Common.StringDate.String(this.last_tournament_energy_refresh));
			_dict.Add(_prefix + "new_season", this.new_season ? "1" : "0");
			_dict.Add(_prefix + "last_season_rank", this.last_season_rank.ToString());
			_dict.Add(_prefix + "last_season_pos_solo", this.last_season_pos_solo.ToString());
			_dict.Add(_prefix + "last_season_pos_clan", this.last_season_pos_clan.ToString());
			_dict.Add(_prefix + "quests@n", this.quests.Count.ToString());
			for(int i=0; i<this.quests.Count; i++) {
				var item = this.quests[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "quests@"+i+".");
				}
			}
			_dict.Add(_prefix + "achievements@n", this.achievements.Count.ToString());
			for(int i=0; i<this.achievements.Count; i++) {
				var item = this.achievements[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "achievements@"+i+".");
				}
			}
			_dict.Add(_prefix + "questRegister@n", this.questRegister.Count.ToString());
			for(int i=0; i<this.questRegister.Count; i++) {
				// String-list items use the key name@i with no trailing dot, unlike object items.
				// Example: the first entry is prefix + "questRegister@0".
				_dict.Add(_prefix + "questRegister@" + i, this.questRegister[i]);
			}
			_dict.Add(_prefix + "last_feed", Common.StringDate.String(this.last_feed));
			_dict.Add(_prefix + "timestamp", this.timestamp);
			_dict.Add(_prefix + "numSessions", this.numSessions.ToString());
			_dict.Add(_prefix + "has_purchased", this.has_purchased ? "1" : "0");
			_dict.Add(_prefix + "last_purchase", Common.StringDate.String(this.last_purchase));
			_dict.Add(_prefix + "last_purchase_sku", this.last_purchase_sku);
			_dict.Add(_prefix + "completed_tutorials@n", this.completed_tutorials.Count.ToString());
			for(int i=0; i<this.completed_tutorials.Count; i++) {
				_dict.Add(_prefix + "completed_tutorials@" + i, this.completed_tutorials[i]);
			}
			_dict.Add(_prefix + "notification_token", this.notification_token);
			if(this.sponsored != null) {
				this.sponsored.SerializeIntoStrDictionary(_dict, _prefix + "sponsored.");
			}
			_dict.Add(_prefix + "server_version", this.server_version);
			_dict.Add(_prefix + "patches@n", this.patches.Count.ToString());
			for(int i=0; i<this.patches.Count; i++) {
				_dict.Add(_prefix + "patches@" + i, this.patches[i]);
			}
			_dict.Add(_prefix + "devices@n", this.devices.Count.ToString());
			for(int i=0; i<this.devices.Count; i++) {
				_dict.Add(_prefix + "devices@" + i, this.devices[i]);
			}
			_dict.Add(_prefix + "last_inbox_check", Common.StringDate.String(this.last_inbox_check));
			_dict.Add(_prefix + "last_clan_inbox_check", Common.StringDate.String(this.last_clan_inbox_check));
			_dict.Add(_prefix + "last_chat_check", Common.StringDate.String(this.last_chat_check));
			_dict.Add(_prefix + "last_tournament_chat_check", Common.StringDate.String(this.last_tournament_chat_check));
			_dict.Add(_prefix + "last_sucessful_login", Common.StringDate.String(this.last_sucessful_login));
			_dict.Add(_prefix + "clanRequests@n", this.clanRequests.Count.ToString());
			for(int i=0; i<this.clanRequests.Count; i++) {
				_dict.Add(_prefix + "clanRequests@" + i, this.clanRequests[i]);
			}
			_dict.Add(_prefix + "dismissed_global_messages@n", this.dismissed_global_messages.Count.ToString());
			for(int i=0; i<this.dismissed_global_messages.Count; i++) {
				_dict.Add(_prefix + "dismissed_global_messages@" + i, this.dismissed_global_messages[i]);
			}
			// campaignBattles follows the same count-then-subtree layout as the other object
			// lists, under "campaignBattles@i.".
			_dict.Add(_prefix + "campaignBattles@n", this.campaignBattles.Count.ToString());
			for(int i=0; i<this.campaignBattles.Count; i++) {
				var item = this.campaignBattles[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "campaignBattles@"+i+".");
				}
			}
			if(this.starter_pack != null) {
				this.starter_pack.SerializeIntoStrDictionary(_dict, _prefix + "starter_pack.");
			}
			if(this.current_bundle != null) {
				this.current_bundle.SerializeIntoStrDictionary(_dict, _prefix + "current_bundle.");
			}
			_dict.Add(_prefix + "clanCoins@n", this.clanCoins.Count.ToString());
			for(int i=0; i<this.clanCoins.Count; i++) {
				var item = this.clanCoins[i];
				if(item != null) {
					item.SerializeIntoStrDictionary(_dict, _prefix + "clanCoins@"+i+".");
				}
			}
			if(this.clanShopping != null) {
				this.clanShopping.SerializeIntoStrDictionary(_dict, _prefix + "clanShopping.");
			}
			if(this.clanQuest != null) {
				this.clanQuest.SerializeIntoStrDictionary(_dict, _prefix + "clanQuest.");
			}
			_dict.Add(_prefix + "clanQuestLastTaken", Common.StringDate.String(this.clanQuestLastTaken));
			_dict.Add(_prefix + "wentOnClanQuest", this.wentOnClanQuest ? "1" : "0");
			_dict.Add(_prefix + "clanQuestBattles", this.clanQuestBattles.ToString());
			_dict.Add(_prefix + "clanQuestLastCheck", Common.StringDate.String(this.clanQuestLastCheck));
			// clanJoinDate is written here as a date string beside the clan quest fields.
			_dict.Add(_prefix + "clanJoinDate", Common.StringDate.String(this.clanJoinDate));
			if(this.gems_subscription != null) {
				this.gems_subscription.SerializeIntoStrDictionary(_dict, _prefix + "gems_subscription.");
			}
			if(this.shop_delivery != null) {
				this.shop_delivery.SerializeIntoStrDictionary(_dict, _prefix + "shop_delivery.");
			}
			if(this.currentBattle != null) {
				this.currentBattle.SerializeIntoStrDictionary(_dict, _prefix + "currentBattle.");
			}
			if(this.shopOffers != null) {
				this.shopOffers.SerializeIntoStrDictionary(_dict, _prefix + "shopOffers.");
			}
			if(this.slot_boxes != null) {
				this.slot_boxes.SerializeIntoStrDictionary(_dict, _prefix + "slot_boxes.");
			}
			if(this.clanBox != null) {
				this.clanBox.SerializeIntoStrDictionary(_dict, _prefix + "clanBox.");
			}
			// The closing scalars come before the beeps count. As with every list here, the count
			// key is written even when the list is empty.
			_dict.Add(_prefix + "clanBoxLastSkulls", this.clanBoxLastSkulls.ToString());
			_dict.Add(_prefix + "clanBoxLastCheck", Common.StringDate.String(this.clanBoxLastCheck));
			_dict.Add(_prefix + "clanBoxLastClaim", Common.StringDate.String(this.clanBoxLastClaim));
			_dict.Add(_prefix + "migrated_v2_0", this.migrated_v2_0 ? "1" : "0");
			_dict.Add(_prefix + "seenElitePopup", this.seenElitePopup ? "1" : "0");
			_dict.Add(_prefix + "beeps@n", this.beeps.Count.ToString());
			for(int i=0; i<this.beeps.Count; i++) {
				_dict.Add(_prefix + "beeps@" + i, this.beeps[i]);
			}
		}
		// Warning: Can return NULL if prefix poorly defined
		public static PlayerProfileData DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// check for the beginning guard
			if(!_dict.ContainsKey(_prefix + "!"))
				return null;
			// Builds a fresh instance and fills every field by exact key lookup. The indexer
			// throws KeyNotFoundException for any absent scalar or count key, and int.Parse throws
			// FormatException on non-integer text. A partial dictionary therefore fails instead of
			// loading defaults, unlike FromDatabaseObject.
			PlayerProfileData _this = new PlayerProfileData();
			_this.device_id = _dict[_prefix + "device_id"];
			_this.facebook_id = _dict[_prefix + "facebook_id"];
			_this.gameservice_id = _dict[_prefix + "gameservice_id"];
			// Nested readers get the extended prefix, and whatever they return for it, including
			// null, is stored directly in the field.
			_this.pub = PublicProfile.DeserializeFromStrDictionary(_dict, _prefix + "pub.");
			_this.accumulatedScore = AccumulatedScore.DeserializeFromStrDictionary(_dict, _prefix + "accumulatedScore.");
			_this.skull_box = SkullBox.DeserializeFromStrDictionary(_dict, _prefix + "skull_box.");
			_this.numBattles = int.Parse(_dict[_prefix + "numBattles"]);
			_this.currentArmy = int.Parse(_dict[_prefix + "currentArmy"]);
			// The count key is read first. The loop then asks for items under name@0. up to
			// name@(n-1)., and a count of 0 or less adds none. Example: "armies@n" = "2" reads the
			// subtrees "armies@0." and "armies@1.".
			int _armies_n = int.Parse(_dict[_prefix + "armies@n"]);
			_this.armies = new List<Army>();
			for(int i=0; i<_armies_n; i++) {
				_this.armies.Add(Army.DeserializeFromStrDictionary(_dict, _prefix + "armies@" + i + "."));
			}
			int _units_n = int.Parse(_dict[_prefix + "units@n"]);
			_this.units = new List<Unit>();
			for(int i=0; i<_units_n; i++) {
				_this.units.Add(Unit.DeserializeFromStrDictionary(_dict, _prefix + "units@" + i + "."));
			}
			int _totem_units_n = int.Parse(_dict[_prefix + "totem_units@n"]);
			_this.totem_units = new List<Unit>();
			for(int i=0; i<_totem_units_n; i++) {
				_this.totem_units.Add(Unit.DeserializeFromStrDictionary(_dict, _prefix + "totem_units@" + i + "."));
			}
			int _disabled_units_n = int.Parse(_dict[_prefix + "disabled_units@n"]);
			_this.disabled_units = new List<Unit>();
			for(int i=0; i<_disabled_units_n; i++) {
				_this.disabled_units.Add(Unit.DeserializeFromStrDictionary(_dict, _prefix + "disabled_units@" + i + "."));
			}
			_this.unit_upgrade = UnitUpgrade.DeserializeFromStrDictionary(_dict, _prefix + "unit_upgrade.");
			_this.gems = int.Parse(_dict[_prefix + "gems"]);
			int _materials_n = int.Parse(_dict[_prefix + "materials@n"]);
			_this.materials = new List<Material>();
			for(int i=0; i<_materials_n; i++) {
				_this.materials.Add(Material.DeserializeFromStrDictionary(_dict, _prefix + "materials@" + i + "."));
			}
			int _tokens_n = int.Parse(_dict[_prefix + "tokens@n"]);
			_this.tokens = new List<Token>();
			for(int i=0; i<_tokens_n; i++) {
				_this.tokens.Add(Token.DeserializeFromStrDictionary(_dict, _prefix + "tokens@" + i + "."));
			}
			// Any value other than "1", including "true" or an empty string, gives false.
			_this.xp_level_up = _dict[_prefix + "xp_level_up"] == "1";
			_this.xp_level_up_nlevels = int.Parse(_dict[_prefix + "xp_level_up_nlevels"]);
			int _gachas_n = int.Parse(_dict[_prefix + "gachas@n"]);
			_this.gachas = new List<Gacha>();
			for(int i=0; i<_gachas_n; i++) {
				_this.gachas.Add(Gacha.DeserializeFromStrDictionary(_dict, _prefix + "gachas@" + i + "."));
			}
			// Dates are parsed from the text the writer produced with Common.StringDate.String.
			_this.last_free_gacha = Common.StringDate.DateTime(_dict[_prefix + "last_free_gacha"]);
			_this.unlock_preset = int.Parse(_dict[_prefix + "unlock_preset"]);
			_this.gacha_unlocker_throws = int.Parse(_dict[_prefix + "gacha_unlocker_throws"]);
			_this.last_unlock_date = Common.StringDate.DateTime(_dict[_prefix + "last_unlock_date"]);
			_this.guaranteed_box = GuaranteedGacha.DeserializeFromStrDictionary(_dict, _prefix + "guaranteed_box.");
			_this.tournament_energy = int.Parse(_dict[_prefix + "tournament_energy"]);
			_this.last_tournament_energy_refresh = Common.StringDate.DateTime(_dict[_prefix + "last_tournament_energy_refresh"]);
			_this.new_season = _dict[_prefix + "new_season"] == "1";
			_this.last_season_rank = int.Parse(_dict[_prefix + "last_season_rank"]);
			_this.last_season_pos_solo = int.Parse(_dict[_prefix + "last_season_pos_solo"]);
			_this.last_season_pos_clan = int.Parse(_dict[_prefix + "last_season_pos_clan"]);
			int _quests_n = int.Parse(_dict[_prefix + "quests@n"]);
			_this.quests = new List<QuestProgress>();
			for(int i=0; i<_quests_n; i++) {
				_this.quests.Add(QuestProgress.DeserializeFromStrDictionary(_dict, _prefix + "quests@" + i + "."));
			}
			int _achievements_n = int.Parse(_dict[_prefix + "achievements@n"]);
			_this.achievements = new List<Achievement>();
			for(int i=0; i<_achievements_n; i++) {
				_this.achievements.Add(Achievement.DeserializeFromStrDictionary(_dict, _prefix + "achievements@" + i + "."));
			}
			int _questRegister_n = int.Parse(_dict[_prefix + "questRegister@n"]);
			_this.questRegister = new List<string>();
			for(int i=0; i<_questRegister_n; i++) {
				// String items are looked up by their exact key with no trailing dot, so each
				// index from 0 to n-1 must be present.
				_this.questRegister.Add(_dict[_prefix + "questRegister@" + i]);
			}
			_this.last_feed = Common.StringDate.DateTime(_dict[_prefix + "last_feed"]);
			_this.timestamp = _dict[_prefix + "timestamp"];
			_this.numSessions = int.Parse(_dict[_prefix + "numSessions"]);
			_this.has_purchased = _dict[_prefix + "has_purchased"] == "1";
			_this.last_purchase = Common.StringDate.DateTime(_dict[_prefix + "last_purchase"]);
			_this.last_purchase_sku = _dict[_prefix + "last_purchase_sku"];
			int _completed_tutorials_n = int.Parse(_dict[_prefix + "completed_tutorials@n"]);
			_this.completed_tutorials = new List<string>();
			for(int i=0; i<_completed_tutorials_n; i++) {
				_this.completed_tutorials.Add(_dict[_prefix + "completed_tutorials@" + i]);
			}
			_this.notification_token = _dict[_prefix + "notification_token"];
			_this.sponsored = SponsoredHeroes.DeserializeFromStrDictionary(_dict, _prefix + "sponsored.");
			_this.server_version = _dict[_prefix + "server_version"];
			int _patches_n = int.Parse(_dict[_prefix + "patches@n"]);
			_this.patches = new List<string>();
			for(int i=0; i<_patches_n; i++) {
				_this.patches.Add(_dict[_prefix + "patches@" + i]);
			}
			int _devices_n = int.Parse(_dict[_prefix + "devices@n"]);
			_this.devices = new List<string>();
			for(int i=0; i<_devices_n; i++) {
				_this.devices.Add(_dict[_prefix + "devices@" + i]);
			}
			_this.last_inbox_check = Common.StringDate.DateTime(_dict[_prefix + "last_inbox_check"]);
			_this.last_clan_inbox_check = Common.StringDate.DateTime(_dict[_prefix + "last_clan_inbox_check"]);
			_this.last_chat_check = Common.StringDate.DateTime(_dict[_prefix + "last_chat_check"]);
			_this.last_tournament_chat_check = Common.StringDate.DateTime(_dict[_prefix + "last_tournament_chat_check"]);
			_this.last_sucessful_login = Common.StringDate.DateTime(_dict[_prefix + "last_sucessful_login"]);
			int _clanRequests_n = int.Parse(_dict[_prefix + "clanRequests@n"]);
			_this.clanRequests = new List<string>();
			for(int i=0; i<_clanRequests_n; i++) {
				_this.clanRequests.Add(_dict[_prefix + "clanRequests@" + i]);
			}
			int _dismissed_global_messages_n = int.Parse(_dict[_prefix + "dismissed_global_messages@n"]);
			_this.dismissed_global_messages = new List<string>();
			for(int i=0; i<_dismissed_global_messages_n; i++) {
				_this.dismissed_global_messages.Add(_dict[_prefix + "dismissed_global_messages@" + i]);
			}
			int _campaignBattles_n = int.Parse(_dict[_prefix + "campaignBattles@n"]);
			_this.campaignBattles = new List<CampaignBattle>();
			for(int i=0; i<_campaignBattles_n; i++) {
				_this.campaignBattles.Add(CampaignBattle.DeserializeFromStrDictionary(_dict, _prefix + "campaignBattles@" + i + "."));
			}
			// Both ShopBundle fields are read with the same reader under different prefixes, so
			// each one is restored independently.
			_this.starter_pack = ShopBundle.DeserializeFromStrDictionary(_dict, _prefix + "starter_pack.");
			_this.current_bundle = ShopBundle.DeserializeFromStrDictionary(_dict, _prefix + "current_bundle.");
			int _clanCoins_n = int.Parse(_dict[_prefix + "clanCoins@n"]);
			_this.clanCoins = new List<ClanCoins>();
			for(int i=0; i<_clanCoins_n; i++) {
				_this.clanCoins.Add(ClanCoins.DeserializeFromStrDictionary(_dict, _prefix + "clanCoins@" + i + "."));
			}
			_this.clanShopping = ClanShopping.DeserializeFromStrDictionary(_dict, _prefix + "clanShopping.");
			_this.clanQuest = ClanQuestProgress.DeserializeFromStrDictionary(_dict, _prefix + "clanQuest.");
			_this.clanQuestLastTaken = Common.StringDate.DateTime(_dict[_prefix + "clanQuestLastTaken"]);
			_this.wentOnClanQuest = _dict[_prefix + "wentOnClanQuest"] == "1";
			_this.clanQuestBattles = int.Parse(_dict[_prefix + "clanQuestBattles"]);
			_this.clanQuestLastCheck = Common.StringDate.DateTime(_dict[_prefix + "clanQuestLastCheck"]);
			_this.clanJoinDate = Common.StringDate.DateTime(_dict[_prefix + "clanJoinDate"]);
			_this.gems_subscription = GemsSubscription.DeserializeFromStrDictionary(_dict, _prefix + "gems_subscription.");
			_this.shop_delivery = Bundle.DeserializeFromStrDictionary(_dict, _prefix + "shop_delivery.");
			_this.currentBattle = CurrentBattle.DeserializeFromStrDictionary(_dict, _prefix + "currentBattle.");
			_this.shopOffers = ShopOffersList.DeserializeFromStrDictionary(_dict, _prefix + "shopOffers.");
			_this.slot_boxes = SlotBoxes.DeserializeFromStrDictionary(_dict, _prefix + "slot_boxes.");
			_this.clanBox = ClanBox.DeserializeFromStrDictionary(_dict, _prefix + "clanBox.");
			_this.clanBoxLastSkulls = int.Parse(_dict[_prefix + "clanBoxLastSkulls"]);
			_this.clanBoxLastCheck = Common.StringDate.DateTime(_dict[_prefix + "clanBoxLastCheck"]);
			_this.clanBoxLastClaim = Common.StringDate.DateTime(_dict[_prefix + "clanBoxLastClaim"]);
			_this.migrated_v2_0 = _dict[_prefix + "migrated_v2_0"] == "1";
			_this.seenElitePopup = _dict[_prefix + "seenElitePopup"] == "1";
			int _beeps_n = int.Parse(_dict[_prefix + "beeps@n"]);
			_this.beeps = new List<string>();
			for(int i=0; i<_beeps_n; i++) {
				_this.beeps.Add(_dict[_prefix + "beeps@" + i]);
			}
			// Lists were replaced with new instances rather than filled in, so the result shares
			// no list objects with any other profile.
			return _this;
		}
		#endregion

		#region Utility
		/// <summary>
		/// Compares field by field with another PlayerProfileData; anything else, including null,
		/// is unequal. Scalars, strings and dates use their own Equals. Lists use SequenceEqual,
		/// which needs equal length and pairwise-equal elements in the same order, so the same
		/// units in a different order compare unequal.
		/// </summary>
		public override bool Equals(object other) {
			PlayerProfileData temp = other as PlayerProfileData;
			if(temp == null)
				return false;
			// Each field appears once in this && chain, which stops at the first mismatch. A field
			// added to the class belongs here too, in matching form.
			return this.device_id.Equals(temp.device_id) &&             this.facebook_id.Equals(temp.facebook_id) &&             this.gameservice_id.Equals(temp.gameservice_id) &&             (this.pub == null || this.pub.Equals(temp.pub)) &&             (this.accumulatedScore == null || this.accumulatedScore.Equals(temp.accumulatedScore)) &&             (this.skull_box == null || this.skull_box.Equals(temp.skull_box)) &&             this.numBattles.Equals(temp.numBattles) &&             this.currentArmy.Equals(temp.currentArmy) &&             this.armies.SequenceEqual(temp.armies) &&             this.units.SequenceEqual(temp.units) &&             this.totem_units.SequenceEqual(temp.totem_units) &&             this.disabled_units.SequenceEqual(temp.disabled_units) &&             (this.unit_upgrade == null || this.unit_upgrade.Equals(temp.unit_upgrade)) &&             this.gems.Equals(temp.gems) &&             this.materials.SequenceEqual(temp.materials) &&             this.tokens.SequenceEqual(temp.tokens) &&             this.xp_level_up.Equals(temp.xp_level_up) &&             this.xp_level_up_nlevels.Equals(temp.xp_level_up_nlevels) &&             this.gachas.SequenceEqual(temp.gachas) &&             this.last_free_gacha.Equals(temp.last_free_gacha) &&             this.unlock_preset.Equals(temp.unlock_preset) &&             this.gacha_unlocker_throws.Equals(temp.gacha_unlocker_throws) &&             this.last_unlock_date.Equals(temp.last_unlock_date) &&             (this.guaranteed_box == null || this.guaranteed_box.Equals(temp.guaranteed_box)) &&             this.tournament_energy.Equals(temp.tournament_energy) &&             this.last_tournament_energy_refresh.Equals(temp.last_tournament_energy_refresh) &&             this.new_season.Equals(temp.new_season) &&             this.last_season_rank.Equals(temp.last_season_rank) &&             this.last_season_pos_solo.Equals(temp.last_season_pos_solo) &&             this.last_season_pos_clan.Equals(temp.last_season_pos_clan) &&             this.quests.SequenceEqual(temp.quests) &&             this.achievements.SequenceEqual(temp.achievements) &&             this.questRegister.SequenceEqual(temp.questRegister) &&             this.last_feed.Equals(temp.last_feed) &&             this.timestamp.Equals(temp.timestamp) &&             this.numSessions.Equals(temp.numSessions) &&             this.has_purchased.Equals(temp.has_purchased) &&             this.last_purchase.Equals(temp.last_purchase) &&             this.last_purchase_sku.Equals(temp.last_purchase_sku) &&             this.completed_tutorials.SequenceEqual(temp.completed_tutorials) &&             this.notification_token.Equals(temp.notification_token) &&             (this.sponsored == null || this.sponsored.Equals(temp.sponsored)) &&             this.server_version.Equals(temp.server_version) &&             this.patches.SequenceEqual(temp.patches) &&             this.devices.SequenceEqual(temp.devices) &&             this.last_inbox_check.Equals(temp.last_inbox_check) &&             this.last_clan_inbox_check.Equals(temp.last_clan_inbox_check) &&             this.last_chat_check.Equals(temp.last_chat_check) &&             this.last_tournament_chat_check.Equals(temp.last_tournament_chat_check) &&             this.last_sucessful_login.Equals(temp.last_sucessful_login) &&             this.clanRequests.SequenceEqual(temp.clanRequests) &&             this.dismissed_global_messages.SequenceEqual(temp.dismissed_global_messages) &&             this.campaignBattles.SequenceEqual(temp.campaignBattles) &&             (this.starter_pack == null || this.starter_pack.Equals(temp.starter_pack)) &&             (this.current_bundle == null || this.current_bundle.Equals(temp.current_bundle)) &&             this.clanCoins.SequenceEqual(temp.clanCoins) &&             (this.clanShopping == null || this.clanShopping.Equals(temp.clanShopping)) &&             (this.clanQuest == null || this.clanQuest.Equals(temp.clanQuest)) &&             this.clanQuestLastTaken.Equals(temp.clanQuestLastTaken) &&             this.wentOnClanQuest.Equals(temp.wentOnClanQuest) &&             this.clanQuestBattles.Equals(temp.clanQuestBattles) &&             this.clanQuestLastCheck.Equals(temp.clanQuestLastCheck) &&             this.clanJoinDate.Equals(temp.clanJoinDate) &&             (this.gems_subscription == null || this.gems_subscription.Equals(temp.gems_subscription)) &&             (this.shop_delivery == null || this.shop_delivery.Equals(temp.shop_delivery)) &&             (this.currentBattle == null || this.currentBattle.Equals(temp.currentBattle)) &&             (this.shopOffers == null || this.shopOffers.Equals(temp.shopOffers)) &&             (this.slot_boxes == null || this.slot_boxes.Equals(temp.slot_boxes)) &&             (this.clanBox == null || this.clanBox.Equals(temp.clanBox)) &&             this.clanBoxLastSkulls.Equals(temp.clanBoxLastSkulls) &&             this.clanBoxLastCheck.Equals(temp.clanBoxLastCheck) &&             this.clanBoxLastClaim.Equals(temp.clanBoxLastClaim) &&             this.migrated_v2_0.Equals(temp.migrated_v2_0) &&             this.seenElitePopup.Equals(temp.seenElitePopup) &&             this.beeps.SequenceEqual(temp.beeps);
		}
		
		/// <summary>
		/// Folds the fields into one int, starting from 13 and applying hash = hash * 7 + fieldHash
		/// for each field; a null nested object contributes 0. Overflow wraps in the default
		/// unchecked context. Example: after the first field, hash is 91 plus device_id's hash
		/// code.
		/// </summary>
		public override int GetHashCode() {
			int hash = 13;
			hash = (hash * 7) + this.device_id.GetHashCode();
			hash = (hash * 7) + this.facebook_id.GetHashCode();
			hash = (hash * 7) + this.gameservice_id.GetHashCode();
			hash = (hash * 7) + (this.pub == null ? 0 : this.pub.GetHashCode());
			hash = (hash * 7) + (this.accumulatedScore == null ? 0 : this.accumulatedScore.GetHashCode());
			hash = (hash * 7) + (this.skull_box == null ? 0 : this.skull_box.GetHashCode());
			hash = (hash * 7) + this.numBattles.GetHashCode();
			hash = (hash * 7) + this.currentArmy.GetHashCode();
			hash = (hash * 7) + this.armies.GetHashCode();
			hash = (hash * 7) + this.units.GetHashCode();
			hash = (hash * 7) + this.totem_units.GetHashCode();
			hash = (hash * 7) + this.disabled_units.GetHashCode();
			hash = (hash * 7) + (this.unit_upgrade == null ? 0 : this.unit_upgrade.GetHashCode());
			hash = (hash * 7) + this.gems.GetHashCode();
			hash = (hash * 7) + this.materials.GetHashCode();
			hash = (hash * 7) + this.tokens.GetHashCode();
			hash = (hash * 7) + this.xp_level_up.GetHashCode();
			hash = (hash * 7) + this.xp_level_up_nlevels.GetHashCode();
			hash = (hash * 7) + this.gachas.GetHashCode();
			hash = (hash * 7) + this.last_free_gacha.GetHashCode();
			hash = (hash * 7) + this.unlock_preset.GetHashCode();
			hash = (hash * 7) + this.gacha_unlocker_throws.GetHashCode();
			hash = (hash * 7) + this.last_unlock_date.GetHashCode();
			hash = (hash * 7) + (this.guaranteed_box == null ? 0 : this.guaranteed_box.GetHashCode());
			hash = (hash * 7) + this.tournament_energy.GetHashCode();
			hash = (hash * 7) + this.last_tournament_energy_refresh.GetHashCode();
			hash = (hash * 7) + this.new_season.GetHashCode();
			hash = (hash * 7) + this.last_season_rank.GetHashCode();
			hash = (hash * 7) + this.last_season_pos_solo.GetHashCode();
			hash = (hash * 7) + this.last_season_pos_clan.GetHashCode();
			hash = (hash * 7) + this.quests.GetHashCode();
			hash = (hash * 7) + this.achievements.GetHashCode();
			hash = (hash * 7) + this.questRegister.GetHashCode();
			hash = (hash * 7) + this.last_feed.GetHashCode();
			hash = (hash * 7) + this.timestamp.GetHashCode();
			hash = (hash * 7) + this.numSessions.GetHashCode();
			hash = (hash * 7) + this.has_purchased.GetHashCode();
			hash = (hash * 7) + this.last_purchase.GetHashCode();
			hash = (hash * 7) + this.last_purchase_sku.GetHashCode();
			hash = (hash * 7) + this.completed_tutorials.GetHashCode();
			hash = (hash * 7) + this.notification_token.GetHashCode();
			hash = (hash * 7) + (this.sponsored == null ? 0 : this.sponsored.GetHashCode());
			hash = (hash * 7) + this.server_version.GetHashCode();
			hash = (hash * 7) + this.patches.GetHashCode();
			hash = (hash * 7) + this.devices.GetHashCode();
			hash = (hash * 7) + this.last_inbox_check.GetHashCode();
			hash = (hash * 7) + this.last_clan_inbox_check.GetHashCode();
			hash = (hash * 7) + this.last_chat_check.GetHashCode();
			hash = (hash * 7) + this.last_tournament_chat_check.GetHashCode();
			hash = (hash * 7) + this.last_sucessful_login.GetHashCode();
			hash = (hash * 7) + this.clanRequests.GetHashCode();
			hash = (hash * 7) + this.dismissed_global_messages.GetHashCode();
			hash = (hash * 7) + this.campaignBattles.GetHashCode();
			hash = (hash * 7) + (this.starter_pack == null ? 0 : this.starter_pack.GetHashCode());
			hash = (hash * 7) + (this.current_bundle == null ? 0 : this.current_bundle.GetHashCode());
			hash = (hash * 7) + this.clanCoins.GetHashCode();
			hash = (hash * 7) + (this.clanShopping == null ? 0 : this.clanShopping.GetHashCode());
			hash = (hash * 7) + (this.clanQuest == null ? 0 : this.clanQuest.GetHashCode());
			hash = (hash * 7) + this.clanQuestLastTaken.GetHashCode();
			hash = (hash * 7) + this.wentOnClanQuest.GetHashCode();
			hash = (hash * 7) + this.clanQuestBattles.GetHashCode();
			hash = (hash * 7) + this.clanQuestLastCheck.GetHashCode();
			hash = (hash * 7) + this.clanJoinDate.GetHashCode();
			hash = (hash * 7) + (this.gems_subscription == null ? 0 : this.gems_subscription.GetHashCode());
			hash = (hash * 7) + (this.shop_delivery == null ? 0 : this.shop_delivery.GetHashCode());
			hash = (hash * 7) + (this.currentBattle == null ? 0 : this.currentBattle.GetHashCode());
			hash = (hash * 7) + (this.shopOffers == null ? 0 : this.shopOffers.GetHashCode());
			hash = (hash * 7) + (this.slot_boxes == null ? 0 : this.slot_boxes.GetHashCode());
			hash = (hash * 7) + (this.clanBox == null ? 0 : this.clanBox.GetHashCode());
			hash = (hash * 7) + this.clanBoxLastSkulls.GetHashCode();
			hash = (hash * 7) + this.clanBoxLastCheck.GetHashCode();
			hash = (hash * 7) + this.clanBoxLastClaim.GetHashCode();
			hash = (hash * 7) + this.migrated_v2_0.GetHashCode();
			hash = (hash * 7) + this.seenElitePopup.GetHashCode();
			hash = (hash * 7) + this.beeps.GetHashCode();
			return hash;
		}
		
		/// <summary>
		/// Clones by round trip: the profile is written into a new Message and read back into a new
		/// instance from offset 0. Every field declared above is part of that message. Because
		/// result starts with null nested objects and empty lists, ParseFromMessage builds new
		/// nested objects and list elements for it instead of sharing this instance's.
		/// </summary>
		public PlayerProfileData Copy() {
			var message =  Message.Create("PlayerProfileData");
			this.Serialize(message);
			var result = new PlayerProfileData();
			uint offset = 0;
			result.ParseFromMessage(message, ref offset);
			return result;
		}

		#endregion

        #region Unit list manipulation

        /// <summary>
        /// Returns all units that Profile is allowed to use (base units + totem units + sponsored units)
        /// </summary>
        public IEnumerable<Unit> AllAvailableUnits(bool includeTotemUnits = true, bool includeSponsored = true)
        { 
            // Starts from units and widens it with Union, which keeps first-seen order and drops
            // duplicates using Unit's equality, duplicates within units included. The query is
            // deferred, so nothing is combined until the caller enumerates, and list edits made
            // before then show up in the result.
            IEnumerable<Unit> result = this.units;
            if (includeTotemUnits && this.totem_units != null)
            {
                result = result.Union(this.totem_units);
            }

            // Sponsored units are added only when sponsored is non-null and includeSponsored is
            // true. Otherwise the result is the base units plus, if requested, the totem units.
            if (this.sponsored != null) {
                if (includeSponsored)
                {
                    result = result.Union(this.sponsored.ProfileUnits);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the names of all the currently unlocked units.
        /// </summary>
        public IEnumerable<string> AllUnlockedUnitNames() {
            // Looks only at units, not totem or sponsored ones. It keeps those with level above 0
            // and yields their names lazily, so a unit at level 0 is left out.
            return units.Where(unit => unit.level > 0).Select(unit => unit.name);
        }
        #endregion
    }
}
