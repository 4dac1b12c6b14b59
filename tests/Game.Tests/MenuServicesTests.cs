using System;
using System.Linq;
using Common;
using Lanes;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using VoxelBusters.NativePlugins;
using Xunit;
using static Game.Tests.SceneObjects;
using GameObject = UnityEngine.GameObject;

namespace Game.Tests
{
    /// <summary>
    /// The battle result screen, the clan box and quest rewards, analytics and error reporting,
    /// sharing, arena training and the co-op lobby, run against the lobby stand-in.
    /// </summary>
    public class MenuServicesTests : IDisposable
    {
        public MenuServicesTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        // ---- battle result screen ----

        // A campaign fight won (the debug panel's Win kills the enemy invoker): the result screen
        // the battle scene then shows names the player as the winner, adds the campaign's reward
        // panel and shows the victory chest the win earns.
        [Fact]
        public void TheResultScreenOfAWonCampaignFightShowsTheWinAndTheChestItEarned()
        {
            using (var session = new LobbySession())
            {
                var holder = new GameObject("PVEmission1");
                var slot = Place("CampaignSlot", holder.transform, 2, go => Place("buttonFight", go.GetComponent<CampaignSlotTeam>().status[1].transform, 0, null, typeof(UIButton)), typeof(CampaignSlotTeam)).GetComponent<CampaignSlotTeam>();
                slot.num = 1;
                slot.FightButton();
                Assert.NotNull(session.Request("ProfileFlush"));
                Answer(Message.Create("ProfileFlush"));
                Assert.True(LobbySession.RunUntil(() => GameManager.Instance && GameManager.Instance.GetSimulation() != null && GameManager.Instance.GetSimulation().GetFrame() > 0, 400));
                SROptions.Current.WinMatch();
                Assert.True(LobbySession.RunUntil(() => GameManager.Instance.IsFinished, 400));

                var data = Place<DataProvider>("panel - result", d => { d.player = new DataProvider.Player(); d.enemy = new DataProvider.Player(); });
                var rewards = Place<AddRewardWidget>("rewards");
                var chest = Place<ResultBoxReward>("box reward");
                Assert.True(LobbySession.RunUntil(() => data.player.name != null && chest.sprite.gameObject.activeSelf, 50));

                Assert.True(data.ShowResultVictory);
                Assert.False(data.ShowResultLose || data.ShowResultDraw);
                Assert.Equal(session.Profile.pub.username, data.PlayerName);
                Assert.True(data.ModeHasRewards);
                Assert.Equal(rewards.campaign.name + "(Clone)", rewards.transform.Cast<Transform>().Last().name);
                Assert.Equal("box_basic", chest.sprite.spriteName);
                Assert.False(chest.slotBoxesFull.activeSelf);
            }
        }

        // ---- clan box and quest rewards ----

        // The clan's last box, finished with the player's skulls in it, is claimed from the clan
        // screen: the claim goes to the lobby once, and the reward the lobby answers with is added
        // to the profile.
        [Fact]
        public void ClaimingTheClanBoxSendsTheClaimAndTheAnsweredRewardReachesTheProfile()
        {
            using (var session = new LobbySession())
            {
                DateTime now = DateTime.UtcNow;
                session.Profile.pub.clan = new PlayerClan { id = "clan-7", name = "Wolves" };
                session.Profile.clanJoinDate = now.AddDays(-30);
                session.Profile.gems = 5;
                Place<ClanManager>(depth: -1);
                Assert.Equal("clan-7", session.Request("ClanLoadPlayer").GetString(0));
                var clan = new Clan
                {
                    info = new ClanInfo { id = "clan-7", name = "Wolves", banner = "1-2-3", access = Model.Clans.Access.PUBLIC, maxCapacity = 20, currentCapacity = 1 },
                    members = { session.Profile.pub },
                    admin = session.Profile.pub.id,
                    prevClanBox = new ClanBox { skulls = 25, started = now.AddDays(-8), finished = now.AddDays(-1), contribution = { new ClanBoxContribution { userId = session.Profile.pub.id, contribution = 25 } } },
                    clanBox = new ClanBox { started = now.AddHours(1), finished = now.AddDays(7) },
                };
                Answer(Message.Build("ClanLoadPlayer", clan));
                var box = Place<SlotClanBox>("Clan box");
                Assert.True(box.panelClaim.activeSelf);
                Assert.True(box.buttonClaimBox.isEnabled);

                box.OnClaimBoxClick();
                box.OnClaimBoxClick();
                Assert.NotNull(session.Request("ClanClaimBoxReward"));
                Assert.Single(session.Lobby.Received, m => m.Type == "ClanClaimBoxReward");
                Assert.False(box.buttonClaimBox.isEnabled);
                Answer(Message.Build("ClanClaimBoxReward", new Bundle { id = "clanbox3", gems = 30 }));

                Assert.Equal(35, session.Profile.gems);
                Assert.InRange(session.Profile.clanBoxLastClaim, now.AddMinutes(-1), now.AddMinutes(1));
            }
        }

