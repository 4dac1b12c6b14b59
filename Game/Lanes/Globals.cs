/*
 * Provides constants for locating content files, a typed reader over the parser's global key/value
 * table, a per-language localization table, and plain records that content rows are mapped into.
 * Globals keeps a MetaContentParser and parses its string values each time a getter is called. The
 * one-argument getters index the table directly, while the overloads with a default check
 * ContainsKey first. LocalizationParser fills all its language tables in its constructor from TSV
 * text, and Localize then reads them, falling back to the tid. The record classes have fields only
 * and no behavior here.
 */
using System;
using System.Collections.Generic;
using Common;

namespace Lanes
{
	public class Globals
	{
		/// <summary>
		/// The bare file names, the slash-prefixed names and the names under /Content/ are the same
		/// two or three files written in different forms.
		/// </summary>
		public const string MetaContentFile = "metagamecontent.tsv.gz";
		public const string ContentFile = "content.tsv.gz";
		public const string LocalizationFile = "localization.tsv.gz";
		public const string MetaContentURL = "/metagamecontent.tsv.gz";
		public const string ContentURL = "/content.tsv.gz";
		public const string MetaContentLocal = "/Content/metagamecontent.tsv.gz";
		public const string ContentLocal = "/Content/content.tsv.gz";
		public const string ContentUpdateURL = "http://content.game-host.example/configuration/lanes.json";
		public const string ContentBucket = "dorrinia.lanes.content.prod";
		public const string PhotonMasterAddress = "";
		public const string MasterServerIP = "game-host.example";


		public const string ServerVersion = "2.5";
		public const int QAVersion = 213;
		public const int DevVersion = 214;

		/// <summary>
		/// Every getter reads parser.globals when it is called, so each value reflects what the
		/// table holds at that moment.
		/// </summary>
		private MetaContentParser parser;

		public Globals(MetaContentParser parser)
		{
			this.parser = parser;
		}

		/// <summary>
		/// There is no key check here, so a missing key fails in the indexer, and text that
		/// int.Parse cannot read throws a FormatException.
		/// </summary>
		public int GetInt(string key)
		{
			return int.Parse(parser.globals[key]);
		}

		/// <summary>
		/// The default is used only when the key is absent; a key whose value is "abc" still throws
		/// from GetInt and does not return def.
		/// </summary>
		public int GetInt(string key, int def)
		{
			return ContainsKey(key) ? GetInt(key) : def;
		}

		public uint GetUint(string key)
		{
			return uint.Parse(parser.globals[key]);
		}

		public uint GetUint(string key, uint def)
		{
			return ContainsKey(key) ? GetUint(key) : def;
		}

		/// <summary>
		/// The invariant culture makes "1.5" parse as 1.5 even on machines whose locale uses a
		/// comma as the decimal separator.
		/// </summary>
		public float GetFloat(string key)
		{
			return float.Parse(parser.globals[key], System.Globalization.CultureInfo.InvariantCulture);
		}

		public float GetFloat(string key, float def)
		{
			return ContainsKey(key) ? GetFloat(key) : def;
		}

		/// <summary>
		/// Parses with the invariant culture for the same reason as GetFloat.
		/// </summary>
		public double GetDouble(string key)
		{
			return double.Parse(parser.globals[key], System.Globalization.CultureInfo.InvariantCulture);
		}

		public double GetDouble(string key, double def)
		{
			return ContainsKey(key) ? GetDouble(key) : def;
		}

		/// <summary>
		/// Returns the raw string, exactly as Get does.
		/// </summary>
		public string GetString(string key)
		{
			return parser.globals[key];
		}

		public string GetString(string key, string def)
		{
			return ContainsKey(key) ? GetString(key) : def;
		}

		public string Get(string key)
		{
			return parser.globals[key];
		}

		public bool ContainsKey(string key)
		{
			return parser.globals.ContainsKey(key);
		}
	}

	/// <summary>
	///  This class is used to load a localization file.
	/// </summary>
	public class LocalizationParser
	{

