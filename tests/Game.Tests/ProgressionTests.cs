using System;
using System.Linq;
using Lanes;
using ServiceMessages;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneObjects;
using GameObject = UnityEngine.GameObject;
using Token = ServiceMessages.Token;

namespace Game.Tests
{
    /// <summary>
    /// The progression screens of the main menu, each
    /// through its own handler, on a new player's profile from the lobby stand-in.
    /// </summary>
    public class ProgressionTests
    {
        // A deck card dropped on a team card of its tier swaps them; closing the screen
        // saves the team and tells the lobby.
        [Fact]
        public void TeamEditSwapsADeckHeroIntoTheTeamAndSendsArmyUpdate()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                Owned(data, "Archer").level = 1;
                Blank<AdsController>("Ads");
                var panel = Place<PanelEditTeam>("PanelEditTeam", p =>
                    p.HeroCardPrefab = Prefab("HeroCard", typeof(HeroCardManager), typeof(HeroCardDragDrop), typeof(SpringPosition)));
                LobbySession.RunUntil(() => false, 3);

                var archer = panel.grid_heroes.transform.Find("Archer").GetComponent<HeroCardDragDrop>();
                var swordsman = panel.grid_team.transform.Find("Swordsman").gameObject;
                archer.StartDragging();
                archer.StopDragging(swordsman);
                panel.gameObject.SetActive(false);

