/*
 * Works out the season number and the time left from the SEASON_FIRST_DATE and SEASON_LENGTH_DAYS
 * globals, and hands out end-of-season rewards. ClaimReward grants the rank reward for
 * last_season_rank and adds collectibles chosen from the previous solo and clan placements. It
 * then sets the avatar border from the solo placement. Both time methods parse the first date with
 * DATE_FORMAT, which throws if the configured string does not match it.
 */
using System;
using System.Globalization;
using ServiceMessages;
using Lanes;
using UnityEngine;

namespace Model
{
    public class Season
    {
        public const string REMAINING_SECONDS = "SesonRemainingSeconds";

        public const string RANKING = "SeasonRanking";
        public const string RANK_POSITION = "SeasonRankPosition";
        public const string RANKING_LIVE = "SeasonRankingLive";

        public const string RESET_NEW_SEASON_FLAG = "SeasonResetNewSeasonFlag"; // Used to know when the DB needs to be reseted (new season)

        /// <summary>
        /// The separators are quoted so they stay literal in any culture. The pattern is 24-hour
        /// time, then day, month and four-digit year.
        /// </summary>
        public const string DATE_FORMAT = "HH':'mm':'ss dd'/'MM'/'yyyy";

        public enum AvatarBorder
        {
            NONE  = 0,
            TOP1,
            TOP2,
            TOP3,
            TOP10,
            TOP100,
            TOP500,
            TOP2000
        }

        /// <summary>
        /// Counts whole seasons elapsed, starting from 0 at the first date. Example: with 14-day
        /// seasons, 30 days after the first date gives 30/14 truncated to 2. A zero season length
        /// makes the tick division throw.
        /// </summary>
        public static int Current(MetaContentParser metacontent, DateTime now)
        {
            string firstDateString = metacontent.Globals.GetString("SEASON_FIRST_DATE");
            DateTime firstDate     = DateTime.ParseExact(firstDateString, DATE_FORMAT, CultureInfo.InvariantCulture);

            TimeSpan length          = TimeSpan.FromDays(metacontent.Globals.GetFloat("SEASON_LENGTH_DAYS"));
            TimeSpan timeSinceLaunch = now - firstDate;

            if (timeSinceLaunch.Ticks < 0)
            {
                // Seasons before public release
                TimeSpan migration = TimeSpan.FromDays(-metacontent.Globals.GetFloat("SEASON_MIGRATION_DAYS"));
                // Before the first date, the result is -1 within SEASON_MIGRATION_DAYS of it and
                // -2 further back.
                return timeSinceLaunch < migration ? -2 : -1;
            }

            return (int) (timeSinceLaunch.Ticks / length.Ticks);
        }

        public static int Current(MetaContentParser metacontent)
        {
            return Current(metacontent, DateTime.UtcNow);
        }

        /// <summary>
        /// Example: 30 days into 14-day seasons, totalSeasons is about 2.143 and the remainder
        /// 0.143. Multiplying 14 days by 0.857 leaves 12 days, which is 1036800 seconds.
        /// </summary>
        public static int RemainingSeconds(DateTime now, MetaContentParser metacontent)
        {
            string firstDateString = metacontent.Globals.GetString("SEASON_FIRST_DATE");
            DateTime firstDate     = DateTime.ParseExact(firstDateString, DATE_FORMAT, CultureInfo.InvariantCulture);

            TimeSpan length          = TimeSpan.FromDays(metacontent.Globals.GetFloat("SEASON_LENGTH_DAYS"));
            TimeSpan timeSinceLaunch = now - firstDate;
            double   totalSeasons    = timeSinceLaunch.Ticks / (double) length.Ticks;

            // We want to remove negative seasons
            if (totalSeasons < 0.0)
            {
                return (int) -timeSinceLaunch.TotalSeconds; // time until first date
            }

            // Only the fraction of the current season is kept, so the result counts down to the
            // next season boundary.
            double remainder = totalSeasons - Math.Truncate(totalSeasons);
            return (int) (length.TotalSeconds * (1.0 - remainder));
        }

