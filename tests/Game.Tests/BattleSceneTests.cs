using System.Linq;
using Common;
using Lanes;
using ServiceMessages;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The first tutorial battle in the Battle_castles scene as the start registers it: GameManager
    /// with the LocalGameClient it picks, the simulation run against the tutorial bot, the profile
    /// saved to the lobby at the end and GameFlow reloaded.
    /// </summary>
    public class BattleSceneTests
    {
        /// <summary>Runs the tutorial session until the battle has started and the tutorial asks for a hero.</summary>
        private static LobbySession StartFirstBattle()
        {
            var session = new LobbySession(tutorial: true);
            Assert.True(LobbySession.RunUntil(() => Tutorial.Running && Tutorial.Instance.debugParams == "event:UNIT_DEPLOYED", 600));
            return session;
        }

        [Fact]
        public void FirstTutorialBattlePlaysToAWinnerSavesTheProfileAndGoesOnToTheNextStep()
        {
            using (var session = StartFirstBattle())
            {
                int battles = session.Profile.numBattles;

                Assert.True(EngineLoop.RunUntil(() => { Player.BattleScene.Act(); return GameManager.Instance.IsFinished; }, 60 * 60 * 4));

                PlayerTeam winner = GameManager.Instance.GameResult.winner;
                Assert.Equal(GameManager.Instance.GetSimulation().GetWinner(), winner);
                Assert.NotEqual(PlayerTeam.None, winner);
                Assert.Equal(battles + 1, session.Profile.numBattles);
                var saved = new PlayerProfileData();
                saved.ParseFromMessage(session.Request("ProfileSave"));
                Assert.Equal(battles + 1, saved.numBattles);
                Assert.NotNull(session.Request("ProfileFlush"));

                Assert.True(LobbySession.RunUntil(() => Tutorial.Instance.tutorialId == "AfterFirstBattle", 400));
                Assert.Equal("Main_Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void HeroDeployFromTheHudSpawnsOnTheChosenLaneOnceWhileTheHeroLives()
        {
            using (StartFirstBattle())
            {
                var manager = GameManager.Instance;
                manager.DeployUnit(UnitType.Unit1, 1);
                Assert.True(LobbySession.RunUntil(() => manager.FindGameObject(UnitType.Unit1) != null, 100));
                Assert.Equal(1, manager.FindGameObject(UnitType.Unit1).lane);
                Assert.NotEqual("event:UNIT_DEPLOYED", Tutorial.Instance.debugParams);

                // The same hero again, on the other lane, while the first lives: refused.
                manager.DeployUnit(UnitType.Unit1, 0);
                EngineLoop.RunUntil(() => false, 30);
                var heroes = manager.GetSimulation().GetObjectsByType(GameObjectType.Unit, manager.GetPlayerTeam()).Where(o => o.unitType == UnitType.Unit1).ToList();
                Assert.Single(heroes);
                Assert.Equal(1, heroes[0].lane);
            }
        }
    }
}
