/*
 * Derives mode properties from bit flags. HasAnyFlag casts the EGameMode value to int and ANDs it
 * with a Flags mask, so each query is true when the mode shares at least one bit with that mask.
 * All the other helpers are single mask checks built on it.
 */
using System;
using Messages;
using ServiceMessages;
using Lanes;

namespace Common
{
    public static class EGameModeUtils
    {
        /// <summary>
        /// Bit 1 is never assigned, and Any combines all ten named flags.
        /// </summary>
        [Flags]
        public enum Flags
        {
            None = 0,
            Tutorial = 1 << 0,
            Ranked = 1 << 2,
            Casual = 1 << 3,
            Challenge = 1 << 4,
            ArenaTraining = 1 << 5,
            Campaign = 1 << 6,
            Replay = 1 << 7,
            ClanBoss = 1 << 8,
            Spectator = 1 << 9,
            Tournament = 1 << 10,
            Any = Tutorial | Ranked | Casual | Challenge | ArenaTraining | Campaign | Replay | ClanBoss | Spectator | Tournament,
        }
		
        public static bool IsTutorial(this EGameMode mode)
        {
            return mode.HasAnyFlag(Flags.Tutorial);
        }
        public static bool IsLocal(this EGameMode mode)
        {
            // A local game is a tutorial, campaign or replay; HasChat excludes these.
            return (mode.IsTutorial() || mode.HasAnyFlag(Flags.Campaign | Flags.Replay));
        }
        public static bool UpdatesElo(this EGameMode mode)
        {
            return mode.HasAnyFlag(Flags.Ranked);
        }
        public static bool HasChat(this EGameMode mode)
        {
            return !mode.IsLocal() && !mode.HasAnyFlag(Flags.ClanBoss | Flags.Spectator);
        }
        public static bool HasAnyFlag(this EGameMode mode, Flags flags)
        {
            // For example, Campaign (64) against Campaign | Replay (192) gives 64 & 192 = 64,
            // which is non-zero, so the result is true.
            return ((int)mode & (int)flags) != 0;
        }
        public static bool GivesBoxes(this EGameMode mode)
        {
            return mode.HasAnyFlag(Flags.Tutorial | Flags.Ranked | Flags.Campaign | Flags.Tournament);
        }
        public static bool ShowsRanks(this EGameMode mode)
        {
            return mode.HasAnyFlag(Flags.Ranked | Flags.Casual | Flags.Challenge | Flags.Replay | Flags.ClanBoss | Flags.Spectator);
        }
    }
}