                Assert.Contains("Archer", data.armies[data.currentArmy].heroes);
                Assert.DoesNotContain("Swordsman", data.armies[data.currentArmy].heroes);
                var sent = new ArmyUpdate();
                sent.ParseFromMessage(session.Request("ArmyUpdate"));
                Assert.Contains("Archer", sent.heroes);
            }
        }

        // A hero that joins while the team screen is closed gets its own card when it opens again.
        [Fact]
        public void ReopeningTheTeamScreenAfterAHeroJoinsGivesItACard()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                var archer = Owned(data, "Archer");
                data.units.Remove(archer);
                Blank<AdsController>("Ads");
                var panel = Place<PanelEditTeam>("PanelEditTeam", p =>
                    p.HeroCardPrefab = Prefab("HeroCard", typeof(HeroCardManager), typeof(HeroCardDragDrop), typeof(SpringPosition)));
                LobbySession.RunUntil(() => false, 3);
                panel.gameObject.SetActive(false);

                archer.level = 1;
                data.units.Add(archer);
                panel.gameObject.SetActive(true);
                LobbySession.RunUntil(() => false, 3);

                Assert.Equal(data.units.Count, panel.cardsPool.Select(c => c.name).Distinct().Count());
                Assert.NotNull(panel.grid_heroes.transform.Find("Archer"));
                Assert.Equal(data.armies[data.currentArmy].heroes.Count(h => h != null), panel.grid_team.transform.childCount);
            }
        }

        // The level-up button of the hero screen pays the upgrade's tokens, raises the
        // hero's level and tells the lobby.
        [Fact]
        public void HeroLevelUpPaysItsTokensAndSendsUnitInstantUpgrade()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                data.tokens.Add(new Token { id = "Swordsman", quantity = 12 });
                CurrentHero.id = "Swordsman";
                var stat = Prefab("Stat", typeof(UILabel), typeof(Tooltip), typeof(StatController));
                Place("icon", stat.transform, 0, null, typeof(UISprite));
                stat.GetComponent<StatController>().upgrade.AddComponent<UILabel>();
                var screen = Place<ContainerHeroLevel>("ContainerHeroLevel", c =>
                {
                    c.buttonLevelup.AddComponent<UIButton>().isEnabled = false;
                    c.stats_prefab = stat;
                });
                Assert.True(screen.buttonLevelup.GetComponent<UIButton>().isEnabled);

                screen.OnButtonUpgradePressed();

                Assert.Equal(2, Owned(data, "Swordsman").level);
                Assert.Equal(2, data.tokens.Single(t => t.id == "Swordsman").quantity);
                Assert.Equal("Swordsman", session.Request("UnitInstantUpgrade").GetString(0));
            }
        }

        // Two won battles, ended as the game mode ends them, complete the new player's
        // first achievement; its claim button pays its reward once and tells the lobby.
        [Fact]
        public void AchievementClaimPaysItsRewardAndSendsAchievementsClaim()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                Blank<GameServicesManager>("GameServices");
                Blank<AvatarManager>("Avatars");
                WinBattles(data, 2);
                var list = Place<FillAchievements>("FillAchievements", fill =>
                {
                    fill.achievementPrefab = Prefab("Achievement", typeof(UIWidget), typeof(UIDragScrollView), typeof(AchievementWidgetController));
                    Place("avatarSprite", fill.achievementPrefab.GetComponent<AchievementWidgetController>().avatar.transform, 0, null, typeof(UISprite));
                    fill.ChallengeNotification.AddComponent<UILabel>();
                    fill.AvatarNotification.AddComponent<UILabel>();
                });
                LobbySession.RunUntil(() => false, 2);
                var widgets = list.grid.GetComponentsInChildren<AchievementWidgetController>();
                Assert.Equal(Content.Achievements.Count, widgets.Length);
                var widget = widgets.Single(w => w.claimButton.activeSelf);

                int gems = data.gems;
                widget.Claim();
                widget.Claim();

                var won = data.achievements.Single(a => a.claimed);
                Assert.Equal(gems + Content.Achievements[won.id].reward.gems, data.gems);
                Assert.Equal(data.achievements.IndexOf(won), session.Request("AchievementsClaim").GetInt(0));
                Assert.Single(session.Lobby.Received, m => m.Type == "AchievementsClaim");
            }
        }

        // A beep the listener decodes asks the lobby for the beep's reward.
        [Fact]
        public void BeepHeardAsksTheLobbyForItsReward()
        {
            using (var session = new LobbySession())
            {
                PlayerPrefs.SetInt("Beeping.AskForMicrophonePermission", 1);
                var screen = Place<BeepingController>("Beeping", b => Place("Listener", b.transform, 0, null, typeof(BeepingUnity)));
                var listener = screen.GetComponentInChildren<BeepingUnity>(true);
                Assert.True(listener.listening);

                listener.PlayBeep(1, 0, "{\"type\":\"reward\",\"data\":\"beep_42\"}");

                Assert.Equal("beep_42", session.Request("Beeping.BeepReceived").GetString(0));
                Assert.False(listener.listening);
            }
        }

        // Choosing a language relabels the screen and tells the lobby.
        [Fact]
        public void LanguageChoiceRelabelsAndSendsProfileSetLanguage()
        {
            using (var session = new LobbySession())
            {
                try
                {
                    var label = Place<LocalizeLabel>("Name", l => { l.gameObject.AddComponent<UILabel>(); l.tid = "TID_UNIT_SWORDSMAN"; });
                    var spanish = Place<LanguageSelector>("Spanish", l => { l.gameObject.AddComponent<UILabel>().text = "Español"; l.languageCode = "es"; });
                    LobbySession.RunUntil(() => false, 2);
                    Assert.Equal("Swordsman", label.GetComponent<UILabel>().text);

                    spanish.OnClick();

                    Assert.Equal("Espadachín", label.GetComponent<UILabel>().text);
                    Assert.Equal("es", session.Request("ProfileSetLanguage").GetString(0));
                }
                finally
                {
                    InGame.Utils.LocUtils.SetLanguage("en");
                }
            }
        }

        // The settings panel shows the user code the lobby gave the new player's profile;
        // a second new player has a code of their own.
        [Fact]
        public void TheSettingsPanelShowsTheUserCodeTheLobbyGaveEachNewPlayer()
        {
            var codes = new string[2];
            for (int i = 0; i < 2; i++)
                using (var session = new LobbySession())
                {
                    var settings = Place<PanelSettingsController>(setup: s =>
                    {
                        s.facebook = s.youtube = s.twitter = new PanelSettingsController.ButtonData();
                        s.credits = s.support = s.privacy = new PanelSettingsController.LinkButtonData();
                    });
                    codes[i] = settings.LabelUserId.text;
                    Assert.Equal(session.Lobby.Profile(session.Profile.device_id).pub.usercode, codes[i]);
                    Assert.NotEqual(0, int.Parse(codes[i]));
                }
            Assert.NotEqual(codes[0], codes[1]);
        }

        // The flag picker lists the content's flags; tapping one makes it the player's flag,
        // marks its card and saves the profile to the lobby.
        [Fact]
        public void TheFlagPickerListsTheFlagsAndTheOneTappedIsSaved()
        {
            using (var session = new LobbySession())
            {
                var card = Prefab("FlagCard", typeof(UIWidget), typeof(UIDragScrollView), typeof(SetFlag));
                Place("flag_icon", card.transform, 0, null, typeof(UISprite));
                Place("Region_Label", card.transform, 0, null, typeof(UILabel));
                Blank("Current Flag", card.transform);
                var profileScreen = Place<UserProfileController>(depth: -1);
                var picker = Place<FillFlags>(depth: -1, setup: f => { f.flagButtonPrefab = card; f.userProfileController = profileScreen; f.gameObject.AddComponent<UIGrid>(); });
                var cards = picker.GetComponentsInChildren<SetFlag>(true);
                Assert.Equal(Content.CountryFlags.Keys.OrderBy(id => id), cards.Select(c => c.id).OrderBy(id => id));
                var spain = cards.Single(c => c.id == "ES");
                Assert.Equal("Spain", spain.GetComponentInChildren<UILabel>().text);

                UICamera.Notify(spain.gameObject, "OnClick", null);

                Assert.Equal("ES", session.Profile.pub.flag);
                Assert.True(spain.flagMarker.activeSelf);
                Assert.True(LobbySession.RunUntil(() => session.Lobby.Profile(session.Profile.device_id).pub.flag == "ES", 400));
            }
        }

        // The settings' FAQ button opens the help desk's FAQ; while it is open, a pause
        // leaves the session as it is.
        [Fact]
        public void TheFAQButtonOpensTheHelpDesksFAQ()
        {
            using (new LobbySession())
            {
                Blank<HelpShiftManager>("HelpShift");
                var faq = Blank<ButtonFAQ>("button - FAQ");

                faq.OnButtonFAQClick();

                Assert.True(HelpShiftManager.IsOpen);
                ClientSession.instance.SendMessage("OnApplicationPause", true);
                Assert.False(ClientSession.instance.isPaused);
            }
        }

        // The level-up popup as its scene holds it, run until it shows.
        static LevelUpXP ShownLevelUpPopup()
        {
            Blank<FriendsManager>("Friends");
            var popup = Place<LevelUpXP>("LevelUpXP", l =>
            {
                var panel = Place("panel_level_up", l.transform, 1, null, typeof(GachaNotificationPanelLevelUp));
                panel.SetActive(false);
                l.panel_level_up = panel;
            });
            Assert.True(LobbySession.RunUntil(() => popup.panel_level_up.activeSelf, 20));
            return popup;
        }

        // The level-up popup pays the new level's reward and tells the lobby.
        [Fact]
        public void LevelUpPopupPaysTheLevelRewardAndSendsTheClaim()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                data.pub.xp = 150;
                data.xp_level_up = true;
                data.xp_level_up_nlevels = 1;
                var popup = ShownLevelUpPopup();

                Assert.Equal(50, data.gems);
                Assert.False(data.xp_level_up);
                Assert.Equal("2", popup.value_new.text);
                Assert.NotNull(session.Request("ProfileClaimLevelUpReward"));
            }
        }

        // Two level-ups at the top of the xp table: the popup shows the first and pays its reward.
        [Fact]
        public void TwoPendingLevelUpsAtTheTopOfTheTableShowAndPayTheFirst()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                data.pub.xp = 90;
                Model.Profile.AddXP(Content.Parser.xp.Last().Value.xp - 90, data, Content.Parser);
                var popup = ShownLevelUpPopup();

                Assert.Equal("2", popup.value_new.text);
                Assert.Equal(50, data.gems);
                Assert.NotNull(session.Request("ProfileClaimLevelUpReward"));
            }
        }

        // The debug panel's "add a box" cheat gives the profile one box and saves it.
        [Fact]
        public void DebugPanelAddBoxCheatGivesOneBoxAndSavesTheProfile()
        {
            using (var session = new LobbySession())
            {
                SROptions.Current.AddGacha1();

                Assert.Equal("basic_box", Assert.Single(session.Profile.gachas).type);
                var saved = new PlayerProfileData();
                saved.ParseFromMessage(session.Request("ProfileSaveAll"));
                Assert.Equal("basic_box", Assert.Single(saved.gachas).type);
            }
        }

        // Two won battles, ended as the game mode ends them, complete the new player's
        // mission on the missions screen; its claim pays the stage's reward and tells the lobby.
        [Fact]
        public void AWonBattleCompletesTheMissionWhoseClaimPaysItsRewardAndSendsQuestsClaim()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                var quest = Assert.Single(data.quests);
                var card = Prefab("Mission", typeof(ContainerMissionController));
                var mission = card.GetComponent<ContainerMissionController>();
                mission.buttonClaim.AddComponent<UIButton>();
                mission.collectable_box = Place("collectable_box", card.transform, 1, null, typeof(GachaBoxCollecting));
                var panel = Place<PanelMissions>("PanelMissions", p => p.mission_prefab = card);
                Assert.True(LobbySession.RunUntil(() => panel.grid.GetComponentInChildren<ContainerMissionController>() != null, 20));
                var shown = panel.grid.GetComponentInChildren<ContainerMissionController>(true);
                Assert.False(shown.buttonClaim.GetComponent<UIButton>().isEnabled);

                WinBattles(data, 2);
                LobbySession.RunUntil(() => false, 3);
                Assert.True(quest.stages[0].completed);
                Assert.True(shown.buttonClaim.GetComponent<UIButton>().isEnabled);

                int gems = data.gems;
                shown.Claim();

                Assert.Equal(gems + 25, data.gems);
                Assert.True(quest.locked);
                Assert.Equal(0, session.Request("QuestsClaim").GetInt(0));

                // Reopened at once, the card of the claimed mission asks for the next one once, as
                // the claim did, and not on every frame.
                panel.gameObject.SetActive(false);
                panel.gameObject.SetActive(true);
                LobbySession.RunUntil(() => false, 20);
                Assert.Equal(2, session.Lobby.Received.Count(m => m.Type == "QuestsGetNext"));
            }
        }

        // Speed-up pressed again after its gem popup was closed: the lobby's answer that the
        // upgrade is ready reloads the profile once.
        [Fact]
        public void ASpeedUpPressedAgainAfterItsPopupWasClosedReloadsTheProfileOnce()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                Model.Profile.Add(new Token { id = "Swordsman", quantity = 12 }, data);
                Model.Unit.Upgrade("Swordsman", data, Content.Parser, CurrentServerTime.Instance.now());
                Assert.NotNull(data.unit_upgrade);
                Place<PanelHeaderManager>("PanelHeader", depth: -1);
                var card = Place<HeroCardUpgrading>("HeroCardUpgrading", u => u.time_value.gameObject.AddComponent<TimerHeroUpgrade>());

                card.OnButtonSpeedUpPressed();
                card.OnButtonSpeedUpPressed();
                int asked = session.Lobby.Received.Count(m => m.Type == "ProfileRequest");
                Answer(Message.Create("UnitIsUpgradeReady", true));
                LobbySession.RunUntil(() => false, 20);

                Assert.Equal(asked + 1, session.Lobby.Received.Count(m => m.Type == "ProfileRequest"));
            }
        }

        // The ranking screen asks the lobby for the player's place and the top page, and
        // lists the answer's entries in rank order, the player's row marked.
        [Fact]
        public void RankingScreenListsTheLobbysAnswerInRankOrder()
        {
            using (var session = new LobbySession())
            {
                var slot = Place("RankingSlot", Prefab("Prefabs").transform, 4, null, typeof(RankingSlot));
                var fields = slot.GetComponent<RankingSlot>().profile;
                fields.copiers = new System.Collections.Generic.List<CopyValuesFromObj>();
                fields.avatarMask = null;
                var ranking = Place<TopRanking>("TopRanking", t =>
                {
                    t.slotPrefab = slot;
                    t.scroll.gameObject.AddComponent<UIPanel>();
                });
                Assert.Equal(session.Profile.pub.id, session.Request("SeasonRankPosition").GetString(0));
                Answer(Message.Create("SeasonRankPosition", 2L));
                var asked = session.Request("SeasonRanking");
                Assert.Equal(1L, asked.GetLong(0));

                var answer = new RankingList();
                var names = new[] { "Ann", session.Profile.pub.username, "Cid" };
                for (int i = 0; i < names.Length; i++)
                {
                    var pub = i == 1 ? session.Profile.pub : new PublicProfile { id = "p" + i, username = names[i] };
                    answer.entries.Add(new RankingEntry { ranking = i + 1, pub = pub });
                }
                Answer(Message.Build("SeasonRanking", answer));
                LobbySession.RunUntil(() => false, 2);

                var rows = ranking.grid.transform.Cast<Transform>().Select(t => t.GetComponent<RankingSlot>()).Where(r => r != null && r.gameObject.activeSelf && !r.Cleared).ToList();
                Assert.Equal(new[] { "p0", session.Profile.pub.id, "p2" }, rows.Select(r => r.publicProfile.id));
                Assert.True(rows[1].isPlayer);
                Assert.False(ranking.loading.activeSelf);
            }
        }

        // A tournament update whose battles have begun shows the bracket, the player's
        // first match in its slot, and starts the countdown to it.
        [Fact]
        public void TournamentBracketShowsThePlayersNextMatchAndCountsDownToIt()
        {
            using (var session = new LobbySession())
            {
                var screen = Place<PanelTournamentManager>("PanelTournament", manager =>
                {
                    manager.PrefabBracketSlot = Prefab("BracketSlot", typeof(PanelTournamentBattlePair));
                    manager.PrefabCountdown = Prefab("Countdown", typeof(TournamentCountdownView));
                    Place("tween", manager.PrefabCountdown.transform, 0, null, typeof(TweenScale));
                });
                Assert.NotNull(session.Request("Tournament.Get"));
                Assert.True(screen.panelEntry.activeSelf);

                var tournament = Model.Tournament.InitTournament(Content.Parser);
                tournament.players.Add(Model.Tournament.CreateTournamentPlayer(session.Profile.pub));
                for (int i = 1; i < Model.Tournament.GetNumPlayers(tournament.num_rounds); i++)
                    tournament.players.Add(new TournamentPlayer { id = "p" + i, username = "Rival" + i });
                Model.Tournament.CreateBattles(tournament, Content.Parser);
                Answer(Message.Build("Tournament.Update", tournament));
                LobbySession.RunUntil(() => false, 2);

                Assert.False(screen.panelEntry.activeSelf);
                Assert.True(screen.parentBracketAndResults.activeSelf);
                var first = screen.bracketSlots[tournament.num_rounds - 1][0];
                Assert.Equal(session.Profile.pub.username, first.playerLeft.textName.text);
                Assert.Equal("Rival1", first.playerRight.textName.text);
                Assert.NotNull(screen.GetComponentInChildren<TournamentCountdownView>());
            }
        }

        // A clan member whose free boss battles are used up, with the given gems, and the clan
        // screen's boss widget once the lobby has sent the clan and its running boss quest.
        static ClanChallengeWidget ClanBossWidget(LobbySession session, int gems, out DynamicPanelsController panels)
        {
            var data = session.Profile;
            data.clanQuestBattles = 3;
            data.gems = gems;
            data.clanJoinDate = DateTime.UtcNow.AddDays(-2);
            data.pub.clan = new PlayerClan { id = "clan1" };
            var clans = Blank<ClanManager>("Clans");
            panels = Place<DynamicPanelsController>("DynamicPanels", p => { p.panelNoGems.AddComponent<PanelChangeDepth>(); p.panelNoGems.SetActive(false); });
            Assert.Equal("clan1", session.Request(Model.Clans.LOAD_PLAYER_CLAN).GetString(0));
            var clan = new Clan { info = new ClanInfo { id = "clan1" } };
            clan.members.Add(data.pub);
            clan.clanQuest = new ClanQuestProgress { id = "boss1", bossHealthMax = 1000, started = DateTime.UtcNow.AddDays(-1), finished = DateTime.UtcNow.AddDays(1) };
            Answer(Message.Build(Model.Clans.LOAD_PLAYER_CLAN, clan));
            Assert.NotNull(clans.clan);
            return Place<ClanChallengeWidget>("ClanChallenge", w => w.gameObject.AddComponent<PanelStack>());
        }

        // With its free battles used up and too few gems, the boss fight is refused: the
        // fight button gives way to pay-to-fight, which asks the lobby for nothing.
        [Fact]
        public void ClanBossFightIsRefusedWithoutTicketsOrGems()
        {
            using (var session = new LobbySession())
            {
                DynamicPanelsController panels;
                var widget = ClanBossWidget(session, 0, out panels);
                Assert.False(widget.fightButton.gameObject.activeSelf);
                Assert.True(widget.payToFightButton.gameObject.activeSelf);

                widget.PayToFight();

                Assert.True(panels.panelNoGems.activeSelf);
                LobbySession.RunUntil(() => false, 5);
                Assert.DoesNotContain(session.Lobby.Received, m => m.Type == "ClanQuestStart");
                Assert.NotEqual(Common.EGameMode.ClanBoss, GameManager.NextGameMode);
            }
        }

        // A paid boss fight that the lobby refuses leaves pay-to-fight usable.
        [Fact]
        public void APaidBossFightTheLobbyRefusesLeavesPayToFightUsable()
        {
            using (var session = new LobbySession())
            {
                DynamicPanelsController panels;
                var widget = ClanBossWidget(session, 1000, out panels);
                LobbySession.RunUntil(() => false, 30);
                Assert.True(widget.payToFightButton.isEnabled);

                widget.PayToFight();
                Assert.NotNull(session.Request("ClanQuestStart"));
                Answer(Message.Create("ClanQuestStart", (int)Model.Clans.QuestRequestResult.InternalError));
                LobbySession.RunUntil(() => false, 60);

                Assert.True(widget.payToFightButton.isEnabled);
            }
        }

        // The fight button of the map's current level, once the lobby has flushed the
        // profile, starts a local battle in CampaignMode for that level.
        [Fact]
        public void CampaignFightButtonStartsALocalCampaignBattleForItsLevel()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                Assert.Equal(1, Model.Campaign.getCurrentMission(data));
                var holder = Blank("PVEmission1");
                var slot = Place("CampaignSlot", holder.transform, 2, go => Place("buttonFight", go.GetComponent<CampaignSlotTeam>().status[1].transform, 0, null, typeof(UIButton)), typeof(CampaignSlotTeam)).GetComponent<CampaignSlotTeam>();
                slot.num = 1;

                slot.FightButton();
                Assert.NotNull(session.Request("ProfileFlush"));
                Answer(Message.Create("ProfileFlush"));

                Assert.True(LobbySession.RunUntil(() => GameManager.Instance && GameManager.Instance.GetSimulation() != null, 400));
                var simulation = GameManager.Instance.GetSimulation();
                Assert.Equal(Common.EGameMode.Campaign, simulation.GameMode);
                Assert.Equal(1, PhotonGameClient.BattleConfig.campaignBattle);
            }
        }

        /// <summary>
        /// Ranked battles of two bots from Content/, each ended by the Blue invoker's fall and scored
        /// for the player on Red as the game mode scores a winner.
        /// </summary>
        static void WinBattles(PlayerProfileData data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var mode = Common.GameModeFactory.Create(Common.EGameMode.Ranked);
                Messages.GameStartInfo info;
                var simulation = BattleTests.Create(mode, BattleTests.TwoBots(mode), 5, out info);
                var red = simulation.GetObjectsByType(Common.GameObjectType.Invoker, Common.PlayerTeam.Red).First();
                var blue = simulation.GetObjectsByType(Common.GameObjectType.Invoker, Common.PlayerTeam.Blue).First();
                Common.GameUtils.AttackUnit(new Common.AttackContext(red, blue, simulation, Common.ContentParser.ParseHitParams(Common.Parameter.Split("damage:5000")), null), true);
                simulation.Step();
                Assert.True(simulation.Finished());
                mode.UpdateWinnerProfile(data, Content.Parser, simulation, Common.PlayerTeam.Red);
            }
        }

        // ---- the profile ----

        static ServiceMessages.Unit Owned(PlayerProfileData data, string name)
        {
            var unit = data.units.FirstOrDefault(u => u.name == name);
            if (unit == null)
                data.units.Add(unit = new ServiceMessages.Unit { name = name });
            return unit;
        }
    }
}