        // The clan screen is open when the clan comes, its last boss quest finished since the
        // player's last check with a reward event: the rewards panel claims it, and the clan coins
        // of boss1's reward bundle that the lobby answers with arrive once (a second answer finds no
        // claim waiting).
        [Fact]
        public void ABossQuestFinishedSinceTheLastCheckIsClaimedFromTheClanScreenAndItsCoinsArriveOnce()
        {
            using (var session = new LobbySession())
            {
                DateTime ended = DateTime.UtcNow.AddHours(-1);
                session.Profile.pub.clan = new PlayerClan { id = "clan-7", name = "Wolves" };
                Place<ClanManager>(depth: -1);
                var coin = Prefab("ClanCoin", typeof(ShopItemInfo), typeof(TweenAlpha), typeof(TweenScale));
                var rewards = Place<ClanRewardsGrid>("Rewards", g => { g.coins_prefab = coin; g.gameObject.AddComponent<PanelClanRewards>(); });
                Place<PanelClanManager>(depth: 0, setup: p => { p.panelRewards = rewards.gameObject; p.hideClanNotifications = new ClanNotification[0]; });
                Assert.Equal("clan-7", session.Request("ClanLoadPlayer").GetString(0));
                var clan = new Clan
                {
                    info = new ClanInfo { id = "clan-7", name = "Wolves", access = Model.Clans.Access.PUBLIC, maxCapacity = 20, currentCapacity = 1 },
                    members = { session.Profile.pub },
                    admin = session.Profile.pub.id,
                    prevClanQuest = new ClanQuestProgress { id = "boss1", started = ended.AddDays(-5), finished = ended, lastUpdated = ended, rewardEvents = { new ClanQuestRewardEvent { id = "boss1", timestamp = ended } } },
                    clanQuest = new ClanQuestProgress { id = "boss1", started = ended.AddDays(2), finished = ended.AddDays(7) },
                };
                Answer(Message.Build("ClanLoadPlayer", clan));
                Assert.NotNull(session.Request("ClanClaimQuestReward"));

                ClanCoins won = Content.Parser.bundles[Content.BossFights["boss1"].bossReward].clanCoins[0];
                int before = session.Profile.clanCoins.Single(c => c.type == won.type).value;
                Answer(Message.Build("ClanClaimQuestReward", new Bundle { clanCoins = { won } }));
                Answer(Message.Build("ClanClaimQuestReward", new Bundle { clanCoins = { won } }));

                Assert.True(rewards.gameObject.activeSelf);
                Assert.Equal(won.type, rewards.grid.transform.Cast<Transform>().Single().name);
                Assert.Equal(before + won.value, session.Profile.clanCoins.Single(c => c.type == won.type).value);
            }
        }

        // ---- analytics and error reporting ----

        // A loaded profile starts the crash reporter under the player's id and a tracking session:
        // the analytics SDKs the content turns on start under the player's id and each receives the
        // session start, and later events such as a button's click; the country look-up goes to the
        // host's stand-in, never outside.
        [Fact]
        public void ALoadedProfileStartsCrashReportingAndTheSessionStartReachesEachAnalyticsSdk()
        {
            using (var session = new LobbySession())
            {
                Place<UnityCrashReport>(depth: -1);
                LobbySession.RunUntil(() => false, 2);
                PlayerProfile.Instance.Refresh();
                Assert.NotNull(session.Request("ProfileRefresh"));
                var loaded = Message.Create("ProfileLoaded");
                session.Profile.Serialize(loaded);
                Answer(loaded);
                Assert.True(LobbySession.RunUntil(() => UnityEngine.CrashLog.CrashReporting.userId == session.Profile.pub.id));

                Assert.True(LobbySession.RunUntil(() => DeltaDNA.DDNA.Instance.Events.Count > 0));
                Assert.Equal(1, TrackingClient.instance.SessionCount);
                Assert.Equal(session.Profile.pub.id, DeltaDNA.DDNA.Instance.UserID);
                Assert.Equal(session.Profile.pub.id, AppsFlyer.CustomerUserID);
                var start = DeltaDNA.DDNA.Instance.Events.OfType<DeltaDNA.GameEvent>().Single(e => e.Name == "startSession");
                Assert.Equal(session.Profile.gems, start.parameters.GetParam("currencyGems"));
                Assert.Single(AppsFlyer.Events, e => e.Key == "af_login");
                var unity = UnityEngine.Analytics.Analytics.Events.Single(e => e.Key == "start_session");
                Assert.Equal(session.Profile.gems.ToString(), unity.Value["currency_gems"]);
                Assert.Equal("android", unity.Value["om_platform"]);

                // A tracked button tapped once tracking has started reaches Unity Analytics too.
                Place<PanelHeaderManager>("PanelHeader", depth: -1);
                Place<MenuButtonController>("Button Clan", b => b.panel = Blank("panel - clan"), -1);
                PanelHeaderManager.instance.openClanPanel();
                Place<TrackingClick>("button - clan shop", b => b.actionId = "clan_shop", -1).SendMessage("OnClick");
                var click = UnityEngine.Analytics.Analytics.Events.Single(e => e.Key == "click_on");
                Assert.Equal("clan_shop", click.Value["action_id"]);
                Assert.Equal("panel - clan", click.Value["current_screen"]);
            }
        }

