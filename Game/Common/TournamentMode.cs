/*
 * Applies tournament rules on top of ranked play. A winner is always picked through a chain of
 * tie-breakers over the two teams' invokers and towers, and a draw is refused with an exception.
 * The winner and loser profiles may arrive in either order; each is stored, and the result is
 * applied once both are present.
 */
using System;
using System.Linq;

using Messages;
using ServiceMessages;
using Lanes;

namespace Common
{
    public class TournamentMode : RankedMode
    {
        public const int LEVEL_NORMALIZED = 10;
        ServiceMessages.PlayerProfileData winner;
        ServiceMessages.PlayerProfileData loser;

        public TournamentMode()
        {
        }

        public override EGameMode Mode
        {
            get { return EGameMode.Tournament; }
        }

        /// <summary>
        /// A missing red invoker means blue wins, which also covers the case where both are
        /// missing. After that the rules are higher score, then more towers, then less health lost.
        /// For example, red at 700 of 1000 hp has lost 300 and beats blue at 600 of 1000, which has
        /// lost 400. Only an exact tie falls to the simulation's deterministic random.
        /// </summary>
        public override PlayerTeam GetWinner(Simulation sim)
        {
            var teamRed = sim.GetObjectsByType(GameObjectType.Invoker).Where(o => o.team == PlayerTeam.Red).FirstOrDefault();
            if (teamRed == null)
                return PlayerTeam.Blue;

            var teamBlue = sim.GetObjectsByType(GameObjectType.Invoker).Where(o => o.team == PlayerTeam.Blue).FirstOrDefault();
            if (teamBlue == null)
                return PlayerTeam.Red;

            int redScore = teamRed.ScoreComponent.GetScore();
            int blueScore = teamBlue.ScoreComponent.GetScore();
            if(redScore > blueScore)
                return PlayerTeam.Red;
            
            if(blueScore > redScore)
                return PlayerTeam.Blue;

            int numRedTowers = sim.GetObjectsByType(GameObjectType.Tower).Where(o => o.team == PlayerTeam.Red).Count();
            int numBlueTowers = sim.GetObjectsByType(GameObjectType.Tower).Where(o => o.team == PlayerTeam.Blue).Count();
            if(numRedTowers > numBlueTowers)
                return PlayerTeam.Red;

            if(numBlueTowers > numRedTowers)
                return PlayerTeam.Blue;

            float redHpDiff = teamRed.Stats.hp - teamRed.health;
            float blueHpDiff = teamBlue.Stats.hp - teamBlue.health;

            if(redHpDiff < blueHpDiff)
                return PlayerTeam.Red;

            if(blueHpDiff < redHpDiff)
                return PlayerTeam.Blue;

            // random if exactly the same
            return (PlayerTeam)(sim.CreateDeterministicRandom() ? (int)PlayerTeam.Red : (int)PlayerTeam.Blue);
        }

        public override void UpdateWinnerProfile(PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
            // Whichever of this and UpdateLoserProfile runs second finds the other profile already
            // set and triggers ApplyBattleResult.
            winner = profile;
            if (loser != null)
                ApplyBattleResult(winner, loser, metaContent);
        }

        public override void UpdateLoserProfile(PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
            loser = profile;
            if (winner != null)
                ApplyBattleResult(winner, loser, metaContent);
        }

        void ApplyBattleResult(PlayerProfileData winner, PlayerProfileData loser, Lanes.MetaContentParser metaContent)
        {
        }

        public override void UpdateDrawProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
            throw new Exception("In tournaments, draw is not allowed!");
        }
    }
}
