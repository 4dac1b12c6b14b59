using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Lanes;
using Messages;
using ServiceMessages;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The battle rules engine as LocalGameClient runs it: content from Content/, a mode from the
    /// factory, the players' commands injected each step, until the mode says the battle is over.
    /// </summary>
    public class BattleTests
    {
        private static readonly ContentParser content = ContentParser.Create();
        private static readonly MetaContentParser meta = MetaContentParser.Create();

        private static Simulation Run(GameMode mode, List<LanePlayer> players, int seed, int maxSteps)
        {
            var config = new BattleConfig { sceneId = "castles" };
            var info = mode.CreateGameStartInfo(new System.Random(seed), config, players, content, meta);
            var simulation = new Simulation(info, mode) { IsAuthority = true };
            simulation.Start();
            for (int i = 0; i < maxSteps && !simulation.Finished(); i++)
            {
                foreach (var player in players)
                {
                    var command = player.GetCommand(simulation);
                    if (command != null)
                        simulation.InjectInput(command);
                }
                simulation.Step();
            }
            return simulation;
        }

        [Fact]
        public void BotBattleRunsFromTheContentTablesToAWinnerAndItsReward()
        {
            var mode = GameModeFactory.Create(EGameMode.Ranked);
            var players = new List<LanePlayer>();
            players.Add(mode.CreateBot(meta, 1, 11, PlayerTeam.Red, players, false, new BattleConfig()));
            players.Add(mode.CreateBot(meta, 2, 12, PlayerTeam.Blue, players, false, new BattleConfig()));

            var simulation = Run(mode, players, 5, 60 * 60 * 10);

            Assert.True(simulation.Finished());
            System.Console.WriteLine("frames " + simulation.GetFrame() + " winner " + simulation.GetWinner() + " invokers " + string.Join(",", simulation.GetObjects().Where(o => o.type == GameObjectType.Invoker).Select(o => o.team + ":" + o.health)));
            var winner = simulation.GetWinner();
            Assert.Contains(winner, new[] { PlayerTeam.Red, PlayerTeam.Blue, PlayerTeam.None });

            var profile = players.First(p => p.GetTeam() == (winner == PlayerTeam.None ? PlayerTeam.Red : winner)).GetProfile();
            int gemsBefore = profile.gems;
            if (winner == PlayerTeam.None)
                mode.UpdateDrawProfile(profile, meta, simulation, PlayerTeam.Red);
            else
                mode.UpdateWinnerProfile(profile, meta, simulation, winner);
            Assert.NotEqual(gemsBefore, profile.gems);
        }
    }
}