        // ---- share, invite, rate ----

        // A tap on the share button opens the platform's share sheet with the button's text,
        // localised; on Android closing it leaves the player where they were.
        [Fact]
        public void TheShareButtonOpensTheShareSheetWithItsLocalisedText()
        {
            using (var session = new LobbySession())
            {
                var button = Place<ShareSheetButton>("button - share", b => b.text = "TID_SHARE_INVITE");
                LobbySession.RunUntil(() => false, 2);

                button.SendMessage("OnClick");

                var sheet = Assert.IsType<ShareSheet>(NPBinding.Sharing.LastShown);
                Assert.Equal("Come and fight me in the lanes!", sheet.Text);
                Assert.True(button.icon_android.activeSelf);
                Assert.False(button.icon_ios.activeSelf);
                LobbySession.RunUntil(() => false, 5);
                Assert.Equal("Main_Menu", SceneManager.GetActiveScene().name);
            }
        }

        // On a device with WhatsApp its share button stays, and a tap shares the button's text,
        // localised, through WhatsApp.
        [Fact]
        public void OnADeviceWithWhatsAppItsButtonSharesTheLocalisedText()
        {
            using (var session = new LobbySession())
            {
                NPBinding.Sharing.WhatsAppAvailable = true;
                var button = Place<WhatsAppShareButton>("button - whatsapp", b => b.shareText = "TID_SHARE_INVITE");
                LobbySession.RunUntil(() => false, 2);

                button.SendMessage("OnClick");

                var composer = Assert.IsType<WhatsAppShareComposer>(NPBinding.Sharing.LastShown);
                Assert.Equal("Come and fight me in the lanes!", composer.Text);
            }
        }

        // ---- arena training ----

        // A tap on an arena's card launches a training fight on that arena, against the server's
        // bot in a private room of the player's own, once the lobby has the profile flushed.
        [Fact]
        public void AnArenaCardLaunchesATrainingFightOnItsArenaInAPrivateRoom()
        {
            using (var session = new LobbySession())
            {
                var card = Place<ArenaCardController>("arena card", c => c.arena_id = "castles");
                LobbySession.RunUntil(() => false, 2);

                card.button.SendMessage("OnClick");
                Assert.NotNull(session.Request("ProfileFlush"));
                Answer(Message.Create("ProfileFlush"));

                Assert.True(LobbySession.RunUntil(() => SceneManager.GetActiveScene().name == "Battle_castles"));
                Assert.Equal(EGameMode.ArenaTraining, GameManager.NextGameMode);
                Assert.StartsWith(session.Profile.pub.id + "@", PhotonGameClient.RoomId);
                Assert.Equal("castles", PhotonGameClient.BattleConfig.sceneId);
                Assert.True(LobbySession.RunUntil(() => GameManager.Instance));
                Assert.NotNull(GameManager.Instance.GetComponent<PhotonGameClient>());
            }
        }

        // ---- co-op lobby ----

        // The partner search itself (TeamMateFinderClient.Connect/Cancel) has no body in this code;
        // what the lobby screen does: a partner joining shows their name and ready text, and the
        // chat lists both sides' lines under their names, markup stripped.
        [Fact]
        public void TheCoopLobbyShowsTheJoinedPartnerAndTheirChat()
        {
            using (var session = new LobbySession())
            {
                Place<WarLobby.TeamMateFinderClient>("Team mate finder");
                var coop = Place<CoopManager>("panel - coop");
                coop.OnButtonCoopRandom();
                Assert.True(coop.label_waiting_random.gameObject.activeSelf);

                var join = Message.Create(TeamLobby.TeamLobby.PLAYER_JOIN);
                new PublicProfile { id = "mate-1", username = "Mate" }.Serialize(join);
                coop.PlayerJoin(join);
                coop.PlayerReady();
                coop.ChatMsgReceived("[FF0000]Hi[-] there");
                coop.uiInput.value = "Ready?";
                coop.OnSubmit();

                Assert.False(coop.label_waiting_random.gameObject.activeSelf);
                Assert.True(coop.label_friend_joined.gameObject.activeSelf);
                Assert.Equal("Mate", coop.label_team_mate_username.text);
                Assert.True(coop.label_ready.gameObject.activeSelf);
                Assert.Equal("Mate is ready", coop.label_ready.text);
                Assert.Equal(new[] { "[AAFFFF]Mate: [FFFFFF]Hi there", "[AAFFFF]" + session.Profile.pub.username + ": [FFFFFF]Ready?" }, coop.textList.paragraphs);
                Assert.Equal(string.Empty, coop.uiInput.value);
            }
        }
    }
}
