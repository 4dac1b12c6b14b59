/*
 * Replays a match under RankedMode's rules but reports its mode as Replay. The win, loss and draw
 * profile updates are overridden with empty bodies, so the replay grants no rewards, quests, usage
 * counts or rank checks.
 */
using InGame.Utils;
using ServiceMessages;
using Lanes;
using Messages;

namespace Common
{
    public class ReplayMode : RankedMode
    {
        public override EGameMode Mode { get { return EGameMode.Replay; } }
        
        public override void UpdateWinnerProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {}

        public override void UpdateLoserProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {}

        public override void UpdateDrawProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {}
    }
}