		/// <summary>
		/// Maps a language code to a table of TID to translated text.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> data; 
		/// <summary>
		/// The order of this array maps TSV columns to languages: column 2 is "en", column 3 is
		/// "es", and so on, while column 0 is the TID and column 1 is not read.
		/// </summary>
		private string[] languages = new string[] { "en", "es", "pt", "ru", "it", "fr", "de", "tr","ja","zh","ko" };
		public LocalizationParser(string tsv)
		{
			data=new Dictionary<string, Dictionary<string, string>>();
			// Each code gets an empty table up front, so HasLanguage is true for all eleven codes
			// even when no rows parse, and data[lang] below always exists.
			foreach(string lang in languages)
			{
				data.Add(lang, new Dictionary<string, string>());
			}

			Dictionary<string, object> entries = TSV.Parse(tsv);
			foreach (var item in entries)
			{
				List<object> rows = item.Value as List<object>;
				foreach (List<object> row in rows)
				{
					// The first cell of each row is the key under which every language column of
					// that row is stored.
					string TID = row[0].ToString();
					if (string.IsNullOrEmpty(TID))
					{
						continue;
					}
					// Dictionary.Add throws on a duplicate TID, and the handler logs it and drops
					// the rest of that row. Languages already added for the row stay, so the first
					// occurrence of a TID wins.
					try
					{
						for (int i = 2; i < row.Count; i++)
						{
							// Columns beyond the eleven languages are ignored: a row of 15 cells
							// uses cells 2 through 12 only.
							if (i - 2 >= languages.Length)
							{
								break;
							   
							}
							string lang = languages[i - 2];
							data[lang].Add(TID, row[i].ToString());
						}
					}
					catch (System.Exception e)
					{
						Common.Logger.LogError("LocalizationParser : ERROR parsing tid=" + TID + " : " + e.Message);
					}
				}
			}
		}

		public bool HasLanguage(string language)
		{
			return data.ContainsKey(language);
		}

		/// <summary>
		/// Returns null rather than throwing for a code that is not in the languages array.
		/// </summary>
		public Dictionary<string, string> GetDictionary(string language)
		{
			return (data.ContainsKey(language)) ? data[language] : null;
		}

		/// <summary>
		/// Returns the tid itself when the language is unknown, when the tid has no entry, or when
		/// the entry is empty. For example, Localize("X", "xx") returns "X".
		/// </summary>
		public string Localize(string tid, string language)
		{
			Dictionary<string, string> translations = GetDictionary(language);
			if (translations != null && translations.ContainsKey(tid))
			{
				string result = translations[tid];
				if (!string.IsNullOrEmpty(result))
				{
					return result;
				}
			}
			return tid;
		}
	}

	/// <summary>
	/// The debugger shows a step as its id followed by its action in parentheses.
	/// </summary>
	[System.Diagnostics.DebuggerDisplayAttribute("{id}({action})")]
	public class TutorialStep
	{
		public string id;
		public string tutorial_id;
		public string action;
		public string param;
		public string text;
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{id}")]
	public class ShopItem
	{
		/// <summary>
		/// The member names are lower-case with underscores, which is the same style as the field
		/// names.
		/// </summary>
		public enum Type { free, premium, temporal_offer, guaranteed, gems_subscription };

		public string id;
		public string box_id;
		public Type type;
		public int cost;
		public int timer;
		/// <summary>
		/// The start_date and end_date fields are plain DateTime values, and nothing in this class
		/// checks that start comes before end.
		/// </summary>
		public DateTime start_date;
		public DateTime end_date;
		public bool isActive;
		public string sparks;
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{id}")]
	public class SKU
	{
		public enum Type { none, gems, targeted, starter, subscription, special_offer };

		public string id;
		public string name_TID;
		public string desc_TID;
		public string icon;
		public int gems;
		public int extra_gems;
		public string items;
		public int tier;
		public decimal USD_equiv;
		public bool sparks;
		public string google_sku_id;
		public string ios_sku_id;
		public int clan_reward;
		public Type sku_type;
		public string next_targeted;
		public string offer_text;
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{xp}")]
	public class XPEntry
	{
		public int xp;
		public ServiceMessages.Bundle reward;
	}

	public class UnlockOrderRow
	{
		public int throws;
		/// <summary>
		/// The list is created with the object, so tokens is an empty list rather than null on a
		/// new row.
		/// </summary>
		public List<string> tokens = new List<string>();
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{id}({box_name})")]
	public class Box
	{
		/// <summary>
		/// A Slot holds amounts together with float fields ending in _p and int fields ending in
		/// _r. Nothing in this class ties these fields to one another.
		/// </summary>
		public class Slot
		{
			public int gems;
			public int tokens;
			public int materials;
			public int coinsEpic;
			public float gems_p;
			public float tokens_p;
			public float materials_p;
			public float coinsEpic_p;
			public int tokens_r;
			public int gems_r;
			public int materials_r;
			public float commonTok_p;
			public float rareTok_p;
			public float epicTok_p;
		}

		public class Info
		{
			public string tokens;
			public string coinEpic;
			public string materials;
			public string gems;
			public string rare;
			public string epic;
			public string nextTokens;
			public string nextMaterials;
			public string nextEpic;
		}

