using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using Model;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Unit = Model.Unit;
using SlotBoxes = Model.SlotBoxes;

namespace Game.Tests
{
    /// <summary>
    /// The rules the client applies to its own profile while it sends the same request to the
    /// lobby (Model/*.cs), called as the screens call them, on a player's profile and the content
    /// of Content/metagamecontent.tsv.
    /// </summary>
    public class ModelTests : IDisposable
    {
        readonly MetaContentParser content = MetaContentParser.Create();
        readonly PlayerProfileData profile;

        public ModelTests()
        {
            EngineLoop.Reset();
            profile = NewProfile(content);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>A player at rank 15 with 100 gems: four heroes unlocked, Colossus still locked.</summary>
        static PlayerProfileData NewProfile(MetaContentParser content)
        {
            var p = new PlayerProfileData { gems = 100 };
            p.pub = new PublicProfile { id = "player-1", username = "Tester", rank = 15 };
            foreach (var name in new[] { "Leader", "Swordsman", "Guardian", "Shaman" })
                p.units.Add(new ServiceMessages.Unit { name = name, level = 1, power_level = 1 });
            p.units.Add(new ServiceMessages.Unit { name = "Colossus", level = 0, power_level = 1 });
            p.totem_units.Add(new ServiceMessages.Unit { name = "Tower", level = 1, power_level = 1 });
            p.totem_units.Add(new ServiceMessages.Unit { name = "Minion", level = 1, power_level = 1 });
            for (int i = 0; i < Model.Army.MAX_ARMIES; i++)
                p.armies.Add(new ServiceMessages.Army { heroes = new List<string> { "Leader", "Swordsman", "Guardian", "Shaman", null } });
            SlotBoxes.Validate(p, content);
            Model.SkullBox.Validate(p, content);
            GemsSubscribe.Validate(p, content);
            Model.ClanShop.Validate(p);
            Campaign.Validate(p, content);
            return p;
        }

        static Message ArmyUpdateMessage(int index, params string[] heroes)
        {
            var update = new ArmyUpdate { index = index, heroes = heroes.ToList() };
            Message message = Message.Create(Model.Army.UPDATE);
            update.Serialize(message);
            return message;
        }

        int Tokens(string id) => profile.tokens.Where(t => t.id == id).Sum(t => t.quantity);

        // The team the edit screen sends is the team the profile holds.
        [Fact]
        public void ArmyUpdateSetsTheEditedTeam()
        {
            Model.Army.OnArmyUpdate(ArmyUpdateMessage(1, "Leader", "Shaman", "Guardian", "Swordsman"), profile, content);

            Assert.Equal(new[] { "Leader", "Shaman", "Guardian", "Swordsman" }, profile.armies[1].heroes);
            Assert.Equal("Swordsman", profile.armies[0].heroes[1]);
        }

        [Theory]
        [InlineData("Leader", "Swordsman", "Swordsman")]   // the same hero twice
        [InlineData("Leader", "Swordsman", "Colossus")]    // a hero still locked
        public void ArmyUpdateRefusesATeamItCannotField(params string[] heroes)
        {
            Model.Army.OnArmyUpdate(ArmyUpdateMessage(0, heroes), profile, content);

            Assert.Equal(new[] { "Leader", "Swordsman", "Guardian", "Shaman", null }, profile.armies[0].heroes);
        }

        // An upgrade paid with the hero's tokens raises its level and grants the cost's xp.
        [Fact]
        public void InstantUpgradePaysTokensAndRaisesTheHero()
        {
            Profile.Add(new ServiceMessages.Token { id = "Swordsman", quantity = 12 }, profile);

            Assert.True(Unit.InstantUpgrade("Swordsman", profile, content));

            Assert.Equal(2, Unit.FindUnit("Swordsman", profile).level);
            Assert.Equal(2, Tokens("Swordsman"));
            Assert.Equal(30, profile.pub.xp);
        }

        [Fact]
        public void InstantUpgradeWithTooFewTokensChangesNothing()
        {
            Profile.Add(new ServiceMessages.Token { id = "Swordsman", quantity = 9 }, profile);

            Assert.False(Unit.InstantUpgrade("Swordsman", profile, content));

            Assert.Equal(1, Unit.FindUnit("Swordsman", profile).level);
            Assert.Equal(9, Tokens("Swordsman"));
            Assert.Equal(0, profile.pub.xp);
        }

        // Two wins complete the mission's stage; the claim pays its reward once.
        [Fact]
        public void QuestProgressCompletesTheStageAndTheClaimPaysOnce()
        {
            var quest = Quests.CreateQuest(content, "q_win", profile, new System.Random(1));
            quest.timestamp = Quests.Now();
            profile.quests.Add(quest);
            var win = new TriggerContext { trigger = "win", value = 1 };

            Quests.OnTrigger(Common.EGameMode.Ranked, profile, content, win);
            Assert.False(Quests.CanClaim(profile, content, 0));
            Quests.OnTrigger(Common.EGameMode.Ranked, profile, content, win);
            Assert.True(Quests.isClaimable(profile, content, 0));

            Quests.Claim(profile, content, 0, Quests.Now());
            Quests.Claim(profile, content, 0, Quests.Now());

            Assert.Equal(125, profile.gems);
            Assert.True(profile.quests[0].locked);
        }

        // Passing a mission when the content has no other for its slot leaves the slot empty.
        [Fact]
        public void PassingWithNoOtherMissionLeftEmptiesTheSlot()
        {
            foreach (var id in new[] { "q_win", "q_win_again" })
                profile.quests.Add(Quests.CreateQuest(content, id, profile, new System.Random(1)));

            Quests.Pass(profile, content, 0, Quests.Now());

            Assert.Null(profile.quests[0]);
        }

        // A mission's usage-weighted hero is mostly the one the player has left out of battles.
        [Fact]
        public void AUsageWeightedMissionHeroIsMostlyTheLeastUsedOne()
        {
            profile.numBattles = 10;
            foreach (var unit in profile.units.Concat(profile.totem_units))
                unit.times_used = unit.name == "Shaman" ? 0 : 9;
            var random = new System.Random(1);

            int shaman = Enumerable.Range(0, 200).Count(i => QuestParameters.Create(QuestParameters.Type.UnitWeightedByUsage, content, profile, random).value == "Shaman");

            Assert.True(shaman > 100, shaman + " of 200");
        }

        // The achievement fills up to its goal and pays once when claimed.
        [Fact]
        public void AchievementCompletesAtItsGoalAndPaysOnce()
        {
            Achievements.FillNew(profile, content);
            int index = profile.achievements.FindIndex(a => a.id == "a_win");
            var win = new TriggerContext { trigger = "win", value = 1 };

            for (int i = 0; i < 3; i++)
                Achievements.OnTrigger(Common.EGameMode.Ranked, profile, content, win);
            Assert.Equal(2, profile.achievements[index].value);
            Assert.True(Achievements.CanClaim(profile, content, index));

            Achievements.Claim(profile, content, index);
            Achievements.Claim(profile, content, index);

            Assert.Equal(140, profile.gems);
        }

        // A reward's xp crosses a level; claiming pays that level's reward and clears the flag.
        [Fact]
        public void XpRewardLevelsUpAndTheClaimPaysTheLevelReward()
        {
            profile.pub.xp = 90;

            Profile.Reward(content.bundles[content.Globals.GetString("BATTLE_WIN_REWARD")], profile, content);
            Assert.Equal(2, Profile.GetLevel(profile, content));
            Assert.True(profile.xp_level_up);

            Profile.ClaimLevelUpReward(profile, content);
            Profile.ClaimLevelUpReward(profile, content);

            Assert.False(profile.xp_level_up);
            Assert.Equal(100 + 10 + 50, profile.gems);
        }

        // Two level-ups gained before a claim stay pending, and each claim pays its own level's reward.
        [Fact]
        public void TwoLevelUpsBeforeAClaimPayEachLevelsReward()
        {
            profile.pub.xp = 90;

            Profile.AddXP(20, profile, content);
            Profile.AddXP(200, profile, content);
            Assert.Equal(3, Profile.GetLevel(profile, content));
            Assert.Equal(2, profile.xp_level_up_nlevels);

            Profile.ClaimLevelUpReward(profile, content);
            Assert.Equal(100 + 50, profile.gems);
            Profile.ClaimLevelUpReward(profile, content);
            Assert.False(profile.xp_level_up);
        }

        // A victory chest counts down; paying the rest in gems queues its box and frees the slot.
        [Fact]
        public void VictoryChestPaidOpenQueuesItsBoxAndFreesTheSlot()
        {
            var now = DateTime.UtcNow;
            var box = SlotBoxes.AddNewBox(profile.slot_boxes, content);
            SlotBoxes.StartCountingDown(profile.slot_boxes, content, now, box.id);
            Assert.False(SlotBoxes.CanClaim(profile, now, box.id));

            SlotBoxes.PayToUnlock(profile, content, now, box.id);

            Assert.Equal(100 - 61, profile.gems);
            Assert.Equal(new[] { "basic_box" }, profile.gachas.Select(g => g.type));
            Assert.Equal(SlotBoxes.EMPTY, box.id);
        }

        [Fact]
        public void VictoryChestPayWithTooFewGemsChangesNothing()
        {
            profile.gems = 60;
            var box = SlotBoxes.AddNewBox(profile.slot_boxes, content);
            int id = box.id;

            SlotBoxes.PayToUnlock(profile, content, DateTime.UtcNow, id);

            Assert.Equal(60, profile.gems);
            Assert.Empty(profile.gachas);
            Assert.Equal(id, box.id);
        }

        // A full skull box pays its reward, at most SKULL_BOXES_PER_DAY times a day.
        [Fact]
        public void SkullBoxPaysWhenFullUpToTheDailyLimit()
        {
            for (int i = 0; i < 3; i++)
            {
                profile.skull_box.skulls = 30;
                bool collected = Model.SkullBox.CollectBox(profile, content, profile.skull_box);
                Assert.Equal(i < 2, collected);
            }

            Assert.Equal(100 + 2 * 30, profile.gems);
            Assert.Equal(2, profile.skull_box.box_collected);
        }

        // The box leaves the queue and its rewards reach the profile.
        [Fact]
        public void GachaThrowOpensTheQueuedBoxIntoTheProfile()
        {
            Profile.Add(new ServiceMessages.Gacha { type = "basic_box" }, profile);

            var answer = Model.Gacha.OnGachaThrow(3, content, profile, new System.Random(7));

            Assert.Empty(profile.gachas);
            Assert.Equal(10, answer.rewards.Sum(b => b.gems));
            Assert.Equal(110, profile.gems);
        }

        // A box bought in the shop costs its gems and joins the queue.
        [Fact]
        public void ShopBoxPurchaseSpendsGemsAndQueuesTheBox()
        {
            Assert.True(Model.Gacha.Purchase("shop_basic", profile, content));

            Assert.Equal(50, profile.gems);
            Assert.Equal(new[] { "basic_box" }, profile.gachas.Select(g => g.type));
        }

        [Fact]
        public void ShopBoxPurchaseWithoutTheGemsOrOfAnUnknownItemGivesNothing()
        {
            profile.gems = 49;

            Model.Gacha.Purchase("shop_basic", profile, content);
            Assert.Throws<KeyNotFoundException>(() => Model.Gacha.Purchase("no_such_item", profile, content));

            Assert.Equal(49, profile.gems);
            Assert.Empty(profile.gachas);
        }

        // An offer bought with gems gives an unlocked hero its tokens and leaves a delivery to show.
        [Fact]
        public void ShopOfferBoughtByGemsDeliversTheHeroTokens()
        {
            profile.shopOffers = new ShopOffersList();
            profile.shopOffers.offer.Add(new ServiceMessages.ShopOffers { offer_id = "offer_1", product_id = "offer_hero", hero = "Shaman" });

            Model.ShopOffers.BuyByGems(profile, content, "offer_1");

            Assert.Equal(50, profile.gems);
            Assert.Equal(10, Tokens("Shaman"));
            Assert.True(Model.ShopOffers.IsBought(profile, "offer_1") && Model.ShopOffers.IsValidated(profile, "offer_1"));
            Assert.Equal("Shaman", profile.shop_delivery.tokens.Single().id);
            Model.Shop.ShopDelivered(profile);
            Assert.Null(profile.shop_delivery);
        }

        // A subscription pays its SKU's gems once per delivery interval and can't be bought twice.
        [Fact]
        public void GemSubscriptionDeliversOncePerInterval()
        {
            Assert.True(GemsSubscribe.Subscribe(profile, content, "sku_gems_sub"));
            Assert.False(GemsSubscribe.Subscribe(profile, content, "sku_gems_sub"));

            var now = DateTime.UtcNow.AddSeconds(1);
            GemsSubscribe.Collect(profile, content, now);
            GemsSubscribe.Collect(profile, content, now);
            GemsSubscribe.Collect(profile, content, now.AddDays(1));

            Assert.Equal(100 + 2 * 30, profile.gems);
            Assert.Equal(1, profile.gems_subscription.subscribed_times);
        }

        // A gift leaves the sender's tokens; a gift larger than what is held is not sent.
        [Fact]
        public void FriendGiftTakesTheTokensOnlyWhenHeld()
        {
            Profile.Add(new ServiceMessages.Token { id = "Shaman", quantity = 10 }, profile);

            Model.Gifts.SendGift(profile, content, "Shaman", 4);
            Model.Gifts.SendGift(profile, content, "Shaman", 7);

            Assert.Equal(6, Tokens("Shaman"));
        }

        // Clan coins buy an owned hero's tokens, and the next price doubles.
        [Fact]
        public void ClanShopBuysTokensWithClanCoins()
        {
            profile.clanCoins.Single(c => c.type == "coinCommon").value = 25;
            var shop = new ServiceMessages.ClanShop { slot_common = "Swordsman" };

            Assert.True(Model.ClanShop.BuyItem(content, profile, shop, Model.ClanShop.SlotType.COMMON, out Bundle price, out Bundle reward));

            Assert.Equal(15, profile.clanCoins.Single(c => c.type == "coinCommon").value);
            Assert.Equal(5, Tokens("Swordsman"));
            Assert.Equal(20, Model.ClanShop.GetPrice(content, profile, shop, Model.ClanShop.SlotType.COMMON).clanCoins.Single().value);
        }

        [Fact]
        public void ClanShopWithTooFewCoinsRefusesTheBuy()
        {
            profile.clanCoins.Single(c => c.type == "coinCommon").value = 9;
            var shop = new ServiceMessages.ClanShop { slot_common = "Swordsman" };

            Assert.False(Model.ClanShop.BuyItem(content, profile, shop, Model.ClanShop.SlotType.COMMON, out Bundle price, out Bundle reward));

            Assert.Equal(9, profile.clanCoins.Single(c => c.type == "coinCommon").value);
            Assert.Equal(0, Tokens("Swordsman"));
        }

        // The elo a season ends with sets the rank, and that rank's season reward is paid.
        [Fact]
        public void RankFollowsEloAndTheSeasonPaysTheRankReward()
        {
            profile.pub.elo = 1300;
            Model.Rank.Validate(profile, content);
            Assert.Equal(14, profile.pub.rank);

            profile.last_season_rank = profile.pub.rank;
            Model.Season.ClaimReward(profile, content);

            Assert.Equal(300, profile.gems);
        }

        // Both semi-finals decided make the final and the third-place battle ready.
        [Fact]
        public void TournamentResultsOpenTheFinalAndThirdPlace()
        {
            var tournament = Model.Tournament.InitTournament(content);
            for (int i = 0; i < Model.Tournament.GetNumPlayers(content); i++)
                tournament.players.Add(new TournamentPlayer { id = "p" + i });
            Model.Tournament.CreateBattles(tournament, content);
            Assert.Throws<Exception>(() => Model.Tournament.OnBattleResult(tournament, Model.Tournament.GetBattleIndexForFinals(), true));

            Model.Tournament.OnBattleResult(tournament, 2, true);
            Assert.Equal(Model.Tournament.BattleState.NOT_READY, tournament.battles[1].state);
            Model.Tournament.OnBattleResult(tournament, 3, false);

            Assert.Equal(Model.Tournament.BattleState.READY, tournament.battles[Model.Tournament.GetBattleIndexForFinals()].state);
            Assert.Equal(Model.Tournament.BattleState.READY, tournament.battles[Model.Tournament.GetBattleIndexForThirdPlace()].state);
        }

        // A won campaign fight completes, unlocks its hero, earns a chest and opens the next fight.
        [Fact]
        public void CampaignFightWonUnlocksItsHeroAndEarnsAChest()
        {
            Assert.Equal(1, Campaign.getCurrentMission(profile));

            Campaign.Fight("1", profile, content);
            Campaign.Fight("99", profile, content);

            Assert.Equal(Campaign.Status.Completed, profile.campaignBattles[1].status);
            Assert.True(Unit.IsUnitUnlocked("Colossus", profile));
            Assert.Equal(1, SlotBoxes.NumUsedSlots(profile.slot_boxes));
        }

        // A battle left within RECONNECTION_WINDOW is rejoined when GameFlow comes back;
        // an older one is dropped and the menu loads.
        [Theory]
        [InlineData(5, true)]
        [InlineData(600, false)]
        public void GameFlowRejoinsABattleOnlyWithinTheReconnectWindow(int secondsAgo, bool rejoins)
        {
            using (var session = new LobbySession())
            {
                session.Profile.currentBattle = new CurrentBattle
                {
                    battleStart = DateTime.UtcNow.AddSeconds(-secondsAgo),
                    matchmakingResponse = new Messages.MatchMakingResponse { roomId = "room-7", teamId = "1", config = new BattleConfig() },
                };
                int before = session.Lobby.Received.Count;
                SceneManager.LoadScene("GameFlow");
                Assert.True(LobbySession.RunUntil(() => SceneManager.GetActiveScene().name == "GameFlow"));
                LobbySession.RunUntil(() => session.Lobby.Received.Skip(before).Any(m => m.Type == "ProfileFlush") || SceneManager.GetActiveScene().name == "Main_Menu");

                Assert.Equal(rejoins, session.Lobby.Received.Skip(before).Any(m => m.Type == "ProfileFlush"));
                Assert.Equal(rejoins, PhotonGameClient.AddReconnect);
            }
        }
    }
}
