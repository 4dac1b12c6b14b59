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
    /// with the LocalGameClient it picks, the simulation run against the tutorial bot, played through
    /// the HUD's controls, the profile saved to the lobby at the end and GameFlow reloaded.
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

        // The hand plays the battle through the HUD's buttons and lane taps. At
        // its end the result screen compares the profile the battle started from with the battle's
        // result, which holds the win's reward; the lobby receives the updated profile, the client
        // loads it back, and the tutorial goes on to its next step, the lobby still holding the result.
        [Fact]
        public void FirstTutorialBattlePlayedThroughTheHudSavesItsResultAndGoesOnToTheNextStep()
        {
            using (var session = StartFirstBattle())
            {
                int battles = session.Profile.numBattles, gems = session.Profile.gems;
                int shownGems = -1, resultGems = -1;
                System.Action finished = () => { shownGems = PlayerProfile.Instance.data.gems; resultGems = GameManager.Instance.GameResult.profile.gems; };
                Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, finished);

                Assert.True(EngineLoop.RunUntil(() => { Player.BattleScene.Act(); return GameManager.Instance.IsFinished; }, 60 * 60 * 4));
                Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, finished);

                PlayerTeam winner = GameManager.Instance.GameResult.winner;
                Assert.Equal(GameManager.Instance.GetSimulation().GetWinner(), winner);
                Assert.Equal(GameManager.Instance.GetPlayerTeam(), winner);
                int reward = Content.Parser.bundles[Content.Globals.GetString("TUTORIAL_1_BUNDLE")].gems;
                Assert.True(reward > 0);
                Assert.Equal(gems, shownGems);
                Assert.Equal(gems + reward, resultGems);
                Assert.NotNull(session.Request("ProfileFlush"));
                var saved = session.Lobby.Received.Where(m => m.Type == "ProfileSave").Select(m => { var p = new PlayerProfileData(); p.ParseFromMessage(m); return p; }).ToList();
                Assert.Contains(saved, p => p.numBattles == battles + 1 && p.gems == gems + reward && p.completed_tutorials.Contains("FirstBattle"));
                Assert.True(LobbySession.RunUntil(() => PlayerProfile.IsLoaded && session.Profile.numBattles == battles + 1, 100));

                Assert.True(LobbySession.RunUntil(() => Tutorial.Instance.tutorialId == "AfterFirstBattle", 400));
                // The tutorial's own save of the step comes after the refreshed profile: the lobby keeps the battle's result.
                Assert.Equal(battles + 1, session.Lobby.Profile(session.Profile.device_id).numBattles);
                Assert.Equal("Main_Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
        }

        // A tap on a hero's button and then on a lane deploys the hero on that lane; a tap
        // on the other lane while it lives deploys nothing more.
        [Fact]
        public void AHeroTappedOnTheHudAndThenALaneSpawnsOnThatLaneOnceWhileItLives()
        {
            using (StartFirstBattle())
            {
                var manager = GameManager.Instance;
                Assert.True(LobbySession.RunUntil(() => Object.FindObjectsOfType<Hud_HeroDeploy>().Length == 4, 10));
                var button = Object.FindObjectsOfType<Hud_HeroDeploy>().Single(b => b.UnitType == UnitType.Unit1);

                UICamera.Notify(button.gameObject, "OnClick", null);
                Assert.Equal(UnitType.Unit1, Hud_HeroDeploy.UnitSelected);
                Player.BattleScene.TapLane(1);
                Assert.True(LobbySession.RunUntil(() => manager.FindGameObject(UnitType.Unit1) != null, 100));
                Assert.Equal(1, manager.FindGameObject(UnitType.Unit1).lane);
                Assert.NotEqual("event:UNIT_DEPLOYED", Tutorial.Instance.debugParams);

                Player.BattleScene.TapLane(0);
                EngineLoop.RunUntil(() => false, 30);
                var heroes = manager.GetSimulation().GetObjectsByType(GameObjectType.Unit, manager.GetPlayerTeam()).Where(o => o.unitType == UnitType.Unit1).ToList();
                Assert.Single(heroes);
                Assert.Equal(1, heroes[0].lane);
            }
        }

        // A deployed hero's view walks with its model along the lane; the surrender
        // button's popup, filled from the scene's prefab, gives the battle up on accept and leaves
        // it going on cancel.
        [Fact]
        public void AHerosViewFollowsItsModelAndTheSurrenderPopupGivesTheBattleUpOnlyOnAccept()
        {
            using (StartFirstBattle())
            {
                var manager = GameManager.Instance;
                Assert.True(LobbySession.RunUntil(() => Object.FindObjectsOfType<Hud_HeroDeploy>().Length == 4, 10));
                UICamera.Notify(Object.FindObjectsOfType<Hud_HeroDeploy>().Single(b => b.UnitType == UnitType.Unit1).gameObject, "OnClick", null);
                Player.BattleScene.TapLane(0);
                Assert.True(LobbySession.RunUntil(() => manager.FindGameObject(UnitType.Unit1) != null, 100));
                var hero = manager.FindGameObject(UnitType.Unit1);
                var view = CoreGame.GameUtils.FindUnityGameObject(hero.gameObjectId);
                Assert.NotNull(view.GetComponent<MinionView>());
                // The tutorial renumbers the invokers after their views are bound: each is still found by its id.
                Assert.NotNull(CoreGame.GameUtils.FindUnityGameObject(manager.GetPlayerInvoker().gameObjectId));
                float startX = view.transform.position.x;
                for (int second = 0; second < 3; second++)
                {
                    EngineLoop.RunUntil(() => false, 60);
                    var lane = CoreGame.GameUtils.GetPosition(manager.Globals, hero.posx, hero.lane);
                    Assert.InRange(view.transform.position.x, lane.x - 2f, lane.x + 2f);
                }
                Assert.True(System.Math.Abs(view.transform.position.x - startX) > 2f);

                var surrender = Object.FindObjectOfType<SurrenderButton>();
                UICamera.Notify(surrender.gameObject, "OnClick", null);
                var popup = surrender.panelPopUps.GetComponentInChildren<Popup>();
                Assert.Equal(InGame.Utils.LocUtils.Localize(surrender.text_header), popup.header.text);
                UICamera.Notify(popup.cancel.gameObject, "OnClick", null);
                EngineLoop.RunUntil(() => false, 60);
                Assert.False(popup);
                Assert.False(manager.IsFinished);

                UICamera.Notify(surrender.gameObject, "OnClick", null);
                UICamera.Notify(surrender.panelPopUps.GetComponentInChildren<Popup>().accept.gameObject, "OnClick", null);
                Assert.True(LobbySession.RunUntil(() => manager.IsFinished, 100));
                Assert.Equal(manager.GetEnemyTeam(), manager.GameResult.winner);
            }
        }

        // When the player's tier rises in a campaign fight (the first tutorial gives every tier
        // at once), its message shows; where the tier's slot is empty, nothing shows and nothing fails.
        [Fact]
        public void ThePlayersTierRisingInTheBattleShowsItsMessage()
        {
            using (var session = new LobbySession())
            {
                CampaignTests.StartFirstLevelsFight(session);
                Assert.Equal(0, GameManager.Instance.GetPlayerTier());
                var errors = new System.Collections.Generic.List<string>();
                Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
                Application.logMessageReceived += log;
                var shown = SceneObjects.Place<TriggerOnTierChange>("TierMessages").tierMsgs[0];
                SceneObjects.Place<TriggerOnTierChange>("EmptyTierMessages", t => t.tierMsgs[0] = null);

                Assert.True(EngineLoop.RunUntil(() => GameManager.Instance.GetPlayerTier() >= 1, 60 * 60));
                EngineLoop.Frame();
                Application.logMessageReceived -= log;

                Assert.True(shown.gameObject.activeSelf);
                Assert.Empty(errors);
            }
        }

        // A hint arrow destroyed after it was placed is rebuilt on its target.
        [Fact]
        public void ADestroyedHintArrowIsRebuiltOnItsTarget()
        {
            EngineLoop.Reset();
            var tower = new UnityEngine.GameObject("Tower");
            var hint = new HintTarget(tower);
            hint.SetHintState(HintTarget.TargetState.Single, null);
            Object.DestroyImmediate(tower.transform.GetChild(0).gameObject);

            hint.SetHintState(HintTarget.TargetState.Single, null);

            Assert.Equal(tower.transform, UnityEngine.GameObject.Find("ArrowTarget (Tower)").transform.parent);
        }

        // A goto in the tutorial's steps enters the named tutorial at its first step.
        [Fact]
        public void GoToEntersATutorialAtItsFirstStep()
        {
            using (var session = StartFirstBattle())
            {
                Tutorial.Instance.GoTo("SecondBattle", true);
                EngineLoop.Frame();
                Assert.Equal("event:GAME_ON_GAME_START", Tutorial.Instance.debugParams);
            }
        }
    }
}
