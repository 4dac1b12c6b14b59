/*
 * Reads the game's tab-separated meta content into typed lookup tables. Create finds the content
 * file by walking up from the application base directory, and ParseContent passes the text to
 * Common.TSV.Parse, whose result maps each sheet name to its rows. ParseDict then runs one reader
 * per sheet in a fixed order, because later readers look up entries that earlier ones filled, such
 * as units, conditions, materials and bundles. Each reader casts its sheet to a list of rows and
 * builds objects column by column into the public dictionaries and lists of this instance. Errors
 * are logged per row or per sheet, and ParseDict still moves on to the next reader after any of
 * them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Lanes.MiniJSON;
using System.Linq;
using System.Globalization;
using InGame.Utils;

namespace Lanes
{
	/// <summary>
	/// Holds every parsed table as a public field keyed by id. Readers that run later in ParseDict
	/// resolve references against entries that earlier readers placed in these fields.
	/// </summary>
	public class MetaContentParser
	{
		/// <summary>
		/// A separate field from the lowercase globals dictionary below, which holds the raw key
		/// and value text of the Globals sheet.
		/// </summary>
		public Globals Globals = null;
		public Dictionary<string, TotemData> totems = new Dictionary<string, TotemData>();
		public Dictionary<string, string> globals = new Dictionary<string, string>();
		public Dictionary<string, UnitData> unitsData = new Dictionary<string, UnitData>();
		public Dictionary<string, ServiceMessages.Material> materials = new Dictionary<string, ServiceMessages.Material>();
		public Dictionary<string, ServiceMessages.Upgrade> upgrades = new Dictionary<string, ServiceMessages.Upgrade>();
		public Dictionary<string, ServiceMessages.Feed> feeds = new Dictionary<string, ServiceMessages.Feed>();
		public Dictionary<string, TutorialStep> tutorial = new Dictionary<string, TutorialStep>();
		public Dictionary<string, Rank> ranks = new Dictionary<string, Rank>();
		public Dictionary<string, Token> tokens = new Dictionary<string, Token>();
		public Dictionary<string, Model.Condition> conditions = new Dictionary<string, Model.Condition>();
		public Dictionary<string, Model.Quest> quests = new Dictionary<string, Model.Quest>();
		public Dictionary<string, Model.Achievement> achievements = new Dictionary<string, Model.Achievement>();
		public Dictionary<string, Model.UnitFilter> unitFilters = new Dictionary<string, Model.UnitFilter>();
		public Dictionary<string, ShopItem> shopItems = new Dictionary<string, ShopItem>();
		public Dictionary<string, SKU> skus = new Dictionary<string, SKU>();
		public Dictionary<string, Box> boxes = new Dictionary<string, Box>();
		public Dictionary<string, GuaranteedBox> guaranteedboxes = new Dictionary<string, GuaranteedBox>();
		public Dictionary<string, CountryFlag> countryFlags = new Dictionary<string, CountryFlag>();
		public Dictionary<string, Collectible> collectibles = new Dictionary<string, Collectible>();
		public Dictionary<string, ServiceMessages.Bundle> bundles = new Dictionary<string, ServiceMessages.Bundle>();
		public Dictionary<string, GUIElem> guiElems = new Dictionary<string, GUIElem>();
		/// <summary>
		/// A list rather than a dictionary: UnlockOrder rows carry no key and are appended in sheet
		/// order.
		/// </summary>
		public List<UnlockOrderRow> unlockOrder = new List<UnlockOrderRow>();
		public Dictionary<string, XPEntry> xp = new Dictionary<string, XPEntry>();
		public Dictionary<string, BannedIDs> BannedIDs = new Dictionary<string, BannedIDs>();
		public Dictionary<string, ColorContent> ColorContent = new Dictionary<string, ColorContent>();
		public Dictionary<string, LevelData> scenes = new Dictionary<string, LevelData>();
		public Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();
		public Dictionary<string, CampaignBattle> campaignPVE = new Dictionary<string, CampaignBattle>();
		public Dictionary<string, ClanShop> clanShop = new Dictionary<string, ClanShop>();
		public Dictionary<string, BossFight> bossFights = new Dictionary<string, BossFight>();
		public Dictionary<string, ShopOffers> shopOffers = new Dictionary<string, ShopOffers>();
		public Dictionary<string, BoxesCycle> boxesCycles = new Dictionary<string, BoxesCycle>();
		/// <summary>
		/// Two levels of keys, unit id and then skin id within that unit; ParseSkin creates the
		/// inner dictionary the first time a unit appears.
		/// </summary>
		public Dictionary<string, Dictionary<string, SkinData>> skins = new Dictionary<string, Dictionary<string, SkinData>>();
		public Dictionary<string, BeepData> beeps = new Dictionary<string, BeepData>();
        /// <summary>
        /// Starting values from a totem's PoolStart column, read as an integer, and its
        /// AutoStartCooldown column, read as an invariant-culture float.
        /// </summary>
        public class MinionSpawnInitialize
        {
            public int startingPoolAmount;
            public float startingAutoCooldown;
        }
		/// <summary>
		/// One CampaignPVE row. reward is resolved to a Bundle object at parse time, while hero,
		/// scene and tutorial stay as raw ids.
		/// </summary>
		public class CampaignBattle
		{
			public string id;
			public ServiceMessages.Bundle reward;
			public string hero;
			public List<TeamUnit> team = new List<TeamUnit>();
			public int skill;
			public string scene;
			public string botname;
			public int timer;
			public string tutorial;

			/// <summary>
			/// Pairs the i-th id of the team column with the i-th entry of the level column.
			/// </summary>
			public struct TeamUnit
			{
				public string hero;
				public int level;
			}
		}
		/// <summary>
		/// Column indexes of a CampaignPVE row; team and level are separate columns that
		/// ParseCampaignPVEQuest reads as parallel lists.
		/// </summary>
		private enum CampaignPVEColumns
		{
			id = 0,
			reward = 1,
			hero = 2,
			team = 3,
			level = 4,
			skill = 5,
			scene = 6,
			botname = 7,
			timer = 8,
			tutorial = 9,
		}

		/// <summary>
		/// Column indexes of a BossFights row; playerMinions (14) comes before bossMinions (15) in
		/// the sheet.
		/// </summary>
		private enum BossFightColumns
		{
			id = 0,
			boss = 1,
			team = 2,
			skill = 3,
			scene = 4,
			round = 5,
			level = 6,
			playerManaFactor = 7,
			bossManaFactor = 8,
			playerTierTimes = 9,
			bossTierTimes = 10,
			bossBaseHp = 11,
			bossReward = 12,
			cinematic = 13,
			playerMinions = 14,
			bossMinions = 15,
			image = 16,
			name = 17,
			description = 18,
			header = 19,
			particles = 20
		}

		/// <summary>
		/// Column indexes of a Skins row; LAST is the column count, which ParseSkins uses as the
		/// minimum row width.
		/// </summary>
		private enum SkinColumns
		{
			Unit = 0,
			Id = 1,
			Json = 2,
			LAST = 3	
		}

		private enum BeepColumns
		{
			Id = 0,
			BeepId = 1,
			Bundle = 2,
			EndDate = 3
		}

		/// <summary>
		/// Column indexes of a Conditions row. ParseQuest also adds offsets to Id, and since Id is
		/// 0, Id + 8 is simply column 8.
		/// </summary>
		private enum ConditionColumn
		{
			Id = 0,
			Trigger = 1,
			Target = 2,
			With = 3,
			Without = 4,
			Repeat = 5,
			Eval_Last = 6,
			Modes = 7,
			ContextExpression = 8
		}

		private enum UnitFiltersColumns
		{
			id = 0,
			by_team = 1,
			by_category = 2,
			by_token = 3,
			by_element = 4,
			by_tags = 5,
			team = 6,
			category = 7,
			token = 8,
			element = 9,
			name = 10,
			level = 11,
			auto_level = 12,
			power_level = 13
		}

		/// <summary>
		/// Column indexes of a Ranks row; rank (0) serves both as the dictionary key text and as
		/// the parsed rank number.
		/// </summary>
		private enum RankColumns
		{
			rank = 0,
			elo = 1,
			descend = 2,
			victory_elo = 3,
			defeat_elo = 4,
			totem_elo = 5,
			scene = 6,
			reward = 7,
			defeat_before_bot = 8,
			among = 9,
			victim_skill_min = 10,
			victim_skill_max = 11,
			regular_bot_skill = 12,
            matchmaking_timeout = 13,
            gacha_token_multiplier = 14,
            gift_token_multiplier = 15
		}

		/// <summary>
		/// price holds either an SKU id or a gem amount in the same cell; ParseShopOffers tells
		/// them apart by the prefix.
		/// </summary>
		private enum ShopOffersColumns
		{
			id = 0,
			price = 1,
			bundle = 2,
			forbidden_heroes = 3,
			offer_text = 4
		}


		/// <summary>
		/// Implicit values count up from Name = 0, so Tower is 1, Minion 2, PoolSize 3,
		/// PoolCooldown 4, PoolStep 5, PoolStart 6 and AutoStartCooldown 7. Tower precedes Minion
		/// in the sheet even though TotemData declares minion first.
		/// </summary>
		private enum TotemAttribute
		{
			Name = 0,
			Tower,
			Minion,
			PoolSize,
			PoolCooldown,
			PoolStep,
			PoolStart,
			AutoStartCooldown,
		};

		/// <summary>
		/// Per-totem spawn settings; each of the three pool arrays comes from one ';'-separated
		/// cell, with one value per part.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("{totem}")]
		public class TotemData
		{
			public string totem;
			public string minion;
			public string tower;
			public float[] poolCooldown;
			public int[] poolSize;
			public int[] poolStep;
			public MinionSpawnInitialize minionSpawnInit;
		};

		private enum BoxesCycleColumns
		{
			id = 0,
			box_name
		}

		/// <summary>
		/// Implicit numbering from id = 0 gives, for example, lane_length 1, tower_json 4,
		/// unityScene 6, minion_json 11 and image 14.
		/// </summary>
		private enum SceneRow
		{
			id = 0,
			lane_length,
			common_zone,
			invoker_offset,
			tower_json,
			group,
			unityScene,
			parameters,
			bonus_times,
			bonus_pool,
			bonus_parameters,
			minion_json,
			name,
			description,
			image
		};
		/// <summary>
		/// One Scenes row. id is the content key, while scene holds the unityScene column text.
		/// laneLength, commonZone and invokerOffset are floats, but ParseScene fills them through
		/// int.Parse, so it reads only whole numbers.
		/// </summary>
		public class LevelData
		{
			public string id = string.Empty;
			public string group = string.Empty;
			public string scene = string.Empty;
			public float laneLength;
			public float commonZone;
			public float invokerOffset;
			public List<Tower> towers = new List<Tower>();
			public List<MinionSpawner> spawn = new List<MinionSpawner>();
			public List<string> bonusPool = new List<string>();
			public List<float> bonusSpawnTimes = new List<float>();
			public List<string> bonusParameters = new List<string>();
			public string name;
			public string description;
			public string image;
			/// <summary>
			/// Filled from one object of the tower_json array: its lane, posx and team values.
			/// </summary>
			public class Tower
			{
				public float posx;
				public int team;
				public int lane;
				public int subteam;
			}
			public class MinionSpawner
			{
				public int team;
				public int lane;
				public int subteam;
			}
		}
		/// <summary>
		/// One AssetBundles row; preload is true when column 2 parses to a positive integer.
		/// </summary>
		public class AssetBundle
		{
			public string id;
			public int version;
			public bool preload;
		}

		/// <summary>
		/// team always starts with boss, followed by the entries of the team column. The NoMinions
		/// flags hold the negation of the YES cells in the minion columns.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("{id}")]
		public class BossFight
		{
			public string id;
			public string boss;
			public List<string> team;
			public int skill;
			public string scene;
			public int round;
			public int level;
			public float playerManaFactor;
			public float bossManaFactor;
			public int[] playerTierTimes;
			public int[] bossTierTimes;
			public int bossBaseHp;
			public string bossReward;
			public string cinematic;
			public bool bossNoMinions;
			public bool playerNoMinions;
			public string image;
			public string tidName;
			public string tidDescription;
			public string headerImage;
			public string headerParticles;
		}

		/// <summary>
		/// json keeps the raw cell text; it is not deserialized in this parser.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("{unit}.{id}")]
		public class SkinData
		{
			public string unit;
			public string skinId;
			public string json;
		}

		/// <summary>
		/// bundleId keeps the bundle id as text instead of resolving it against bundles.
		/// </summary>
		public class BeepData
		{
			public string id;
			public string beepingId;
			public string bundleId;
			public DateTime endDate;
		}

		/// <summary>
		/// The tables start empty from their field initializers; only Globals is built here, with
		/// this parser passed to it.
		/// </summary>
		public MetaContentParser() 
		{
			Globals = new Globals(this);
		}
		/// <summary>
		/// Set by ParseContent before any sheet is read, to the custom flag the caller passed.
		/// </summary>
		public bool IsCustom { get; private set; }

		/// <summary>
		/// Builds a parser from the content file on disk. The path constant ends in .gz, which is
		/// cut off, so the file read is /Content/metagamecontent.tsv as plain text. The search
		/// starts at the application base directory and prepends ../ steps up to 16 times until the
		/// file exists. If the file is never found, File.ReadAllText on the last candidate throws.
		/// </summary>
		public static MetaContentParser Create()
		{
			MetaContentParser parser = new MetaContentParser();

            string path = "/Content/metagamecontent.tsv.gz";
            if (path.EndsWith(".gz"))
            {
                path = path.Substring(0, path.Length - 3);
            }
            int tries = 0;
            string dirPrefix = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(dirPrefix + path) && tries < 16)
            {
                dirPrefix = dirPrefix + "../";
                tries++;
            }
            string tsv = File.ReadAllText(dirPrefix + path);

			parser.ParseContent(tsv);
			return parser;
		}

        /// <summary>
        /// Parses the whole TSV text in one pass. custom is only recorded in IsCustom and does not
        /// change how the sheets are read. The tables are not cleared first, so calling this again
        /// on the same instance adds to them, and repeated ids raise duplicate-key errors that are
        /// logged.
        /// </summary>
        public void ParseContent(string tsv, bool custom = false)
        {
			IsCustom = custom;
            ParseDict(Common.TSV.Parse(tsv));
        }

        /// <summary>
        /// The array order encodes dependencies. ParseUnits precedes ParseTotems and
        /// ParseUnlockOrder, which check unit ids. ParseMaterials precedes ParseBundles, which
        /// looks up materials. ParseBundles precedes every reader that resolves rewards or costs,
        /// and ParseConditions precedes ParseQuests. Moving a reader above the one it depends on
        /// makes its lookups fail.
        /// </summary>
        void ParseDict(Dictionary<string, object> dict)
        {
            var parsers = new Action<Dictionary<string, object>>[] {
                ParseGlobals,
                ParseUnits,
                ParseTotems,
                ParseScenes,
                ParseMaterials,
                ParseTokens,
                ParseBundles,
                ParseUpgrades,
                ParseFeeds,
                ParseTutorial,
                ParseRanks,
                ParseUnitFilters,
                ParseConditions,
                ParseQuests,
                ParseAchievements,
                ParseShopItems,
                ParseSKUs,
                ParseBoxes,
                ParseGuaranteedBoxes,
                ParseCountryFlags,
                ParseCollectibles,
                ParseGUIElems,
                ParseUnlockOrder,
                ParseXP,
                ParseBannedIDs,
                ParseColors,
                ParseAssetBundles,
				ParseCampaignPVE,
                ParseClanShop,
                ParseBossFights,
                ParseShopOffers,
                ParseBoxesCycle,
                ParseSkins,
                ParseBeeps,
            };

            // Each reader runs in its own try. An exception that escapes one sheet, including a
            // sheet name missing from dict, is logged with the reader's method name, and the
            // remaining readers still run. Entries that the reader added before failing stay in
            // place.
            foreach (var parser in parsers)
            {
                try
                {
                    parser(dict);
                }
				catch (Exception e)
				{
					Common.Logger.LogError("Error parsing content " + parser.Method.Name + "\n" + e.Message);
				}
            }
        }


		/// <summary>
		/// Lenient integer read for optional numeric cells. obj is converted with ToString, and
		/// empty or non-integer text gives defaultValue instead of throwing: "12" gives 12, while
		/// "" or "1.5" give defaultValue. int.TryParse here uses the current culture, unlike the
		/// invariant-culture parses elsewhere.
		/// </summary>
		int ParseInt(object obj, int defaultValue = 0)
		{
			string s = obj.ToString();
			if (string.IsNullOrEmpty(s)) return defaultValue;
			int result;
			if (int.TryParse(s, out result))
				return result;
			return defaultValue;
		}

		/// <summary>
		/// Rows with an empty id are skipped. Any other row that throws is logged by id and left
		/// out of quests, because ParseQuest adds a quest only after all its fields and stages are
		/// built.
		/// </summary>
		private void ParseQuests(Dictionary<string, object> dict)
		{
			var quests = (List<object>)dict["Quests"];

			foreach (List<object> row in quests)
			{
				if (string.IsNullOrEmpty(row[0].ToString())) continue;
				try { ParseQuest(row); }
				catch (System.Exception e)
				{
					Common.Logger.LogError("Error parsing quest " + row[0].ToString() + "\n" + e.Message);
				} 
			}
		}

		/// <summary>
		/// Skips rows without a name and logs a failing row with its stack trace. ParseTotem adds
		/// the totem before reading the rest, so a failing row stays in totems with only the fields
		/// set before the error.
		/// </summary>
		void ParseTotems(Dictionary<string, object> dict)
		{
			var Totems = (List<object>)dict["Totems"];

			foreach (List<object> row in Totems)
			{
				if (string.IsNullOrEmpty(row[(int)TotemAttribute.Name].ToString())) continue;
				try { ParseTotem(row); }
				catch (System.Exception e)
				{
                    Common.Logger.LogError("Totem: " + row[(int)TotemAttribute.Name].ToString() + ": " + e.Message + "\n" + e.StackTrace);
				}
			}
		}

		void ParseTotem(List<object> data)
		{
			TotemData td = new TotemData();

			td.totem = data[(int)TotemAttribute.Name].ToString();
			// Registered before the numeric columns are parsed; a duplicate name throws here, and
			// the first totem with that name is kept.
			totems.Add(td.totem, td);

			td.minion = data[(int)TotemAttribute.Minion].ToString();
			td.tower = data[(int)TotemAttribute.Tower].ToString();

			// Each pool column has spaces, tabs and line breaks removed, is split on ';' and
			// yields one invariant-culture number per part, so "3; 5;7" becomes [3, 5, 7]. An
			// empty cell or a trailing ';' leaves an empty part, which Parse rejects, so the row
			// is logged as failed.
			td.poolSize = InGame.Utils.TextUtils.RemoveChars(data[(int)TotemAttribute.PoolSize].ToString(), ' ', '\n', '\r', '\t').Split(';').Select( s => Int32.Parse( s, CultureInfo.InvariantCulture ) ).ToArray();
			td.poolCooldown = InGame.Utils.TextUtils.RemoveChars(data[(int)TotemAttribute.PoolCooldown].ToString(), ' ', '\n', '\r', '\t').Split(';').Select( s => Single.Parse( s, CultureInfo.InvariantCulture ) ).ToArray();
			td.poolStep = InGame.Utils.TextUtils.RemoveChars(data[(int)TotemAttribute.PoolStep].ToString(), ' ', '\n', '\r', '\t').Split(';').Select( s => Int32.Parse( s, CultureInfo.InvariantCulture ) ).ToArray();
            td.minionSpawnInit = new MinionSpawnInitialize();
            // PoolStart and AutoStartCooldown are single invariant-culture values, not lists.
            td.minionSpawnInit.startingPoolAmount = Int32.Parse(data[(int)TotemAttribute.PoolStart].ToString(), CultureInfo.InvariantCulture);
            td.minionSpawnInit.startingAutoCooldown = float.Parse(data[(int)TotemAttribute.AutoStartCooldown].ToString(), CultureInfo.InvariantCulture);
			// Both referenced units must already be in unitsData, which holds because ParseUnits
			// runs first. A blank or unknown reference throws after the totem and all its numbers
			// are stored, so the totem stays in totems and ParseTotems logs the error.
			foreach (string reference in new string[] { td.minion, td.tower })
			{
                if (string.IsNullOrEmpty(reference))
                {
                    throw new System.Exception(string.Format("Missing reference in totem '{0}' ", td.totem));
                }
                if (!unitsData.ContainsKey(reference))
                {
                    throw new System.Exception(string.Format("Missing reference to unit '{0}' in totem '{1}'", reference, td.totem));
                }
			}
		}

        /// <summary>
        /// Reads columns 0 to 7 as id, name, icon, timePass, timeNext, obtain, chain and slot, then
        /// columns 21 and 22 as filter and parameters. Up to three stages follow. Stage n takes its
        /// conditions and reward from columns 8+2n and 9+2n, and its text and text arguments from
        /// columns 14+2n and 15+2n, for n = 0, 1 and 2.
        /// </summary>
        void ParseQuest(List<object> row)
        {
            Model.Quest quest = new Model.Quest();
            quest.id = row[0].ToString();
            quest.name = row[1].ToString();
            quest.icon = row[2].ToString();
            // The times are invariant-culture floats, while slot uses int.Parse with the current
            // culture; a blank cell in any of them throws.
            quest.timePass = float.Parse(row[3].ToString(), CultureInfo.InvariantCulture);
            quest.timeNext = float.Parse(row[4].ToString(), CultureInfo.InvariantCulture);
            quest.slot = int.Parse(row[7].ToString());
            quest.filter = row[21].ToString();
            quest.chain = row[6].ToString();
            // obtain must spell a Model.Quest.Obtain member exactly, because this Enum.Parse
            // overload is case-sensitive.
            quest.obtain = (Model.Quest.Obtain)System.Enum.Parse(typeof(Model.Quest.Obtain), row[5].ToString());
            // Parameters are a comma list with whitespace removed and empty parts dropped, so a
            // blank cell gives an empty list. Each part must match a Model.QuestParameters.Type
            // member name exactly.
            quest.parameters = InGame.Utils.TextUtils.RemoveChars(row[22].ToString(), ' ', '\n', '\r', '\t').Split(',').Where(s => !string.IsNullOrEmpty(s)).Select((string type) => (Model.QuestParameters.Type)System.Enum.Parse(typeof(Model.QuestParameters.Type), type)).ToList();
            quest.stages = new List<Model.Quest.Stage>();
            // This tests column 8, the first stage's condition list; a blank cell there skips that
            // stage without affecting the later ones.
            if (!string.IsNullOrEmpty(row[(int)ConditionColumn.Id + 8].ToString()))
            {
                try { quest.stages.Add(CreateStage(row[8].ToString(), row[9].ToString(), row[14].ToString(), row[15].ToString())); }
                catch { throw; }
            }
            // Stages are appended in order, so if the first stage is blank, the one read from
            // column 10 onward becomes the first in the list.
            if (!string.IsNullOrEmpty(row[(int)ConditionColumn.Id + 10].ToString()))
            {
                try { quest.stages.Add(CreateStage(row[10].ToString(), row[11].ToString(), row[16].ToString(), row[17].ToString())); }
                catch { throw; }
            }
            if (!string.IsNullOrEmpty(row[(int)ConditionColumn.Id + 12].ToString()))
            {
                try { quest.stages.Add(CreateStage(row[12].ToString(), row[13].ToString(), row[18].ToString(), row[19].ToString())); }
                catch { throw; }
            }
            // Added last, so a quest whose stage references an unknown condition is never stored;
            // a duplicate id throws here.
            this.quests.Add(quest.id, quest);
        }

        /// <summary>
        /// Skips rows with an empty id and logs failures by id; rows that ParseAchievement treats
        /// as unavailable return without error.
        /// </summary>
        void ParseAchievements(Dictionary<string, object> dict)
        {
            var achievements = (List<object>)dict["Achievements"];
            foreach (List<object> row in achievements)
            {
                if (string.IsNullOrEmpty(row[0].ToString())) continue;
                try { ParseAchievement(row); }
                catch (System.Exception e)
                {
                    Common.Logger.LogError("Error parsing achievement " + row[0].ToString() + "\n" + e.Message);
                }
            }
        }

        void ParseAchievement(List<object> row)
        {
            string available = row[1].ToString();
            // Only a row whose column 1 reads "yes" in any letter case reaches achievements.
            if (string.IsNullOrEmpty(available) || available.ToLower() != "yes") return;
            
            Model.Achievement achievement = new Model.Achievement();
            achievement.id = row[0].ToString();
            // Stored before the remaining columns are read. A row whose reward bundle (column 5)
            // is missing throws at the bundles lookup and stays in achievements with id, name,
            // image, store ids, order and condition already set.
            this.achievements.Add(achievement.id, achievement);

            achievement.name = row[2].ToString();
            achievement.image = row[3].ToString();
            achievement.idIOSGameCenter = row[8].ToString();
            achievement.idGooglePlay = row[9].ToString();
            // Lenient: a blank or non-integer order gives 0.
            achievement.order = ParseInt(row[10]);
            achievement.condition = row[4].ToString();
            achievement.reward = bundles[row[5].ToString()];
            achievement.text = row[6].ToString();
            // Split with Common.Parameter.Split, the same splitter that CreateStage uses for stage
            // text arguments.
            achievement.textArgs = Common.Parameter.Split(row[7].ToString());
        }


        /// <summary>
        /// Builds one quest stage from four raw cells. The conditions cell is split and each id is
        /// looked up in conditions, so ParseConditions must already have run; an unknown id throws
        /// KeyNotFoundException up through ParseQuest. reward stays an id string here, whereas
        /// achievements resolve theirs to a bundle.
        /// </summary>
        Model.Quest.Stage CreateStage(string conditions, string reward, string text, string textArgs)
        {
            var stage = new Model.Quest.Stage();
            stage.conditions = new List<Model.Condition>();
            var conditionIds = Common.Parameter.Split(conditions);
            foreach (var condition in conditionIds)
            {
                stage.conditions.Add(this.conditions[condition]);
            }
            stage.reward = reward;
            stage.text = text;
            stage.textArgs = Common.Parameter.Split(textArgs);
            return stage;
        }

        /// <summary>
        /// Same skip-and-log pattern as ParseQuests, but ParseCondition stores the condition first,
        /// so a failing row remains with the fields set so far.
        /// </summary>
        void ParseConditions(Dictionary<string, object> dict)
        {
            var conditions = (List<object>)dict["Conditions"];
            foreach (List<object> row in conditions)
            {
                if (string.IsNullOrEmpty(row[0].ToString())) continue;
                try { ParseCondition(row); }
                catch (System.Exception e)
                {
                    Common.Logger.LogError("Error parsing condition " + row[0].ToString() + "\n" + e.Message);
                }
            }
        }

        void ParseCondition(List<object> row)
        {
            Model.Condition condition = new Model.Condition();
            condition.id = row[0].ToString();
            // A duplicate id throws here, leaving the first definition in place.
            conditions.Add(condition.id, condition);

            condition.trigger = row[(int)ConditionColumn.Trigger].ToString();
            condition.target = row[(int)ConditionColumn.Target].ToString();
            condition.@with = row[(int)ConditionColumn.With].ToString();
            condition.without = row[(int)ConditionColumn.Without].ToString();
            // repeat and eval_last are kept as raw text in the _str fields and are not converted
            // here.
            condition.repeat_str = row[(int)ConditionColumn.Repeat].ToString();
            condition.eval_last_str = row[(int)ConditionColumn.Eval_Last].ToString();
            condition.contextExpression = row[(int)ConditionColumn.ContextExpression].ToString();

            // An empty Modes cell leaves condition.modes at its default. Otherwise the text goes
            // through TextUtils.ParseFlags with FirstCaps, and the result is cast to
            // Common.EGameModeUtils.Flags.
            string modes = row[(int)ConditionColumn.Modes].ToString();
            if (!string.IsNullOrEmpty(modes))
            {
                condition.modes = (Common.EGameModeUtils.Flags)InGame.Utils.TextUtils.ParseFlags<Common.EGameModeUtils.Flags>(
                    modes, 
                    InGame.Utils.TextUtils.FirstCaps);
            }
        }


        /// <summary>
        /// No row is skipped and there is no per-row try. A blank id is stored under the empty key,
        /// and any exception, such as a repeated id, ends this sheet with the earlier filters kept.
        /// </summary>
        void ParseUnitFilters(Dictionary<string, object> dict)
        {
            var unitFilters = (List<object>)dict["UnitFilters"];

            foreach (List<object> row in unitFilters)
            {
                Model.UnitFilter unitFilter = new Model.UnitFilter();
                unitFilter.id = row[(int)UnitFiltersColumns.id].ToString();
                this.unitFilters.Add(unitFilter.id, unitFilter);

                unitFilter.by_team = row[(int)UnitFiltersColumns.by_team].ToString();
                unitFilter.by_category = row[(int)UnitFiltersColumns.by_category].ToString();
                unitFilter.by_token = row[(int)UnitFiltersColumns.by_token].ToString(); 
                unitFilter.by_element = row[(int)UnitFiltersColumns.by_element].ToString(); 
                // The same cleaning that ParseUnit applies to unit.tags: whitespace removed,
                // invariant lowercase, comma split, empty parts dropped.
                unitFilter.by_tags = InGame.Utils.TextUtils.RemoveChars(row[(int)UnitFiltersColumns.by_tags].ToString(), ' ', '\n', '\r', '\t').ToLowerInvariant().Split(',').Where(s => !string.IsNullOrEmpty(s)).ToArray(); 

                // The filter values stay as raw text; level, auto_level and power_level are not
                // converted to numbers here.
                unitFilter.team = row[(int)UnitFiltersColumns.team].ToString();
                unitFilter.category = row[(int)UnitFiltersColumns.category].ToString();
                unitFilter.token = row[(int)UnitFiltersColumns.token].ToString();
                unitFilter.element = row[(int)UnitFiltersColumns.element].ToString();
                unitFilter.name = row[(int)UnitFiltersColumns.name].ToString();
                unitFilter.level = row[(int)UnitFiltersColumns.level].ToString();
                unitFilter.auto_level = row[(int)UnitFiltersColumns.auto_level].ToString();
                unitFilter.power_level = row[(int)UnitFiltersColumns.power_level].ToString();
            }
        }

        /// <summary>
        /// Every row becomes a token, blank ones included; a repeated id throws and stops the rest
        /// of the sheet.
        /// </summary>
        void ParseTokens(Dictionary<string, object> dict)
        {
            var tokens = (List<object>)dict["Tokens"];

            foreach (List<object> row in tokens)
            {
                Token token = new Token();
                token.id = row[0].ToString();
                this.tokens.Add(token.id, token);

                token.name = row[1].ToString();
            }
        }

        /// <summary>
        /// Each row is parsed in its own try and logged by id; blank rows are not skipped.
        /// </summary>
        void ParseBundles(Dictionary<string, object> dict)
        {
            var bundles = (List<object>)dict["Bundles"];

			foreach (List<object> row in bundles)
			{
				try { ParseBundle(row); }
				catch (System.Exception e)
				{
					Common.Logger.LogError("Error Parsing " + row[0].ToString() + "\n" + e.Message);
				}
			}
        }

        /// <summary>
        /// Columns: 0 id, 1 tokens, 2 gems, 3 materials, 4 gachas, 5 xp, 6 avatars, 7 bundle
        /// unlocks, 8 panel_group, 9 clan coins, 10 collectibleId. The bundle is stored before
        /// these are read, so a row that fails later, for example on an unknown material, stays in
        /// bundles with the lists filled so far.
        /// </summary>
        void ParseBundle(List<object> row)
        {
            ServiceMessages.Bundle bundle = new ServiceMessages.Bundle();
            bundle.id = row[0].ToString();
            bundles.Add(bundle.id, bundle);
            bundle.materials = new List<ServiceMessages.Material>();
            bundle.tokens = new List<ServiceMessages.Token>();

            // Split yields the key/value items and GetNames their names; each token's quantity is
            // then read from the same item list by its name.
            List<string> tokenKeyValues = Common.Parameter.Split(row[1].ToString());
            List<string> tokenIds = Common.Parameter.GetNames(tokenKeyValues);
            foreach (string tokenId in tokenIds)
            {
                ServiceMessages.Token token = new ServiceMessages.Token();
                token.id = tokenId;
                bundle.tokens.Add(token);
                token.quantity = Common.Parameter.ParseInt(tokenKeyValues, tokenId, 0);
            }
            // Lenient: blank or non-integer gems give 0.
            bundle.gems = ParseInt(row[2]);

            List<string> materialKeyValues = Common.Parameter.Split(row[3].ToString());
            List<string> materialIds = Common.Parameter.GetNames(materialKeyValues);
            foreach (var materialId in materialIds)
            {
                // Each material id must already be in materials, which ParseMaterials fills
                // earlier; an unknown id throws KeyNotFoundException. The bundle holds the result
                // of Copy(), and quantity is set on that result.
                ServiceMessages.Material material = materials[materialId].Copy();
                bundle.materials.Add(material);
                material.quantity = Common.Parameter.ParseInt(materialKeyValues, materialId, 0);
            }

            List<string> gachaKeyValues = Common.Parameter.Split(row[4].ToString());
            List<string> gachaTypeIds = Common.Parameter.GetNames(gachaKeyValues);
            foreach (var gachaTypeId in gachaTypeIds)
            {
                // Gachas are expanded rather than counted: an amount of 3 for one type adds three
                // Gacha objects of that type, and an amount of 0 or less adds none.
                int amount = Common.Parameter.ParseInt(gachaKeyValues, gachaTypeId, 0);
                for (int i = 0; i < amount; i++)
                {
                    ServiceMessages.Gacha gacha = new ServiceMessages.Gacha();
                    bundle.gachas.Add(gacha);
                    gacha.type = gachaTypeId;
                }
            }
            // xp is passed as text; ParseInt calls ToString on whatever it receives, so the result
            // is the same as for the raw cell.
            bundle.xp = ParseInt(row[5].ToString());
            // Avatars and bundle unlocks are comma lists with whitespace removed and empty parts
            // dropped, so a blank cell gives an empty list and "a, b," gives [a, b].
            bundle.avatars = InGame.Utils.TextUtils.RemoveChars(row[6].ToString(), ' ', '\n', '\r', '\t').Split(',').Where(s => !string.IsNullOrEmpty(s)).ToList();
            bundle.bundleUnlocks = InGame.Utils.TextUtils.RemoveChars(row[7].ToString(), ' ', '\n', '\r', '\t').Split(',').Where(s => !string.IsNullOrEmpty(s)).ToList();
            bundle.panel_group = row[8].ToString();
            List<string> clanCoinPerMatchKeyValues = Common.Parameter.Split(row[9].ToString());
            var clanCoinNames = Common.Parameter.GetNames(clanCoinPerMatchKeyValues);
            // counter walks clanCoinPerMatchKeyValues in step with the names from GetNames,
            // pairing the n-th name with the n-th raw item.
            int counter = 0;
            foreach (var name in clanCoinNames)
            {
                ServiceMessages.ClanCoins coins = new ServiceMessages.ClanCoins();
                coins.type = name;
                coins.value = Common.Parameter.ParseInt(clanCoinPerMatchKeyValues, name, 0);

                // The value assigned here replaces the one read through Common.Parameter.ParseInt
                // just above. It is the text after the item's first ':' parsed with int.Parse, or
                // 0 when the item has no ':'. For "gold:5" it gives 5; non-numeric text after ':'
                // throws, and the row is logged.
                var currentItem = clanCoinPerMatchKeyValues[counter++];
                var separatorIndex = currentItem.IndexOf(':');
                coins.value = separatorIndex < 0 ? 0 : int.Parse(currentItem.Substring(separatorIndex + 1));

                bundle.clanCoins.Add(coins);
            }
            bundle.collectibleId = row[10].ToString();
        }

        /// <summary>
        /// No per-row try: a repeated rank or an invalid multiplier ends the sheet, and the ranks
        /// added so far are kept. The key is the raw column text, so "03" is stored under "03"
        /// while rank.rank becomes 3.
        /// </summary>
        void ParseRanks(Dictionary<string, object> dict)
        {
            var ranks = (List<object>)dict["Ranks"];

            foreach (List<object> row in ranks)
            {
                Rank rank = new Rank();
                this.ranks.Add(row[(int)RankColumns.rank].ToString(), rank);
                rank.rank = ParseInt(row[(int)RankColumns.rank]);
                rank.elo = ParseInt(row[(int)RankColumns.elo]);
                rank.descend = ParseInt(row[(int)RankColumns.descend]);
                rank.victory_elo = ParseInt(row[(int)RankColumns.victory_elo]);
                rank.defeat_elo = ParseInt(row[(int)RankColumns.defeat_elo]);
                rank.totem_elo = ParseInt(row[(int)RankColumns.totem_elo]);
                rank.scene = row[(int)RankColumns.scene].ToString();
                // A reward id that is not in bundles, including an empty cell, leaves
                // season_reward unset instead of failing.
                if (bundles.ContainsKey(row[(int)RankColumns.reward].ToString()))
                {
                    rank.season_reward = bundles[row[(int)RankColumns.reward].ToString()];
                }
                rank.defeats_before_bot = ParseInt(row[(int)RankColumns.defeat_before_bot]);
                rank.defeats_before_bot_among = ParseInt(row[(int)RankColumns.among]);
                rank.victim_skill_min = ParseInt(row[(int)RankColumns.victim_skill_min]);
                rank.victim_skill_max = ParseInt(row[(int)RankColumns.victim_skill_max]);
                rank.regular_skill = ParseInt(row[(int)RankColumns.regular_bot_skill]);
                rank.matchmaking_timeout = ParseInt(row[(int)RankColumns.matchmaking_timeout]);
                // The two multipliers use float.Parse with the invariant culture and have no
                // default, so a blank cell throws. At that point the rank is already registered
                // with every other field set.
                rank.gacha_token_multiplier = float.Parse(row[(int)RankColumns.gacha_token_multiplier].ToString(), CultureInfo.InvariantCulture);
                rank.gift_token_multiplier = float.Parse(row[(int)RankColumns.gift_token_multiplier].ToString(), CultureInfo.InvariantCulture);
            }
        }

        void ParseShopOffers(Dictionary<string, object> dict)
        {
            var shopOffers = (List<object>)dict["ShopOffers"];

            foreach (List<object> row in shopOffers)
            {
                ShopOffers shopOffer = new ShopOffers();
                this.shopOffers.Add(row[(int)ShopOffersColumns.id].ToString(), shopOffer);
                string priceString = row[(int)ShopOffersColumns.price].ToString();
                // A price starting with "sku" is kept as an SKU id, and price_gems is 0. Any other
                // text is read as a gem count, with blank or invalid text giving 0. So "sku_gold"
                // gives price_sku "sku_gold", while "250" gives price_gems 250 and an empty
                // price_sku.
                shopOffer.price_sku = priceString.StartsWith("sku") ? priceString : string.Empty;
                shopOffer.price_gems = priceString.StartsWith("sku") ? 0 : ParseInt(priceString, 0);
                // An unknown or empty bundle id leaves bundle unset.
                if (bundles.ContainsKey(row[(int)ShopOffersColumns.bundle].ToString()))
                {
                    shopOffer.bundle = bundles[row[(int)ShopOffersColumns.bundle].ToString()];
                }
                shopOffer.offer_text = row[(int)ShopOffersColumns.offer_text].ToString();
                shopOffer.forbidden_heroes = Common.Parameter.Split(row[(int)ShopOffersColumns.forbidden_heroes].ToString());
            }
        }

        /// <summary>
        /// Each row maps an id to a box name; the name is not checked against boxes.
        /// </summary>
        void ParseBoxesCycle(Dictionary<string, object> dict)
        {
            var boxesCycle = (List<object>)dict["BoxesCycle"];

            foreach (List<object> row in boxesCycle)
            {
                BoxesCycle boxCycle = new BoxesCycle();
                this.boxesCycles.Add(row[(int)BoxesCycleColumns.id].ToString(), boxCycle);
                boxCycle.box_name = row[(int)BoxesCycleColumns.box_name].ToString();
            }
        }

        /// <summary>
        /// Every row, blank ones included, adds its first two cells as raw text; a repeated key
        /// throws and stops the rest of the sheet.
        /// </summary>
        void ParseGlobals(Dictionary<string, object> dict)
        {
            var glob = (List<object>)dict["Globals"];

            foreach (List<object> row in glob)
            {
                globals.Add(row[0].ToString(), row[1].ToString());
            }
        }

        /// <summary>
        /// Rows whose id is blank or the literal "None" are skipped. Other failures are logged with
        /// the stack trace, and the unit stays registered with whatever ParseUnit set before the
        /// error.
        /// </summary>
        void ParseUnits(Dictionary<string, object> dict)
        {
            var unitsdata = (List<object>)dict["UnitsData"];
            foreach (List<object> row in unitsdata)
            {
				if (row[0].ToString() == "None" || string.IsNullOrEmpty(row[0].ToString())) continue;
				try { ParseUnit(row); }
				catch (System.Exception e)
				{
					Common.Logger.LogError("Error ParseUnits " + row[0].ToString() + "\n" + e.Message + "\n" + e.StackTrace);
				}
            }
        }

        /// <summary>
        /// Column map: 0 id, 1 name, 2 category, 3 element, 4 prefab, 5 rarity, 6 tags, 7
        /// powerup_desc, 8 auto_desc, 9 hero_desc, 10 to 12 hit effects, 13 rank, 14 order, 15 and
        /// 16 titles, 17 disabled, 18 deployText, 19 canBeSponsored, 20 clanExclusive, 21
        /// UI3D_HeroScale.
        /// </summary>
        UnitData ParseUnit(List<object> row)
        {
            UnitData unit = new UnitData();
            unit.id = row[0].ToString();
            unitsData.Add(unit.id, unit);

            unit.name = row[1].ToString();
            unit.rank = ParseInt(row[13]);
            // category and element must match Common.UnitCategory and Common.Element member names
            // exactly, because this Enum.Parse overload is case-sensitive; rarity goes through
            // TextUtils.ParseEnum instead.
            unit.category = (Common.UnitCategory) System.Enum.Parse(typeof(Common.UnitCategory), row[2].ToString());
            unit.element = (Common.Element)System.Enum.Parse(typeof(Common.Element), row[3].ToString());
            unit.prefab = row[4].ToString();
            unit.rarity = (Common.Rarity)InGame.Utils.TextUtils.ParseEnum<Common.Rarity>(row[5].ToString(), true); 

            // Whitespace is removed, the text is lowercased with the invariant culture, split on
            // commas and cleared of empty parts, so "Fire, Tank" becomes [fire, tank].
            unit.tags = InGame.Utils.TextUtils.RemoveChars(row[6].ToString(), ' ', '\n', '\r', '\t').ToLowerInvariant().Split(',').Where(s => !string.IsNullOrEmpty(s)).ToArray();
            unit.hero_desc = row[9].ToString();
            unit.powerup_desc = row[7].ToString();
            unit.auto_desc = row[8].ToString();
            unit.regular_hit_fx = row[10].ToString();
            unit.auto_hit_fx = row[11].ToString();
            unit.powerup_hit_fx = row[12].ToString();
            // A blank order cell leaves unit.order untouched, whereas non-blank invalid text gives
            // 0.
            if (!string.IsNullOrEmpty(row[14].ToString()))
            {
                unit.order = ParseInt(row[14]);
            }
            unit.powerup_title = row[15].ToString();
            unit.auto_title = row[16].ToString();
            // These yes/no columns compare case-insensitively against "yes"; any other text,
            // including a blank cell, gives false.
            unit.disabled = row[17].ToString().ToLowerInvariant() == "yes";
            unit.deployText = row[18].ToString(); 
            unit.canBeSponsored = row[19].ToString().ToLowerInvariant() == "yes";
			unit.clanExclusive = row[20].ToString().ToLowerInvariant() == "yes";
			// Read as an integer, so a fractional value such as "1.5" gives 0.
			unit.UI3D_HeroScale = ParseInt(row[21]);
			return unit;
        }
            

        /// <summary>
        /// Rows are grouped by hero. A non-empty column 1 sets the current hero, and the following
        /// rows with a blank column 1 inherit it: for rows A (hero X), B (blank) and C (hero Y), A
        /// and B get unit X and C gets Y. Rows with a blank id are skipped before column 1 is read,
        /// so they never change the current hero.
        /// </summary>
        void ParseUpgrades(Dictionary<string, object> dict)
        {
            var upgrades = (List<object>)dict["Upgrades"];

            string hero = null;

            foreach (List<object> row in upgrades)
            {
                try
                {
                    if (string.IsNullOrEmpty(row[0].ToString())) continue;
                    if (row[1].ToString().Length > 0)
                    {
                        // The hero is updated before ParseUpgrade runs, so it carries forward even
                        // when that row then fails.
                        hero = row[1].ToString();
                    }
                    ParseUpgrade(hero, row);
                }
                catch (System.Exception e)
                {
                    Common.Logger.LogError("Error parsing '" + row[0].ToString() + "'\n" + e.Message);
                }
            }
        }

        /// <summary>
        /// Column 2 is the level, 3 the required cost bundle id, 4 the optional powerup cost bundle
        /// id and 6 the time; column 5 is not read. Costs are resolved against bundles, so an
        /// unknown id throws after the upgrade is registered.
        /// </summary>
        void ParseUpgrade(string hero, List<object> row)
        {
            ServiceMessages.Upgrade upgrade = new ServiceMessages.Upgrade();
            upgrade.id = row[0].ToString();
            this.upgrades.Add(upgrade.id, upgrade);

            upgrade.unit_id = hero;
            upgrade.level = int.Parse(row[2].ToString());
            upgrade.cost = bundles[row[3].ToString()];
            upgrade.powerup_cost = string.IsNullOrEmpty(row[4].ToString()) ? null : bundles[row[4].ToString()];
            upgrade.time = int.Parse(row[6].ToString());
        }


        /// <summary>
        /// Only the literal "None" is skipped, so a blank row is stored under the empty key, and
        /// with no per-row try a repeated id ends the sheet. This must run before ParseBundles,
        /// which looks up materials by id.
        /// </summary>
        void ParseMaterials(Dictionary<string, object> dict)
        {
            var materials = (List<object>)dict["Materials"];

            foreach (List<object> row in materials)
            {
                if (row[0].ToString() == "None")
                {
                    continue;
                }
                ServiceMessages.Material material = new ServiceMessages.Material();
                material.id = row[0].ToString();
                this.materials.Add(material.id, material);

                material.element = row[1].ToString();
                material.icon = row[2].ToString();
                material.tid_name = row[3].ToString();
                material.text_long = row[4].ToString();
            }

        }

        /// <summary>
        /// No per-row try: a bad date or an unknown reward ends the sheet, leaving that feed
        /// registered with the fields set before the error.
        /// </summary>
        void ParseFeeds(Dictionary<string, object> dict)
        {
            var feeds = (List<object>)dict["Feeds"];

            foreach (List<object> row in feeds)
            {
                ServiceMessages.Feed feed = new ServiceMessages.Feed();
                feed.id = row[0].ToString();
                this.feeds.Add(feed.id, feed);

                feed.icon = row[1].ToString();
                feed.title = row[2].ToString();
                feed.body = row[3].ToString();
                feed.order = ParseInt(row[4]);
                // Case-insensitive comparison with "yes"; any other text gives false.
                feed.once = row[5].ToString().ToLowerInvariant() == "yes";
                feed.reward = string.IsNullOrEmpty(row[6].ToString()) ? null : bundles[row[6].ToString()];
                feed.image_url = row[7].ToString();
                feed.link = row[8].ToString();
                feed.link_alt = row[9].ToString();
                // DateTime.Parse with the invariant culture reads numeric dates month first, and a
                // blank cell throws.
                feed.start_date = DateTime.Parse(row[10].ToString(), CultureInfo.InvariantCulture); 
                feed.end_date = DateTime.Parse(row[11].ToString(), CultureInfo.InvariantCulture); 
                feed.type = ParseInt(row[12]);
            }
        }


        /// <summary>
        /// Reads the "Tutorial" tab into tutorial through the shared routine below.
        /// </summary>
        void ParseTutorial(Dictionary<string, object> dict)
        {
			ParseTutorialCommon( dict, "Tutorial", tutorial );
		}

		/// <summary>
		/// Steps get sequential ids instead of ids from the sheet. number starts at 2 and rises
		/// only for kept rows, so the first kept row is "2" and the next "3", and skipped rows use
		/// no number. A row is skipped if it has fewer than 5 cells or an empty action in column 2;
		/// column 0 is not read.
		/// </summary>
		void ParseTutorialCommon(Dictionary<string, object> dict, string spreadsheetTab, Dictionary<string, TutorialStep> tutorialDict)
		{
			var rows = (List<object>)dict[spreadsheetTab];

            int number = 2;
            // One try covers the whole loop, so the first error stops all remaining steps, and the
            // log reports the number the failing row would have received.
            try
            {
                foreach (List<object> row in rows)
                {
                    if (row.Count < 5 || string.IsNullOrEmpty(row[2].ToString()))
                    {
                        continue;
                    }

                    TutorialStep step = new TutorialStep();
                    step.id = number.ToString();
                    tutorialDict.Add(step.id, step);

                    step.tutorial_id = row[1].ToString();
                    step.action = row[2].ToString();
                    step.param = row[3].ToString();
                    step.text = row[4].ToString();
                    ++number;
                }
            }
            catch (System.Exception e)
            {
                Common.Logger.LogError(string.Format("Error parsing tutorial step {0}: {1}\n{2}", number, e.Message, e.StackTrace));
            }
		}

        /// <summary>
        /// Skips only "None" ids; failures are logged per row, and the item stays registered with
        /// the fields set before the error.
        /// </summary>
        void ParseShopItems(Dictionary<string, object> dict)
        {
            var itemsData = (List<object>)dict["Shop"];

            foreach (List<object> row in itemsData)
            {
				if (row[0].ToString() == "None") continue;
				try { ParseShopItem(row); }
				catch (System.Exception e)
				{
					Common.Logger.LogError("Shop Item: " + row[0].ToString() + "\n" + e.Message);
				}
            }
        }

        void ParseShopItem(List<object> row)
        {
            ShopItem item = new ShopItem();
            item.id = row[0].ToString();
            shopItems.Add(item.id, item);

            item.box_id = row[1].ToString();
            // type must match a ShopItem.Type member name exactly, because this Enum.Parse
            // overload is case-sensitive.
            item.type = (ShopItem.Type)System.Enum.Parse(typeof(ShopItem.Type), row[2].ToString());
            item.cost = ParseInt(row[3]);
            item.timer = ParseInt(row[4]);
            // The date must match yyyy-MM-dd exactly. A blank cell leaves the date at its default;
            // any other format throws.
            if (!string.IsNullOrEmpty(row[5].ToString())){                
				item.start_date = DateTime.ParseExact(row[5].ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
			if (!string.IsNullOrEmpty(row[6].ToString())){                
				item.end_date = DateTime.ParseExact(row[6].ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            // Needs exactly "yes": unlike the unit and feed flags, this comparison is
            // case-sensitive, so "Yes" gives false.
            item.isActive = row[7].ToString() == "yes";
            item.sparks = row[8].ToString();
        }

        /// <summary>
        /// No per-row try: an invalid USD value or an unknown type ends the sheet, and the SKUs
        /// added so far are kept.
        /// </summary>
        void ParseSKUs(Dictionary<string, object> dict)
        {
            var skusData = (List<object>)dict["SKUs"];

            foreach (List<object> row in skusData)
            {
                if (row[0].ToString() == "None") continue;
                SKU sku = new SKU();
                sku.id = row[0].ToString();
                skus.Add(sku.id.ToString(), sku);

                sku.name_TID = row[1].ToString();
                sku.desc_TID = row[2].ToString();
                sku.icon = row[3].ToString();
                sku.items = row[4].ToString();
                sku.tier = ParseInt(row[5]);
                // A decimal read with the invariant culture, so "4.99" means 4.99 whatever the
                // device locale.
                sku.USD_equiv = decimal.Parse(row[6].ToString(), CultureInfo.InvariantCulture);
                sku.gems = ParseInt(row[7]);
                sku.extra_gems = ParseInt(row[8]);
                sku.sparks = row[9].ToString() == "yes";
                sku.google_sku_id = row[10].ToString();
                sku.ios_sku_id = row[11].ToString();
                sku.clan_reward = ParseInt(row[12]);
                sku.sku_type = (SKU.Type)System.Enum.Parse(typeof(SKU.Type), row[13].ToString());
                sku.next_targeted = row[14].ToString();
                sku.offer_text = row[15].ToString();
            }
        }

        /// <summary>
        /// Failures are logged by id only, without the exception message.
        /// </summary>
        void ParseBoxes(Dictionary<string, object> dict)
        {
            var boxesData = (List<object>)dict["Boxes"];

            foreach (List<object> row in boxesData)
            {
                if (row[0].ToString() == "None") continue;
                try
                {
                    ParseBox(row);
                }
				catch (System.Exception)
				{
					Common.Logger.LogError("Parsing box: " + row[0].ToString());
				}
            }
        }

        /// <summary>
        /// The box is stored only at the end, so any check that fails below leaves no entry in
        /// boxes. Columns 7 to 11 hold up to five optional slots, 12 the box-wide common, rare and
        /// epic values, 13 the optional InfoOLD ranges, and 14 to 22 display text.
        /// </summary>
        void ParseBox(List<object> row)
        {
            Box box = new Box();
            box.id = row[0].ToString();
            box.image = row[1].ToString();
            box.box_name = row[2].ToString();
            box.countdown = ParseInt(row[5]);
            box.unlock = ParseInt(row[6]);

            var infoParams = Common.Parameter.Split(row[12].ToString());
            // These box-wide values are passed as the third argument to each slot's own common,
            // rare and epic lookups below.
            var common = Common.Parameter.ParseFloat(infoParams, "common");
            var rare = Common.Parameter.ParseFloat(infoParams, "rare");
            var epic = Common.Parameter.ParseFloat(infoParams, "epic");

            box.slots = new List<Box.Slot>();
            // i runs over columns 7 to 11; blank slot cells are skipped, so a box can have fewer
            // than five slots.
            for (int i = 7; i < 12; i++)
            {
                if (string.IsNullOrEmpty(row[i].ToString())) continue;

                List<string> slotParams = Common.Parameter.Split(row[i].ToString());

                var slot = new Box.Slot();
                slot.gems = Common.Parameter.ParseInt(slotParams, "gems");
                // Percentages in the sheet are stored as fractions, so gems_p 25 becomes 0.25.
                slot.gems_p = Common.Parameter.ParseFloat(slotParams, "gems_p") / 100f;
                slot.gems_r = Common.Parameter.ParseInt(slotParams, "gems_r");
                // A slot with gems but no positive gems_p throws, as does a gems_r larger than
                // gems; equal values pass, such as gems 10 with gems_r 10. Tokens and materials
                // follow the same two rules.
                if (slot.gems > 0 && slot.gems_p <= 0)
                    throw new System.Exception("gems_p must be > 0");
                if (slot.gems < slot.gems_r)
                    throw new System.Exception("gems_r must be < gems");

                slot.tokens = Common.Parameter.ParseInt(slotParams, "tokens");
                slot.tokens_p = Common.Parameter.ParseFloat(slotParams, "tokens_p") / 100f;
                slot.tokens_r = Common.Parameter.ParseInt(slotParams, "tokens_r");
                if (slot.tokens > 0 && slot.tokens_p <= 0)
                    throw new System.Exception("tokens_p must be > 0");
                if (slot.tokens < slot.tokens_r)
                    throw new System.Exception("tokens_r must be < tokens");

                slot.materials = Common.Parameter.ParseInt(slotParams, "materials");
                slot.materials_p = Common.Parameter.ParseFloat(slotParams, "materials_p")/100f;
                slot.materials_r = Common.Parameter.ParseInt(slotParams, "materials_r");
                if (slot.materials > 0 && slot.materials_p <= 0)
                    throw new System.Exception("materials_p must be > 0");
                if (slot.materials < slot.materials_r)
                    throw new System.Exception("materials_r must be < materials");

                // coinEpic has a probability but no _r value and is not checked.
                slot.coinsEpic = Common.Parameter.ParseInt(slotParams, "coinEpic");
                slot.coinsEpic_p = Common.Parameter.ParseFloat(slotParams, "coinEpic_p")/100f;

                // These per-token probabilities are stored as read, without the division by 100
                // that the _p values above get.
                slot.commonTok_p = Common.Parameter.ParseFloat(slotParams, "common", common);
                slot.rareTok_p = Common.Parameter.ParseFloat(slotParams, "rare", rare);
                slot.epicTok_p = Common.Parameter.ParseFloat(slotParams, "epic", epic);

                box.slots.Add(slot);
            }

            Box.Info boxinfo = new Box.Info();
            boxinfo.tokens = row[14].ToString();
            boxinfo.gems = row[15].ToString();
            boxinfo.materials = row[16].ToString();
            boxinfo.coinEpic = row[17].ToString();
            boxinfo.rare = row[18].ToString();
            boxinfo.epic = row[19].ToString();
            boxinfo.nextTokens = row[20].ToString();
            boxinfo.nextMaterials = row[21].ToString();
            boxinfo.nextEpic = row[22].ToString();

            box.box_info = boxinfo;

            box.description = row[3].ToString();
            List<string> keyValues = Common.Parameter.Split(row[4].ToString());
            // resource_types keeps only the names from the key/value items of column 4; their
            // values are dropped.
            box.resource_types = Common.Parameter.GetNames(keyValues);

            // box_info_old is set only when column 13 has text; otherwise it stays unset.
            if (!string.IsNullOrEmpty(row[13].ToString()))
            {
                var dictionary = Common.Parameter.Split(row[13].ToString());

                Box.InfoOLD slotinfo = new Box.InfoOLD();
                slotinfo.gems_min = Common.Parameter.ParseInt(dictionary, "gems_min");
                slotinfo.gems_max = Common.Parameter.ParseInt(dictionary, "gems_max");
                slotinfo.neutral_min = Common.Parameter.ParseInt(dictionary, "neutral_min");
                slotinfo.neutral_max = Common.Parameter.ParseInt(dictionary, "neutral_max");
                slotinfo.common_min = Common.Parameter.ParseInt(dictionary, "common_min");
                slotinfo.common_max = Common.Parameter.ParseInt(dictionary, "common_max");
                slotinfo.epic_min = Common.Parameter.ParseInt(dictionary, "epic_min");
                slotinfo.epic_max = Common.Parameter.ParseInt(dictionary, "epic_max");
                slotinfo.rare_min = Common.Parameter.ParseInt(dictionary, "rare_min");
                slotinfo.rare_max = Common.Parameter.ParseInt(dictionary, "rare_max");
                slotinfo.materials_min = Common.Parameter.ParseInt(dictionary, "materials_min");
                slotinfo.materials_max = Common.Parameter.ParseInt(dictionary, "materials_max");

                box.box_info_old = slotinfo;
            }

            this.boxes.Add(box.id.ToString(), box);
        }

        void ParseGuaranteedBoxes(Dictionary<string, object> dict)
        {
            var boxesData = (List<object>)dict["GuaranteedBoxes"];

            foreach (List<object> row in boxesData)
            {
                if (row[0].ToString() == "None") continue;
                try
                {
                    ParseGuaranteedBox(row);
                }
				catch (System.Exception )
				{
					Common.Logger.LogError("Parsing Guaranteed box: " + row[0].ToString());
				}
            }
        }

        /// <summary>
        /// Registered under the raw column 0 text before anything else is parsed, so a row that
        /// fails a tier check stays in guaranteedboxes. box.id reads the same cell leniently and
        /// gives 0 for non-numeric text.
        /// </summary>
        void ParseGuaranteedBox(List<object> row)
        {
            GuaranteedBox box = new GuaranteedBox();
            guaranteedboxes.Add(row[0].ToString(), box);

            box.id = ParseInt(row[0]);
            var images = Common.Parameter.Split(row[1].ToString());
            // images keeps only the names from the key/value items of column 1.
            box.images = Common.Parameter.GetNames( images );
            box.token = row[2].ToString();
            box.rank_offset = ParseInt(row[3]);

            box.tiers = new List<GuaranteedBox.Tier>();

            // Columns 4 to 6 hold up to three optional tiers; blank ones are skipped.
            for (int i = 4; i < 7; i++)
            {
                if (string.IsNullOrEmpty(row[i].ToString())) continue;

                var slotParams = Common.Parameter.Split(row[i].ToString());

                var slot = new GuaranteedBox.Tier();
                slot.guaranteed = Common.Parameter.ParseInt(slotParams, "guaranteed");
                slot.guaranteed_r = Common.Parameter.ParseInt(slotParams, "guaranteed_r");
                
                slot.tokens = Common.Parameter.ParseInt(slotParams, "tokens");
                slot.tokens_r = Common.Parameter.ParseInt(slotParams, "tokens_r");
                slot.tokens_slots = Common.Parameter.ParseInt(slotParams, "tokens_slots");

                slot.materials = Common.Parameter.ParseInt(slotParams, "materials");
                slot.materials_r = Common.Parameter.ParseInt(slotParams, "materials_r");
                slot.materials_slots = Common.Parameter.ParseInt(slotParams, "materials_slots");

                slot.cost = Common.Parameter.ParseInt(slotParams, "cost");


				// An _r value may not exceed its base value: guaranteed 5 with guaranteed_r 7
				// gives 5 - 7 = -2 and throws, while equal values pass.
				if (slot.guaranteed - slot.guaranteed_r < 0) throw new System.Exception("GuaranteedBox Parser error: tier.guaranteed - tier.guaranteed_r must be > 0" );
				if (slot.tokens - slot.tokens_r < 0) throw new System.Exception("GuaranteedBox Parser error: tier.tokens - tier.tokens_r  must be > 0" );
				if (slot.materials - slot.materials_r < 0) throw new System.Exception("GuaranteedBox Parser error: tier.materials - tier.materials_rmust be > 0" );

				box.tiers.Add(slot);
            }

            box.info = new List<GuaranteedBox.Info>();

            // Three groups of three columns follow the box name: i = 0 reads columns 8 to 10, i =
            // 1 reads 11 to 13 and i = 2 reads 14 to 16. All three groups are added even when
            // their tiers were left blank.
            for (int i = 0; i < 3; i++)
            {
                var boxinfo = new GuaranteedBox.Info();
                boxinfo.tokens = row[8 + i * 3].ToString();
                boxinfo.guaranteed = row[9 + i * 3].ToString();
                boxinfo.materials = row[10 + i * 3].ToString();

                box.info.Add(boxinfo);
            }

            box.box_name = row[7].ToString();
        }

        /// <summary>
        /// Blank and "None" ids are skipped; column 2 is not read, and the icon comes from column
        /// 3.
        /// </summary>
        void ParseCountryFlags(Dictionary<string, object> dict)
        {
            var boxesData = (List<object>)dict["Flags"];

            foreach (List<object> row in boxesData)
            {
                var flagId = row[0].ToString();
                if (string.IsNullOrEmpty(flagId) || flagId == "None") continue;

                var flag = new CountryFlag();
                flag.id = flagId;
                countryFlags.Add(flag.id, flag);

                flag.name = row[1].ToString();
                flag.icon = row[3].ToString();
            }
        }

        /// <summary>
        /// No per-row try: an unknown type throws after the item is added, which ends the sheet.
        /// That item stays with id, image, desc and isActive set, and later rows are not read.
        /// </summary>
        void ParseCollectibles(Dictionary<string, object> dict)
        {
            var collectiblesData = (List<object>)dict["Collectibles"];

            foreach (List<object> row in collectiblesData)
            {
                var itemId = row[0].ToString();
                if (string.IsNullOrEmpty(itemId)) continue;

                var item = new Collectible();
                collectibles.Add(itemId, item);

                item.id = itemId;
                item.image = row[1].ToString();
                item.desc = row[2].ToString();
                // True only for the exact text "1".
                item.isActive = row[3].ToString() == "1";

                // The type names must appear in lowercase exactly as written.
                var typeString = row[4].ToString();
                if (typeString == "tournament")
                {
                    item.type = Collectible.Type.TOURNAMENT;
                }
                else if (typeString == "solo")
                {
                    item.type = Collectible.Type.SOLO;
                }
                else if (typeString == "clan")
                {
                    item.type = Collectible.Type.CLAN;
                }
                else
                {
                    throw new System.Exception(string.Format("Unknown collectible type '{0}'", typeString));
                }

                item.placementLimit = int.Parse(row[5].ToString());
            }
        }

		void ParseGUIElems(Dictionary<string, object> dict)
        {
            var guiElemsData = (List<object>)dict["GUIElem"];

            foreach (List<object> row in guiElemsData)
            {
				if (row[0].ToString() == "None") continue;
                GUIElem elem = new GUIElem();
				elem.id = row[0].ToString();
				guiElems.Add(elem.id, elem);
				elem.tid = row[1].ToString();
				elem.obj = row[2].ToString();
            }
        }

        /// <summary>
        /// Only the id column is read; a repeated id is logged and the first entry kept.
        /// </summary>
        void ParseBannedIDs(Dictionary<string, object> dict)
        {
            var BannedIDs = (List<object>)dict["BannedIDs"];

            foreach (List<object> row in BannedIDs)
            {
                if (row[0].ToString() == "None") continue;
                try
                {
                    ParseBannedID(row);
                }
                catch (System.Exception)
                {
                    Common.Logger.LogError("Parsing Banned ID: " + row[0].ToString());
                }
            }
        }

        void ParseBannedID(List<object> row)
        {
            BannedIDs banned = new BannedIDs();
            banned.id = row[0].ToString();
            this.BannedIDs.Add(banned.id, banned);
        }

        /// <summary>
        /// Colours are kept as raw text. ParseColor stores each entry after reading all four
        /// states, so a failing row leaves no entry.
        /// </summary>
        void ParseColors(Dictionary<string, object> dict)
        {
            var ColorData = (List<object>)dict["UIColors"];

            foreach (List<object> row in ColorData)
            {
                if (row[0].ToString() == "None") continue;
                try
                {
                    ParseColor(row);
                }
                catch (System.Exception)
                {
                    Common.Logger.LogError("Parsing Color: " + row[0].ToString());
                }
            }
        }

        void ParseColor(List<object> row)
        {
            ColorContent color = new ColorContent();
            color.id = row[0].ToString();
            color.normal = row[1].ToString();
            color.hover = row[2].ToString();
            color.pressed = row[3].ToString();
            color.disabled = row[4].ToString();
            this.ColorContent.Add(color.id, color);
        }

        /// <summary>
        /// Column 0 must be an integer: int.Parse throws on blank or text, which ends the sheet.
        /// The key is the parsed number as text, so "03" is stored as week 3 under "3", and rows
        /// "3" and "03" collide.
        /// </summary>
        void ParseClanShop(Dictionary<string, object> dict)
        {
            var shopData = (List<object>)dict["ClanShop"];

            foreach (List<object> row in shopData)
            {
                int slotNumber = int.Parse(row[0].ToString());
                if (string.IsNullOrEmpty(slotNumber.ToString()) || slotNumber.ToString() == "None") continue;

                ClanShop slot = new ClanShop();
                slot.week = slotNumber;
                clanShop.Add(slot.week.ToString(), slot);
                slot.slot_common = Common.Parameter.Split(row[1].ToString());
                slot.slot_rare = Common.Parameter.Split(row[2].ToString());
                slot.slot_epic = Common.Parameter.Split(row[3].ToString());
            }
        }

        /// <summary>
        /// Column 0 is the throws count, 0 if blank or invalid. Hero ids are collected from column
        /// 1 onward until the first cell that is not a known unit id: with a and b in unitsData,
        /// the cells 5, a, b, blank, c give tokens [a, b] and ignore c. This depends on ParseUnits
        /// having run first.
        /// </summary>
        void ParseUnlockOrder(Dictionary<string, object> dict)
        {
            var unlockOrderData = (List<object>)dict["UnlockOrder"];

            foreach (List<object> row in unlockOrderData)
            {
                var orderRow = new UnlockOrderRow();
                unlockOrder.Add(orderRow);
                orderRow.throws = ParseInt(row[0]);
                for (int i = 1; i < row.Count; i++)
                {
                    var heroId = row[i].ToString();
                    if (unitsData.ContainsKey(heroId))
                    {
                        orderRow.tokens.Add(heroId);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by the raw column 0 text. xp uses int.Parse, so a blank value ends the sheet. An
        /// empty reward cell gives null; otherwise the bundle must exist.
        /// </summary>
        void ParseXP(Dictionary<string, object> dict)
        {
            var xpData = (List<object>)dict["XP"];

            foreach (List<object> row in xpData)
            {
                XPEntry entry = new XPEntry();
                xp.Add(row[0].ToString(), entry);

                entry.xp = int.Parse(row[1].ToString());
                entry.reward = string.IsNullOrEmpty(row[2].ToString()) ? null : bundles[row[2].ToString()];
            }
        }

        /// <summary>
        /// Each scene is parsed in its own try and logged by id with the stack trace; no rows are
        /// skipped, so a blank row fails at the numeric columns and is logged.
        /// </summary>
        void ParseScenes(Dictionary<string, object> dict)
        {
            var scenes = (List<object>)dict["Scenes"];

            foreach (List<object> row in scenes)
            {
				try { ParseScene(row); }
				catch (System.Exception e)
				{
					Common.Logger.LogError("Scene: " + row[0].ToString() + ": " + e.Message + "\n" + e.StackTrace);
				}
            }
        }

        void ParseScene(List<object> row)
        {
            LevelData data = new LevelData();
            data.id = row[0].ToString();
            // Registered first, so a failing row stays in scenes with the fields set before the
            // error.
            scenes.Add(data.id, data);
            data.group = row[(int)SceneRow.group].ToString();
            data.scene = row[(int)SceneRow.unityScene].ToString();
            // int.Parse reads these three columns, so a value such as "12.5" throws even though
            // the fields are floats.
            data.laneLength = int.Parse(row[(int)SceneRow.lane_length].ToString());
            data.commonZone = int.Parse(row[(int)SceneRow.common_zone].ToString());
            data.invokerOffset = int.Parse( row[(int)SceneRow.invoker_offset].ToString() );
            data.bonusParameters = Common.Parameter.Split( row[(int)SceneRow.bonus_parameters].ToString() );
            // Bonus times have whitespace removed, are split on commas with empty parts dropped,
            // and each part is read as an invariant-culture float, so "5, 10.5" gives [5, 10.5].
            var times = InGame.Utils.TextUtils.RemoveChars(row[(int)SceneRow.bonus_times].ToString(), ' ', '\n', '\r', '\t').Split(',').Where(s => !string.IsNullOrEmpty(s));
            foreach ( var timeStr in times )
            {
                float time = float.Parse( timeStr, CultureInfo.InvariantCulture );
                data.bonusSpawnTimes.Add( time );
            }

            // The same cleaning as the bonus times, with empty parts dropped by RemoveEmptyEntries
            // instead of a Where filter.
            data.bonusPool = InGame.Utils.TextUtils.RemoveChars(row[(int)SceneRow.bonus_pool].ToString(), ' ', '\n', '\r', '\t').Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
            string json;
            List<object> list;

            json = row[(int) SceneRow.tower_json].ToString();
            // The cell must hold a JSON array of objects. Anything else makes list null, the
            // foreach throws, and ParseScenes logs the error.
            list = Json.Deserialize(json) as List<object>;
            foreach (System.Object obj in list)
            {
                Dictionary<string, object> dict = obj as Dictionary<string, object>;
                LevelData.Tower tower = new LevelData.Tower();
                // MiniJSON yields long for integers and double for decimals, so posx is
                // converted from either type.
                tower.lane = (int)(long)dict["lane"];
                tower.posx = Convert.ToSingle(dict["posx"], CultureInfo.InvariantCulture);
                tower.team = (int)(long)dict["team"];
                data.towers.Add(tower);
            }

            json = row[(int)SceneRow.minion_json].ToString();
            list = Json.Deserialize(json) as List<object>;
            foreach (System.Object obj in list)
            {
                Dictionary<string, object> dict = obj as Dictionary<string, object>;
                LevelData.MinionSpawner minion = new LevelData.MinionSpawner();
                // lane and team must be JSON integers; a value written with a decimal point
                // deserializes as a double, and the (long) unboxing throws.
                minion.lane = (int)(long)dict["lane"];
                minion.team = (int)(long)dict["team"];
                data.spawn.Add(minion);
            }

            data.name = row[(int)SceneRow.name].ToString();
            data.description = row[(int)SceneRow.description].ToString();
            data.image = row[(int)SceneRow.image].ToString();
        }

		/// <summary>
		/// No blank-row skip and no per-row try; each entry is added after its fields are read, and
		/// a repeated id ends the sheet.
		/// </summary>
		void ParseAssetBundles(Dictionary<string, object> dict)
		{
			var bundles = (List<object>)dict["AssetBundles"];

			foreach (List<object> row in bundles)
			{
				AssetBundle data = new AssetBundle();
				data.id = row[0].ToString();
				data.version = ParseInt(row[1]);
				data.preload = ParseInt(row[2]) > 0;
				assetBundles.Add(data.id, data);
			}
		}

		/// <summary>
		/// Errors are logged with the full exception text, including its stack trace.
		/// </summary>
		void ParseCampaignPVE(Dictionary<string, object> dict)
		{
			var campaign = (List<object>)dict["CampaignPVE"];

			foreach (List<object> row in campaign)
			{
				try { ParseCampaignPVEQuest(row); }
				catch (System.Exception e)
				{
					Common.Logger.LogError( row[0].ToString() + ", " + e.ToString( ) );
				}		
			}
		}
		
		void ParseCampaignPVEQuest(List<object> row)
		{
			CampaignBattle battle = new CampaignBattle();
			battle.id = row[(int) CampaignPVEColumns.id].ToString();
			// Registered before the reward lookup, so an unknown reward bundle leaves the battle
			// in campaignPVE with only its id set.
			campaignPVE.Add(battle.id, battle);
			
			battle.reward = bundles[row[(int) CampaignPVEColumns.reward].ToString()];
			battle.hero = row[(int) CampaignPVEColumns.hero].ToString();

            var id_list = Common.Parameter.Split(row[(int)CampaignPVEColumns.team].ToString());
            var level_list = Common.Parameter.Split(row[(int)CampaignPVEColumns.level].ToString());

            // The team and level columns are parallel lists, and entry i of each forms one
            // TeamUnit. A level list shorter than the team list throws at the missing index, extra
            // levels are ignored, and a non-numeric level throws.
            for (int i=0; i<id_list.Count; ++i)
            {
                CampaignBattle.TeamUnit tu;
                tu.hero = id_list[i];
                tu.level = Int32.Parse(level_list[i]);
                battle.team.Add(tu);
            }

            // skill and timer are lenient and give 0 for blank or invalid text.
            battle.skill = ParseInt(row[(int)CampaignPVEColumns.skill]);
			battle.scene = row[(int) CampaignPVEColumns.scene].ToString();
			battle.botname = row[(int) CampaignPVEColumns.botname].ToString();
			battle.timer = ParseInt(row[(int)CampaignPVEColumns.timer]);
			battle.tutorial = row[(int)CampaignPVEColumns.tutorial].ToString();
		}
		
		/// <summary>
		/// Rows with an empty id are skipped; other failures are logged by id, and the fight stays
		/// registered with the fields set before the error.
		/// </summary>
		void ParseBossFights(Dictionary<string, object> dict)
		{
			var bossFightsData = (List<object>)dict["BossFights"];

			foreach (List<object> row in bossFightsData)
			{
				try
				{
					if (string.IsNullOrEmpty(row[0].ToString())) continue;
					ParseBossFight(row);
				}
				catch (System.Exception e)
				{
					Common.Logger.LogError("Error parsing boss fight " + row[0].ToString() + "\n" + e.Message);
				} 
			}
		}
		
		void ParseBossFight(List<object> row)
		{
			var bf = new BossFight();
			bf.id = row[(int)BossFightColumns.id].ToString();
			bossFights.Add(bf.id, bf);
			bf.boss = row[(int)BossFightColumns.boss].ToString();
			// The boss is always the first team member, followed by the team column split on
			// commas after spaces, tabs and line feeds are removed; carriage returns are kept. An
			// empty team cell still adds one empty string, so boss X with a blank team gives [X,
			// ""].
			bf.team = bf.boss.AsSingleElement().Concat(InGame.Utils.TextUtils.RemoveChars(row[(int)BossFightColumns.team].ToString(), ' ', '\t', '\n').Split(',')).ToList();
			bf.skill = ParseInt(row[(int)BossFightColumns.skill].ToString(), 0);
			bf.scene = row[(int)BossFightColumns.scene].ToString();
			bf.round = ParseInt(row[(int)BossFightColumns.round].ToString(), 0);
			bf.level = ParseInt(row[(int)BossFightColumns.level].ToString(), 0);
            // The mana factors are read as invariant-culture floats; blank or invalid text gives 0.
            float manaFactor;
            bf.playerManaFactor = float.TryParse(row[(int)BossFightColumns.playerManaFactor].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out manaFactor) ? manaFactor : 0f;
			bf.bossManaFactor = float.TryParse(row[(int)BossFightColumns.bossManaFactor].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out manaFactor) ? manaFactor : 0f;
            // Each blank or non-integer part of a tier-time list becomes -1, so "10,,20" gives
            // [10, -1, 20].
            bf.playerTierTimes = InGame.Utils.TextUtils.RemoveChars(row[(int)BossFightColumns.playerTierTimes].ToString(), ' ', '\t', '\n').Split(',').Select(s => ParseInt(s, -1)).ToArray();
			bf.bossTierTimes = InGame.Utils.TextUtils.RemoveChars(row[(int)BossFightColumns.bossTierTimes].ToString(), ' ', '\t', '\n').Split(',').Select(s => ParseInt(s, -1)).ToArray();
			// bossBaseHp falls back to -1 when blank or invalid, while skill, round and level fall
			// back to 0.
			bf.bossBaseHp = ParseInt(row[(int)BossFightColumns.bossBaseHp].ToString(), -1);
            bf.bossReward = row[(int)BossFightColumns.bossReward].ToString();
            bf.cinematic = row[(int)BossFightColumns.cinematic].ToString();
            // Only the exact uppercase text "YES" keeps minions; any other value, including "yes",
            // sets the NoMinions flag.
            bf.bossNoMinions = row[(int)BossFightColumns.bossMinions].ToString() != "YES";
            bf.playerNoMinions = row[(int)BossFightColumns.playerMinions].ToString() != "YES";
			bf.image = row[(int)BossFightColumns.image].ToString();
			bf.tidName = row[(int)BossFightColumns.name].ToString();
			bf.tidDescription = row[(int)BossFightColumns.description].ToString();
			bf.headerImage = row[(int)BossFightColumns.header].ToString();
			bf.headerParticles = row[(int)BossFightColumns.particles].ToString();
		}

        /// <summary>
        /// Rows with fewer than SkinColumns.LAST cells are logged and skipped before the try, and
        /// rows with an empty unit cell are skipped inside it.
        /// </summary>
        void ParseSkins(Dictionary<string, object> dict)
        {
            var skins = (List<object>)dict["Skins"];

            int i = 0;
            foreach (List<object> row in skins)
            {
                if (row.Count < (int)SkinColumns.LAST)
                {
                    Common.Logger.LogError("Error parsing skin number" + i.ToString() + ": row only has " + row.Count + " columns.\n");
                    continue;
                }
                try
                {
                    if (string.IsNullOrEmpty(row[0].ToString()))
                    {
                        continue;
                    }
                    ParseSkin(row);
                }
                catch (System.Exception e)
                {
                    Common.Logger.LogError("Error parsing skin " + row[0].ToString() + "\n" + e.Message);
                }
                i++;
            }
        }

        /// <summary>
        /// Unlike the other readers, a repeated pair of unit and skin id does not throw: the
        /// indexer replaces the earlier SkinData. The inner dictionary for a unit is created when
        /// its first skin appears.
        /// </summary>
        void ParseSkin(List<object> row)
        {
            var unit = row[(int)SkinColumns.Unit].ToString();
            var skinId = row[(int)SkinColumns.Id].ToString();
            var data = new SkinData();
            
            if (! skins.ContainsKey(unit) )
            {
                skins[unit] = new Dictionary<string, SkinData>();
            }
            skins[unit][skinId] = data;

            data.unit = unit;
            data.skinId = skinId;
            data.json = row[(int)SkinColumns.Json].ToString();
        }

        /// <summary>
        /// Blank ids are skipped. Each beep is added only after its end date parses with the
        /// invariant culture, so a row with a blank or invalid date is logged and left out; a
        /// repeated id is also logged, and the first entry is kept.
        /// </summary>
        void ParseBeeps(Dictionary<string, object> dict)
        {
            var beepsData = (List<object>)dict["Beeps"];

            foreach (List<object> row in beepsData)
            {
                try
                {
                    if (string.IsNullOrEmpty(row[0].ToString())) continue;
                    var data = new BeepData();
                    data.id = row[(int)BeepColumns.Id].ToString();
                    data.beepingId = row[(int)BeepColumns.BeepId].ToString();
                    data.bundleId = row[(int)BeepColumns.Bundle].ToString();
                    data.endDate = DateTime.Parse(row[(int)BeepColumns.EndDate].ToString(), CultureInfo.InvariantCulture); 
                    beeps.Add(data.id, data);
                }
                catch (System.Exception e)
                {
                    Common.Logger.LogError("Error parsing Beep " + row[0].ToString() + "\n" + e.Message);
                } 
            }
        }
    }
}
