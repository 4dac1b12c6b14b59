/*
 * Maps rank numbers to leagues, positions in a league, icon names and name keys, updates Elo
 * ratings after a match, and keeps a profile's rank consistent with its Elo. Ranks run from 1 to
 * MAX_RANK in leagues of RANKS each, and lower numbers are the better ranks. Validate and
 * OnNewSeason read thresholds from content.ranks, which is keyed by the rank number as a string.
 */
using System;
using Lanes;
using ServiceMessages;
using UnityEngine;

namespace Model
{
    public class Rank
    {
        public const int    LEAGUES        = 5;
        public const int    RANKS          = 3;
        public const int    MAX_RANK       = 15;

        public const int ELITE_MAX_RANK    = 3;

        private const string sprite_name   = "rank_league_icon_";
        private const string league_name   = "TID_RANK_";

        /// <summary>
        /// Each side's actual score is 1, 0 or 0.5 from comparing scoreA with scoreB, and its
        /// expected score follows the logistic Elo curve scaled by ELO_SLOPE. K comes from each
        /// player's own Elo tier, so the two changes need not cancel. Example: equal ratings give
        /// an expected score of 0.5 each, so a win adds half of K.
        /// </summary>
        public static void ComputeELO(Globals globals, double eloA, double eloB, double scoreA, double scoreB, out double newEloA, out double newEloB)
        {
            double scoreValA  = scoreA  > scoreB ? 1.0 : (scoreA  < scoreB ? 0.0 : 0.5);
            double scoreValB  = 1.0 - scoreValA;

            double expectedA  = 1.0 / (1.0 + Math.Pow(10.0, (eloB - eloA) / globals.GetFloat("ELO_SLOPE")));
            double expectedB  = 1.0 - expectedA;

            float  constantA  = eloA > globals.GetFloat("ELO_TIER_2") ? globals.GetFloat("ELO_K_TIER_2") : (eloA > globals.GetFloat("ELO_TIER_1") ? globals.GetFloat("ELO_K_TIER_1") : globals.GetFloat("ELO_K_TIER_0"));
            float  constantB  = eloB > globals.GetFloat("ELO_TIER_2") ? globals.GetFloat("ELO_K_TIER_2") : (eloB > globals.GetFloat("ELO_TIER_1") ? globals.GetFloat("ELO_K_TIER_1") : globals.GetFloat("ELO_K_TIER_0"));

            double eloChangeA = constantA * (scoreValA - expectedA);
            double eloChangeB = constantB * (scoreValB - expectedB);

            newEloA = eloA + eloChangeA;
            newEloB = eloB + eloChangeB;
        }

        public static int GetNumLeague(int rank)
        {
            // Rank 0 maps to league 0. Otherwise ranks 1 to 3 give league 1, ranks 4 to 6 give
            // league 2, and so on up to ranks 13 to 15 for league 5.
            return rank == 0 ? 0 : (rank - 1) / RANKS + 1;
        }

        public static bool IsElite(int rank)
        {
            return rank <= ELITE_MAX_RANK;
        }

        public static int GetPositionInLeague(int rank)
        {
            // Gives a value from 1 to 3 for ranks 1 and up. For rank 5 in league 2, the position
            // is 3 - (6 - 5) = 2, which ConvertRankToRomanNumbers turns into "II".
            int numLeague = GetNumLeague(rank);
            int pos       = RANKS - ((numLeague * RANKS) - rank);
            return pos;
        }

        public static string ConvertRankToRomanNumbers(int rank)
        {
            string ret = string.Empty;
            switch (GetPositionInLeague(rank))
            {
                case 1: ret = "I";   break;
                case 2: ret = "II";  break;
                case 3: ret = "III"; break;
                case 4: ret = "IV";  break;
                case 5: ret = "V";   break;
            }

            return ret;
        }

        public static void Validate(PlayerProfileData profile, MetaContentParser content)
        {
            if (profile.last_season_rank > MAX_RANK)
            {
                profile.last_season_rank = MAX_RANK;
            }
            if (profile.pub.rank > MAX_RANK)
            {
                profile.pub.rank = MAX_RANK;
            }
            if (profile.pub.elo < 0)
            {
                profile.pub.elo = 0;
            }

            // content.ranks needs an entry for the clamped rank. The first loop demotes while Elo
            // is below the current rank's descend threshold. The second loop promotes while Elo
            // reaches the elo of the next better rank, stopping at rank 1 or when that entry is
            // absent.
            Lanes.Rank curr = content.ranks[profile.pub.rank.ToString()];
            Lanes.Rank prev = profile.pub.rank <= 1 ? null : (content.ranks[(profile.pub.rank - 1).ToString()]);

            while ((float) profile.pub.elo < curr.descend && profile.pub.rank < MAX_RANK)
            {
                ++profile.pub.rank;
                curr = content.ranks[profile.pub.rank.ToString()];
            }
            while (null != prev && profile.pub.rank > 1 && (float) profile.pub.elo >= prev.elo)
            {
                --profile.pub.rank;
                string n = (profile.pub.rank - 1).ToString();
                prev = (!content.ranks.ContainsKey(n)) ? null : (content.ranks[n]);
            }
        }

        public static void OnNewSeason(PlayerProfileData profile, MetaContentParser content)
        {
            // Ranks 0 through ELITE_MAX_RANK are all reset to ELITE_MAX_RANK and given that rank's
            // Elo. Other ranks are left untouched.
            if (profile.pub.rank <= ELITE_MAX_RANK)
            {
                profile.pub.rank = ELITE_MAX_RANK;
                profile.pub.elo  = content.ranks[ELITE_MAX_RANK.ToString()].elo;
            }
        }

        public static string GetSprite(int rank)
        {
            return sprite_name + GetNumLeague(rank);
        }

        public static string GetName(int rank)
        {
            return league_name + GetNumLeague(rank);
        }

    }
}
