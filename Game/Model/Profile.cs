/*
 * Static helpers that change a PlayerProfileData in place. Reward applies every part of a bundle,
 * Subtract removes costs, and Have checks whether a bundle is affordable. Stackable entries are
 * merged by id or type, and subtraction stops at zero. XP gains only record pending level-ups,
 * which ClaimLevelUpReward pays out one level per call using the level table in metacontent.xp.
 * QuestParameters picks an unlocked unit to create a quest parameter, and Apply later replaces the
 * {pN} placeholders in quest text with that parameter's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ServiceMessages;
using InGame.Utils;
using Token = ServiceMessages.Token;

namespace Model 
{
	public class Profile 
	{
		/// <summary>
		/// These message type names equal the string literals that PlayerProfile sends and matches,
		/// such as "ProfileRequest" and "ProfileLoaded".
		/// </summary>
		public const string REQUEST 				= "ProfileRequest";
		public const string LOADED 					= "ProfileLoaded";
		public const string REFRESH 				= "ProfileRefresh";
		public const string FLUSH 					= "ProfileFlush";
		public const string SET_USERNAME 			= "ProfileSetUsername";
		public const string SET_WISH 				= "ProfileSetWish";
		public const string SET_LANGUAGE 			= "ProfileSetLanguage";
		public const string SAVE 					= "ProfileSave";
		public const string SAVE_ALL 				= "ProfileSaveAll";
		public const string RESET 					= "ProfileReset";
		public const string CLAIM_LEVEL_UP_REWARD 	= "ProfileClaimLevelUpReward";
		/// <summary>
		/// TutorialEndReward also writes this value into profile.completed_tutorials as a marker
		/// that the reward was paid once.
		/// </summary>
		public const string TUTORIAL_END_REWARD 	= "TutorialEndReward";
		public const string CHECK_REWARD 			= "ProfileCheckReward";
		public const string TUTORIAL_COMPLETED 		= "ProfileTutorialCompleted";
		public const string MIGRATION_V2_COMPLETED 	= "ProfileMigrationV2Completed";
		public const string REACHED_ELITE 			= "ProfileHasReachedElite";

		/// <summary>
		/// A null bundle does nothing. XP added here only flags pending level-ups and doesn't pay
		/// their rewards. The collectible goes to profile.pub, not to the private data. trackAction
		/// is passed on, but none of the helpers shown here read it.
		/// </summary>
		public static void Reward(ServiceMessages.Bundle reward, ServiceMessages.PlayerProfileData profile,Lanes.MetaContentParser metacontent, string trackAction="")
		{
			if(reward != null)
			{
				reward.tokens.ForEach(token => Add(token, profile,trackAction));
				reward.materials.ForEach(material => Add(material, profile,trackAction));
			    reward.gachas.ForEach(gacha => Add(gacha, profile,trackAction));
                AddXP(reward.xp, profile, metacontent);
				AddGems(profile, reward.gems, trackAction);
			    foreach (var unitId in reward.heroUnlocks)
			        Unit.UnlockUnit(unitId, profile, metacontent);
                reward.clanCoins.ForEach(clanCoin => Add(clanCoin, profile,trackAction));
                AddCollectible(reward.collectibleId, profile.pub);
            }
		}

		/// <summary>
		/// Zero returns early. A negative value is added as is and lowers the balance.
		/// </summary>
		public static void AddGems(ServiceMessages.PlayerProfileData profile, int gems, string trackAction="")
		{
			if(gems == 0)
				return;

			profile.gems += gems;
		}
		
		/// <summary>
		/// Unlike token, material and clan coin subtraction, there is no clamp here, so the balance
		/// can go below zero.
		/// </summary>
		public static void SubstractGems(ServiceMessages.PlayerProfileData profile, int gems, string trackAction="")
		{
			if(gems == 0)
				return;
			
			profile.gems -= gems;
		}
		
		/// <summary>
		/// Only tokens, materials, clan coins and gems are removed. Gachas, XP, hero unlocks and
		/// the collectible in the bundle are ignored. A null bundle does nothing.
		/// </summary>
		public static void Subtract(ServiceMessages.Bundle resources, ServiceMessages.PlayerProfileData profile, Lanes.MetaContentParser metacontent, string trackAction="")
		{
			if(resources == null) 
				return;

            resources.tokens.ForEach(token => Subtract(token, profile, trackAction));
			resources.materials.ForEach(material => Subtract(material, profile, trackAction));
            resources.clanCoins.ForEach(clanCoin => Subtract(clanCoin, profile, trackAction));
            SubstractGems(profile, resources.gems, trackAction);
		}

		/// <summary>
		/// Only the bundle's xp field is used. The bundle must not be null.
		/// </summary>
		public static void AddXP(ServiceMessages.Bundle resources, ServiceMessages.PlayerProfileData profile, Lanes.MetaContentParser metacontent)
		{
			AddXP(resources.xp, profile, metacontent);
		}

		/// <summary>
		/// A null bundle counts as affordable. Clan coins are not checked here, so a later Subtract
		/// may clamp them at zero instead.
		/// </summary>
		public static bool Have(ServiceMessages.Bundle resources, ServiceMessages.PlayerProfileData profile)
		{
			if(resources == null)
				return true;

			foreach(ServiceMessages.Token token in resources.tokens)
			{
				if(!Have(token,profile))
					return false;
			}

			foreach(ServiceMessages.Material material in resources.materials)
			{
				if(!Have(material,profile))
					return false;
			}

			if(profile.gems < resources.gems)
				return false;

			return true;
		}

		/// <summary>
		/// Each call pays one level. For example, with GetLevel at 5 and three pending levels, the
		/// keys "3", "4" and "5" are paid on three calls. Reward can itself grant XP and add more
		/// pending levels.
		/// </summary>
		public static void ClaimLevelUpReward(ServiceMessages.PlayerProfileData profile, Lanes.MetaContentParser metacontent)
		{
			if(!profile.xp_level_up)
				return;

            // Pays the reward for the oldest pending level. A multi-level jump therefore pays each
            // crossed level's entry once, in order.
            Reward(metacontent.xp[(GetLevel(profile, metacontent) - profile.xp_level_up_nlevels + 1).ToString()].reward, profile, metacontent, "Earn_XP_LevelUp");

            // The flag is cleared only when the counter reaches zero, so callers can keep calling
            // until xp_level_up is false.
            profile.xp_level_up_nlevels--;
			if(profile.xp_level_up_nlevels == 0)
				profile.xp_level_up = false;
		}

		public static int GetLevel(ServiceMessages.PlayerProfileData profile, Lanes.MetaContentParser metacontent)
		{
			return GetLevel(profile.pub, metacontent);
		}

		/// <summary>
		/// Finds the first table entry whose xp threshold is above the player's xp, and uses its
		/// key as the level. For example, with "1":100, "2":250, "3":500 and 120 xp, entry "2" is
		/// chosen. If the player's xp reaches every threshold, the last entry is used. SkipWhile
		/// only skips leading entries, so this relies on the table enumerating in ascending
		/// threshold order.
		/// </summary>
		public static int GetLevel(ServiceMessages.PublicProfile profile, Lanes.MetaContentParser metacontent)
		{
		    int level;

		    try
		    {
		        var greaterEntries = metacontent.xp.SkipWhile(p => p.Value.xp <= profile.xp);
		        var seleccionado =
		            !greaterEntries.Any()
		                ? metacontent.xp.Last()
		                : greaterEntries.First();
		        string strLevel = seleccionado.Key;
		        level = int.Parse(strLevel);
		    }
            catch
            {
                // Any failure falls back to the entry count. This covers a non-numeric key, and an
                // empty table, where Last throws and the result is 0.
                level = metacontent.xp.Count;
            }

		    return level;
		}
		
		public static void AddXP(int xp, ServiceMessages.PlayerProfileData profile, Lanes.MetaContentParser metacontent)
		{
            // Comparing the level before and after the gain detects one or more crossed levels.
            int prevLevel = GetLevel(profile, metacontent);

			profile.pub.xp += xp;

			if(GetLevel(profile, metacontent) > prevLevel)
			{
				profile.xp_level_up = true;
				// Adds how many levels were crossed to the pending claims. For example, level 2 to
				// level 5 adds 3 pending claims.
				profile.xp_level_up_nlevels += GetLevel(profile, metacontent) - prevLevel;
			}
		}

		/// <summary>
		/// A null token or the id "None" is ignored. A new id is stored as token.Copy(), not as the
		/// incoming instance. Later adds only raise the stored quantity, so each id has at most one
		/// entry.
		/// </summary>
		public static void Add(ServiceMessages.Token token, ServiceMessages.PlayerProfileData profile, string trackAction="")
		{
			if(token == null || token.id == "None")
				return;
			
			ServiceMessages.Token profToken = profile.tokens.Where(o => o.id == token.id).FirstOrDefault();
			
			if(profToken == null)
			{
				profToken = token.Copy();
				profile.tokens.Add(profToken);
			}
			else
			{
				profToken.quantity += token.quantity;
			}

		}

		/// <summary>
		/// Materials follow the same merge rule as tokens: matched by id, with "None" and null
		/// skipped.
		/// </summary>
		static void Add(ServiceMessages.Material material, ServiceMessages.PlayerProfileData profile, string trackAction="")
		{
			if(material == null || material.id == "None")
				return;
			
			ServiceMessages.Material profMaterial = profile.materials.Where(o => o.id == material.id).FirstOrDefault();
			
			if(profMaterial == null)
			{
				profMaterial = material.Copy();
				profile.materials.Add(profMaterial);
			}
			else
			{
				profMaterial.quantity += material.quantity;
			}
		}

        /// <summary>
        /// Clan coins are matched by type, not id, and their amount is in value. There is no "None"
        /// check here.
        /// </summary>
        public static void Add(ServiceMessages.ClanCoins coin, ServiceMessages.PlayerProfileData profile, string trackAction="")
        {
            if(coin == null)
                return;

            ServiceMessages.ClanCoins cc = profile.clanCoins.Where(o => o.type == coin.type).FirstOrDefault();

            if(cc == null)
            {
                cc = coin.Copy();
                profile.clanCoins.Add(cc);
            }
            else
            {
                cc.value += coin.value;
            }
        }

        /// <summary>
        /// Gachas are never merged. Each one is appended as given, so duplicates become separate
        /// entries.
        /// </summary>
        public static void Add(ServiceMessages.Gacha gacha, ServiceMessages.PlayerProfileData profile, string trackAction="")
        {
            profile.gachas.Add(gacha);
        }

        /// <summary>
        /// A null or empty id is ignored. The first matching entry gains one, otherwise a new entry
        /// starts at 1.
        /// </summary>
        public static void AddCollectible(string collectibleId, ServiceMessages.PublicProfile pub)
        {
            if (string.IsNullOrEmpty(collectibleId)) return;

            foreach (var collectible in pub.collectibles)
            {
                if (collectible.id == collectibleId)
                {
                    collectible.amount++;
                    return;
                }
            }

            pub.collectibles.Add(new Collectible { id = collectibleId, amount = 1 });
        }

        /// <summary>
        /// Throws EntryPointNotFoundException when the player has no entry with this id.
        /// </summary>
        public static void SubtractCollectible(string collectibleId, ServiceMessages.PublicProfile pub)
        {
            Collectible favCollectible = null;
            foreach (var collectible in pub.collectibles)
            {
                if (collectible.id == collectibleId)
                {
                    favCollectible = collectible;
                    break;
                }
            }

            if (favCollectible == null)
                throw new EntryPointNotFoundException(string.Format("Tried to remove a collectible({0}) that player({1}) does not have.", collectibleId, pub.id));

            favCollectible.amount--;
            // Entries added by AddCollectible start at 1, so removing an entry when it reaches
            // zero keeps only positive counts in the list.
            if (favCollectible.amount == 0)
                pub.collectibles.Remove(favCollectible);
        }

        public static void Subtract(ServiceMessages.PlayerProfileData profile, string trackAction="")
        {
            // Removes the earliest entry, because Add appends gachas to the end.
            profile.gachas.RemoveAt(0);
        }
		/// <summary>
		/// Ids the profile doesn't hold are ignored, and the result is clamped at zero. For
		/// example, 3 minus 5 leaves 0.
		/// </summary>
		private static void Subtract(ServiceMessages.Token token, ServiceMessages.PlayerProfileData profile, string trackAction="")
		{
			if(token == null || token.id == "None")
				return;

			ServiceMessages.Token profToken = profile.tokens.Where(o => o.id == token.id).FirstOrDefault();

			if(profToken != null)
			{
				profToken.quantity -= token.quantity;

				if(profToken.quantity < 0)
					profToken.quantity = 0;
			}
		}

		private static void Subtract(ServiceMessages.Material material, ServiceMessages.PlayerProfileData profile, string trackAction="")
		{
			if(material == null || material.id == "None")
				return;
			
			ServiceMessages.Material profMaterial = profile.materials.Where(o => o.id == material.id).FirstOrDefault();
			
			if(profMaterial != null)
			{
				profMaterial.quantity -= material.quantity;
				
				if(profMaterial.quantity < 0)
					profMaterial.quantity = 0;
			}
		}

        /// <summary>
        /// Matched by type, like Add for clan coins, and clamped at zero.
        /// </summary>
        private static void Subtract(ServiceMessages.ClanCoins coins, ServiceMessages.PlayerProfileData profile, string trackAction="")
        {
            if(coins == null)
                return;

            ServiceMessages.ClanCoins cc = profile.clanCoins.Where(o => o.type == coins.type).FirstOrDefault();

            if(cc != null)
            {
                cc.value -= coins.value;

                if(cc.value < 0)
                    cc.value = 0;
            }
        }

		/// <summary>
		/// A null token, the id "None" or a zero quantity counts as already owned.
		/// </summary>
		private static bool Have(ServiceMessages.Token token, ServiceMessages.PlayerProfileData profile)
		{
			if(token == null || token.id == "None" || token.quantity == 0)
				return true;

			ServiceMessages.Token profToken = profile.tokens.Where(o => o.id == token.id).FirstOrDefault();
			
			return profToken != null && profToken.quantity >= token.quantity;
		}

		private static bool Have(ServiceMessages.Material material, ServiceMessages.PlayerProfileData profile)
		{
			if(material == null || material.id == "None" || material.quantity == 0)
				return true;

			ServiceMessages.Material profMaterial = profile.materials.Where(o => o.id == material.id).FirstOrDefault();
			
			return profMaterial != null && profMaterial.quantity >= material.quantity;
		}

		/// <summary>
		/// Compares the stored season with Season.Current, evaluated at the time GetLocalUTC
		/// returns.
		/// </summary>
		static bool CurrentSeason(ServiceMessages.PublicProfile profile, Lanes.MetaContentParser content)
		{
			return profile.season == Season.Current(content,GetLocalUTC());
		}
		
		public static System.DateTime GetLocalUTC()
		{
			// Converts the machine's local current time to UTC through its current time zone.
			System.TimeZone zone = System.TimeZone.CurrentTimeZone;
			return zone.ToUniversalTime(System.DateTime.Now);
		}
		
		/// <summary>
		/// The completed_tutorials marker makes this a one-time grant. The marker is added even
		/// when the bundle key is missing, so a reward that is absent at that moment is never paid
		/// later.
		/// </summary>
		public static void TutorialEndReward(ServiceMessages.PlayerProfileData profile, Lanes.MetaContentParser content)
		{
			if(profile.completed_tutorials.Contains(TUTORIAL_END_REWARD))
				return;

			// The bundle key comes from the Globals entry named "TUTORIAL_END_REWARD", not from
			// the constant's value.
			string rewardKey = content.Globals.GetString("TUTORIAL_END_REWARD");
			if (content.bundles.ContainsKey(rewardKey))
			{
                Reward(content.bundles[rewardKey], profile, content, "Earn_TutorialEndReward");
			}
			profile.completed_tutorials.Add(TUTORIAL_END_REWARD);
		}

        public static void ProfileMigrationV2Completed(ServiceMessages.PlayerProfileData profile, Lanes.MetaContentParser content)
        {
            if(profile.migrated_v2_0)
                return;

            // The flag is set before the gems are granted, and the guard above makes repeat calls
            // do nothing.
            profile.migrated_v2_0 = true;

            int reward = content.Globals.GetInt("MIGRATION_2_0_BONUS_GEMS", 5000);

            Model.Profile.AddGems(profile, reward, "MIGRATION_2_0_BONUS");
        }

        public static void HasReachedElite(ServiceMessages.PlayerProfileData profile)
        {
            profile.seenElitePopup = true;
        }
    }

    /// <summary>
    /// Creates quest parameters from the player's unlocked units and fills them into quest text.
    /// </summary>
    public static class QuestParameters
    {
        public enum Type
        {
            Unit,
            LowestLevelUnit,
            LowestPowerLevelUnit,
            LeastUsedUnit,
            UnitWeightedByUsage,
        }

        /// <summary>
        /// Matches placeholders such as {p0} or {p12}. The digits are the index into the parameter
        /// list.
        /// </summary>
        public const string PARAM_PATTERN = @"\{p\d+\}";


        static IEnumerable<ServiceMessages.Unit> UnlockedUnits(
            Lanes.MetaContentParser metaContent, PlayerProfileData profile)
        {
            // Union merges the regular and totem unit lists. The join keeps only units whose name
            // matches a unitsData id, drops units with level 0, and drops units whose data is
            // marked disabled.
            var profUnits = profile.units.Union(profile.totem_units);
            return from up in profUnits
                join ud in metaContent.unitsData.Values on up.name equals ud.id
                    select new {up, ud} into a
                    where a.up.level > 0 && !a.ud.disabled
                    select a.up;
        }

        /// <summary>
        /// value holds the unit name, and stateA and stateB hold its level and power_level at
        /// creation time, for later use by Apply. If no unit is selected, or the type has no case
        /// here, null is returned instead of a parameter.
        /// </summary>
        public static QuestParameter Create(Type type, Lanes.MetaContentParser metaContent, PlayerProfileData profile, Random random)
        {
            string value = null;
            int stateA = 0;
            int stateB = 0;

            switch (type)
            {
                case Type.Unit:
                {
                    // random.Next() is passed as the index. The null check below handles the case
                    // where no unit comes back.
                    var unit = UnlockedUnits(metaContent, profile).ElementAtChecked(random.Next());
                    if (unit != null)
                    {
                        value = unit.name;
                        stateA = unit.level;
                        stateB = unit.power_level;
                    }
                    break;
                }
                case Type.LowestLevelUnit:
                {
                    // Only units below level 10 are candidates, grouped by BestMany on level
                    // before one is picked.
                    var unit = UnlockedUnits(metaContent, profile)
                        .Where(u => u.level < 10)
                        .BestMany(u => u.level)
                        .ElementAtChecked(random.Next());
                    if (unit != null)
                    {
                        value = unit.name;
                        stateA = unit.level;
                        stateB = unit.power_level;
                    }
                    break;
                }
                case Type.LowestPowerLevelUnit:
                {
                    // Same as the level case, but filtering and grouping on power_level.
                    var unit = UnlockedUnits(metaContent, profile)
                        .Where(u => u.power_level < 10)
                        .BestMany(u => u.power_level)
                        .ElementAtChecked(random.Next());
                    if (unit != null)
                    {
                        value = unit.name;
                        stateA = unit.level;
                        stateB = unit.power_level;
                    }
                    break;
                }
                case Type.LeastUsedUnit:
                {
                    // No level cap here. Units are grouped by BestMany on times_used.
                    var unit = UnlockedUnits(metaContent, profile)
                        .BestMany(u => u.times_used)
                        .ElementAtChecked(random.Next());
                    if (unit != null)
                    {
                        value = unit.name;
                        stateA = unit.level;
                        stateB = unit.power_level;
                    }
                    break;
                }
                case Type.UnitWeightedByUsage:
                {
                    // The weight is the number of battles the unit sat out, in proportion to
                    // 1 - times_used / numBattles: 3 uses in 10 battles gives 7, and a unit used in
                    // every battle gives 0. Max(1, ...) gives every unit weight 1 on a profile
                    // with no battles.
                    var unit = UnlockedUnits(metaContent, profile)
                        .DrawRandomWeighted(u => Math.Max(1, profile.numBattles) - u.times_used, random);
                    if (unit != null)
                    {
                        value = unit.name;
                        stateA = unit.level;
                        stateB = unit.power_level;
                    }
                    break;
                }
            }

            return 
                value == null 
                ? null 
                : new QuestParameter
                    {
                        type = type,
                        value = value,
                        stateA = stateA, 
                        stateB = stateB
                    };
        }

        /// <summary>
        /// Copies the text between matches and replaces each placeholder. For example, "Use {p0}"
        /// with value "archer" gives "Use archer". A placeholder followed by '.', as in
        /// "{p0}.level", is replaced by the named property instead.
        /// </summary>
        public static string Apply(string s, List<QuestParameter> items, Lanes.MetaContentParser metaContent, PlayerProfileData profile)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            string ans = string.Empty;
            int lastIndex = 0;

            foreach (Match match in Regex.Matches(s, PARAM_PATTERN))
            {
                ans += s.Substring(lastIndex, match.Index - lastIndex);

                // Cuts off "{p" and "}". For example, "{p12}" has length 5, so Substring(2, 2)
                // gives "12".
                int index = int.Parse(match.Value.Substring(2, match.Length - 3));
                int nextChar = match.Index + match.Length;
                bool expandTokens = s.Length > nextChar && s[nextChar] == '.';

                // This is set before the range check, so an index with no item still removes the
                // placeholder, while any ".suffix" after it stays in the text.
                lastIndex = nextChar;

                if (index >= items.Count)
                    continue;

                var item = items[index];

                if (expandTokens)
                {
                    switch (item.type)
                    {
                        case Type.Unit:
                        case Type.LowestLevelUnit:
                        case Type.LowestPowerLevelUnit:
                        case Type.LeastUsedUnit:
                        case Type.UnitWeightedByUsage:
                            // Every Type value routes here. ans and lastIndex are passed by ref so
                            // the suffix can be written and then consumed.
                            ApplyUnitParameter(s, metaContent, profile, ref ans, ref lastIndex, nextChar, item);
                            break;
                    }

                }
                else
                {
                    ans += item.value;
                }
            }

            // Appends the text after the last consumed placeholder or suffix.
            return ans + s.Substring(lastIndex);
        }

        /// <summary>
        /// On entry, lastIndex equals nextChar. A recognised suffix advances lastIndex past it so
        /// it isn't copied. An unrecognised one only logs a warning, and the suffix text stays in
        /// the output.
        /// </summary>
        private static void ApplyUnitParameter(string s, 
            Lanes.MetaContentParser metaContent, PlayerProfileData profile, ref string ans, ref int lastIndex, int nextChar, QuestParameter item)
        {
            var match = Regex.Match(s.Substring(nextChar), @".\w+");
            bool ok = false;
            Lanes.UnitData unit;

            switch ((match.Value))
            {
                case ".level":
                    ok = true;
                    ans += item.stateA;
                    break;
                    
                case ".nextLevel":
                    ok = true;
                    // Uses the level stored at creation. For example, stateA 4 gives "5", even if
                    // the unit has levelled since.
                    ans += item.stateA + 1;
                    break;

                case ".powerLevel":
                    ok = true;
                    ans += item.stateB;
                    break;

                case ".nextPowerLevel":
                    ok = true;
                    ans += item.stateB + 1;
                    break;

                case ".id":
                case ".tid":
                    // Looks up unit data by the stored unit name. If none is found, an error is
                    // logged and ok stays false, so the warning below also fires.
                    unit = !metaContent.unitsData.ContainsKey(item.value)? null : metaContent.unitsData[item.value];
                    if (unit != null)
                    {
                        switch ((match.Value))
                        {
                            case ".id":
                                ok = true;
                                ans += unit.id;
                                break;

                            case ".tid":
                                ok = true;
                                ans += unit.name;
                                break;
                        }
                    }
                    else
                    {
                        Common.Logger.LogError(item.type + " parameter " + item.value + " : unit not found ");
                        
                    }
                    break;
            }

            if (ok)
            {
                lastIndex += match.Length;
            }
            else
            {
                Common.Logger.LogWarning(string.Format("Quest parameter {0}{1} unknown. Ignoring \"{1}\"", item.value, match.Value));
            }

        }


    }

}