		/// <summary>
		/// This holds min and max pairs for each resource, next to the string-based Info. Nothing
		/// here checks that a min is at most its max.
		/// </summary>
		public class InfoOLD
		{
			public int gems_min;
			public int gems_max;
			public int neutral_min;
			public int neutral_max;
			public int common_min;
			public int common_max;
			public int epic_min;
			public int epic_max;
			public int rare_min;
			public int rare_max;
			public int materials_min;
			public int materials_max;
		}

		public string id;
		public string image;
		public string box_name;
		public int countdown;
		public List<Slot> slots;
		public int unlock;
		public Info box_info;
		public string description;

		public List<string> resource_types;

		public InfoOLD box_info_old;

	}
	[System.Diagnostics.DebuggerDisplayAttribute("{id}({box_name})")]
	public class GuaranteedBox
	{
		/// <summary>
		/// A Tier carries the amounts, slot counts and cost for one level of a guaranteed box. The
		/// tiers list below holds several of them.
		/// </summary>
		public class Tier
		{
			public int guaranteed;
			public int guaranteed_r;
			public int tokens;
			public int tokens_slots;
			public int tokens_r;
			public int materials;
			public int materials_slots;
			public int materials_r;
			public int cost;
		}

		public class Info
		{
			public string tokens;
			public string guaranteed;
			public string materials;
		}

		public int id;
		public List<string> images;
		public string box_name;
		public string token;
		public int rank_offset;
		public List<Tier> tiers;
		public List<Info> info;
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{id}")]
	public class GUIElem
	{
		public string id;
		public string tid;
		public string obj;
	}

	public class BannedIDs
	{
		public string id;
	}

	public class ClanShop
	{
		public int week;
		public List<string> slot_common;
		public List<string> slot_rare;
		public List<string> slot_epic;
	}

	public class ColorContent
	{
		public string id;
		public string normal;
		public string hover;
		public string pressed;
		public string disabled;
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{id}({name})")]
	public class CountryFlag
	{
		public string id;
		public string name;
		public string icon;
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{id}")]
	public class UnitData
	{
		public string id;
		public string name;
		public UnitCategory category;
		public Element element;
		public string[] tags;
		public string prefab;
		public Rarity rarity;
		public string powerup_desc;
		public string auto_desc;
		public string hero_desc;
		public string regular_hit_fx;
		public string auto_hit_fx;
		public string powerup_hit_fx;
		public int rank;
		public int order;
		public string powerup_title;
		public string auto_title;
		public bool disabled;
		public string deployText;
		/// <summary>
		/// The field defaults to true, while every other bool in these records defaults to false.
		/// </summary>
		public bool canBeSponsored = true;
		public bool clanExclusive;
		public int UI3D_HeroScale;
	}

	/// <summary>
	/// The debugger shows a rank as rank.elo, so rank 3 with elo 1200 appears as 3.1200.
	/// </summary>
	[System.Diagnostics.DebuggerDisplayAttribute("{rank}.{elo}")]
	public class Rank
	{
		public int rank;
		public int elo;
		public int descend;
		public int victory_elo;
		public int defeat_elo;
		public int totem_elo;
		public string scene;
		public ServiceMessages.Bundle season_reward;
		public int defeats_before_bot;
		public int defeats_before_bot_among;
		public int victim_skill_min;
		public int victim_skill_max;
		public int regular_skill;
		public int matchmaking_timeout;
		public float gacha_token_multiplier;
		public float gift_token_multiplier;
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{id}")]
	public class Token
	{
		public string id;
		public string name;
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{id}({type})")]
	public class Gacha
	{
		public string id;
		public string type;
		public ServiceMessages.Bundle reward;
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{id}({type})")]
	public class ShopOffers
	{
		public string product_id;
		public string price_sku;
		public int price_gems;
		public ServiceMessages.Bundle bundle;
		public List<string> forbidden_heroes;
		public string offer_text;
	}

	[System.Diagnostics.DebuggerDisplayAttribute("{id}({type})")]
	public class BoxesCycle
	{
		public string id;
		public string box_name;
	}

	public class Collectible
	{
		/// <summary>
		/// These three strings share their names with the Type enum members below, but this class
		/// has no code that converts between them.
		/// </summary>
		public const string TYPE_NAME_TOURNAMENT = "tournament";
		public const string TYPE_NAME_SOLO = "solo";
		public const string TYPE_NAME_CLAN = "clan";

		public enum Type {TOURNAMENT, SOLO, CLAN};

		public string id;
		public string image;
		public string desc;
		public bool isActive;
		public Type type;
		public int placementLimit;
	}



}