        public static void ClaimReward(PlayerProfileData profile, MetaContentParser content)
        {
            string rankStr = profile.last_season_rank.ToString();
            // A rank with no content entry earns no rank reward, but the collectibles and the
            // avatar border are still applied.
            if (content.ranks.ContainsKey(rankStr))
            {
                Profile.Reward(content.ranks[rankStr].season_reward, profile, content, "Earn_EndOfSeason_Rank_" + rankStr);
            }

            var collectibleIds = GetSeasonEndRewardCollectibleIds(profile.last_season_pos_solo, profile.last_season_pos_clan, content);
            foreach (var id in collectibleIds)
            {
                Profile.AddCollectible(id, profile.pub);
            }

            // Avatar border
            profile.pub.avatar_border = Season.GetNewAvatarBorder(profile.last_season_pos_solo);
        }

        /// <summary>
        /// Returns at most two ids, solo first. For each mode, among the active collectibles of
        /// that type, the one with the smallest placementLimit that is still at least the position
        /// wins. Ties keep the first one found, since the check is strict. Example: limits of 10,
        /// 100 and 500 with position 42 choose the 100 entry. A position of 0 or less gives nothing
        /// for that mode.
        /// </summary>
        public static System.Collections.Generic.List<string> GetSeasonEndRewardCollectibleIds(int posSolo, int posClan, MetaContentParser content)
        {
            var collectibleIds = new System.Collections.Generic.List<string>();

            // GameMode Solo
            string soloRewardCollectible           = null;
            if (posSolo > 0)
            {
                int minSeasonRewardLimit = Int32.MaxValue;
                foreach (var entry in content.collectibles)
                {
                    if (!entry.Value.isActive)
                    {
                        continue;
                    }
                    if (entry.Value.type != Lanes.Collectible.Type.SOLO)
                    {
                        continue;
                    }

                    if (posSolo <= entry.Value.placementLimit && entry.Value.placementLimit < minSeasonRewardLimit)
                    {
                        minSeasonRewardLimit = entry.Value.placementLimit;
                        soloRewardCollectible = entry.Key;
                    }
                }
            }
            if (!string.IsNullOrEmpty(soloRewardCollectible))
            {
                collectibleIds.Add(soloRewardCollectible);
            }

            // GameMode COOP
            string teamRewardCollectible           = null;
            if (posClan > 0)
            {
                int minSeasonRewardLimit = Int32.MaxValue;
                foreach (var entry in content.collectibles)
                {
                    if (!entry.Value.isActive)
                    {
                        continue;
                    }
                    if (entry.Value.type != Lanes.Collectible.Type.CLAN)
                    {
                        continue;
                    }

                    if (posClan <= entry.Value.placementLimit && entry.Value.placementLimit < minSeasonRewardLimit)
                    {
                        minSeasonRewardLimit = entry.Value.placementLimit;
                        teamRewardCollectible = entry.Key;
                    }
                }
            }
            if (!string.IsNullOrEmpty(teamRewardCollectible))
            {
                collectibleIds.Add(teamRewardCollectible);
            }

            return collectibleIds;
        }

        /// <summary>
        /// Positions 1 to 3 get their own borders, followed by bands up to 10, 100, 500 and 2000.
        /// For example, 57 gives TOP100, while 2001 or more, or 0 and below, give NONE.
        /// </summary>
        public static Season.AvatarBorder GetNewAvatarBorder(int posSolo)
        {
            var avatarBorder         = AvatarBorder.NONE;
            if (posSolo <= 0)
            {
                return avatarBorder;
            }

            if (posSolo == 1)
            {
                avatarBorder = AvatarBorder.TOP1;
            }
            else if (posSolo == 2)
            {
                avatarBorder = AvatarBorder.TOP2;
            }
            else if (posSolo == 3)
            {
                avatarBorder = AvatarBorder.TOP3;
            }
            else if (posSolo <= 10)
            {
                avatarBorder = AvatarBorder.TOP10;
            }
            else if (posSolo <= 100)
            {
                avatarBorder = AvatarBorder.TOP100;
            }
            else if (posSolo <= 500)
            {
                avatarBorder = AvatarBorder.TOP500;
            }
            else if (posSolo <= 2000)
            {
                avatarBorder = AvatarBorder.TOP2000;
            }
            return avatarBorder;
        }
    }
}
