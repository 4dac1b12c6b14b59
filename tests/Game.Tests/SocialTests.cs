using System;
using System.Linq;
using Lanes;
using ServiceMessages;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneObjects;
using GameObject = UnityEngine.GameObject;

namespace Game.Tests
{
    /// <summary>
    /// The social screens (friends, gifts, clans, clan chat, clan shop, news feed, account linking)
    /// against the lobby stand-in: each screen is created as its scene holds it and tapped through
    /// its own handler; where a job shows a server answer, the test hands it to the client as the
    /// lobby would.
    /// </summary>
    public class SocialTests
    {
        static int Count(LobbySession session, string type)
        {
            return session.Lobby.Received.Count(m => m.Type == type);
        }

        /// <summary>
        /// Answers the three lists FriendsManager asks for with empty lists, so screens placed
        /// later find the lists loaded and empty. Call it only after the FriendsList request has
        /// been seen.
        /// </summary>
        static void EmptyFriendLists()
        {
            foreach (string type in new[] { "FriendsListAnswer", "FriendsListRequestsAnswer", "FriendsListBlockedAnswer" })
                Answer(Message.Build(type, new FriendProfileList()));
        }

        [Fact]
        public void FriendSearchAndAddSendTheRequestsAndAnEmptyCodeOrIdIsRefused()
        {
            using (var session = new LobbySession())
            {
                // With depth -1 no field is filled. Placing the manager wakes it, and waking sends
                // the FriendsList request asserted next.
                Place<FriendsManager>(depth: -1);
                Assert.NotNull(session.Request("FriendsList"));
                EmptyFriendLists();

                // The back-button controller and back button exist before the search panel wakes,
                // because the panel's backButton points at one of them. With depth -1, every
                // reference the panel uses is set by hand in setup, before it wakes.
                Blank<ButtonBackAndroidCtrl>("BackCtrl");
                var back = Blank<UIButton>("Back");
                back.gameObject.AddComponent<ButtonBackAndroid>();
                var search = Place<PanelSearchFriendsManager>(depth: -1, setup: p =>
                {
                    p.grid = Blank<UIGrid>().gameObject;
                    p.rowPrefab = Blank("row");
                    p.labelFriendCode = Blank<UILabel>();
                    p.buttonUsernameSearch = Blank<UIButton>();
                    p.panelSearching = Blank();
                    p.panelResults = Blank();
                    p.panelInvite = Blank();
                    p.backButton = back.gameObject;
                });
                var add = Place<AddFriend>(depth: -1, setup: a => { a.content = Blank("content"); a.labelSent = Blank("sent"); });
                // The condition never holds, so this only lets the client run its given count,
                // long enough for the panels' start-up code to finish before the taps.
                LobbySession.RunUntil(() => false, 3);

                // An empty code keeps the button off and a tap sends nothing; a bot (no id) gets no request.
                search.OnInputSearchChange();
                Assert.False(search.buttonUsernameSearch.isEnabled);
                search.OnButtonSearchClick();
                add.SetFriend("", "battle");
                Assert.False(add.content.activeSelf);
                add.Add();

                // With a code typed, the input-change handler enables the search button. The tap
                // then sends FriendsSearch with that code, and SetFriend with a real id asks
                // FriendsProfile for that player.
                search.labelFriendCode.text = "FRIEND42";
                search.OnInputSearchChange();
                Assert.True(search.buttonUsernameSearch.isEnabled);
                search.OnButtonSearchClick();
                add.SetFriend("player-42", "battle");
                Assert.True(add.content.activeSelf);
                add.Add();

                // Requests are looked up by type, so the order of these checks need not follow the
                // order of sending. The counts of one show that the earlier empty-code tap and the
                // id-less Add sent nothing.
                Assert.Equal("player-42", session.Request("FriendsProfile").GetString(0));
                Assert.Equal("FRIEND42", session.Request("FriendsSearch").GetString(0));
                Assert.Equal("player-42", session.Request("FriendsRequest").GetString(0));
                Assert.Equal(1, Count(session, "FriendsSearch"));
                Assert.Equal(1, Count(session, "FriendsRequest"));
                // A sent request shows the sent label and hides the add content.
                Assert.True(add.labelSent.activeSelf);
                Assert.False(add.content.activeSelf);
            }
        }

        // The friends panel as its scene holds it, its rows copied from one row prefab, and the
        // friends screen's controller that shows it.
        static PanelFriendsManager FriendsPanel()
        {
            // Depth 0 gives GameObject and Transform fields blank objects, while every component
            // field is set here by hand before the panel wakes.
            var friends = Place<PanelFriendsManager>(depth: 0, setup: p =>
            {
                // Prefab keeps the row asleep under an inactive holder, so the prefab itself never
                // runs as a row; the panel's rows are copies of it.
                p.rowPrefab = Prefab("row", typeof(FriendSlot), typeof(UIDragScrollView));
                p.grid_request = Blank<UIGrid>().gameObject;
                p.grid_friends = Blank<UIGrid>().gameObject;
                p.grid_blocked = Blank<UIGrid>().gameObject;
                p.scrollView = Blank<UIScrollView>();
                p.table = Blank<UITable>();
                p.buttonGiftRequest = Blank<UIButton>();
                p.iconGiftRequest = Blank<UISprite>();
                p.labelGiftRequest = Blank<UILabel>();
                p.labelGiftTimer = Blank<UILabel>();
                // The gifts-collect panel is placed with depth -1, so its one needed reference,
                // the grid, is filled by its own setup.
                p.panelGiftsCollect = Place<PanelGiftsReceived>(depth: -1, setup: g => g.grid = Blank<UIGrid>()).gameObject;
            });
            // The controller comes after the panel because its panelFriends must point at the
            // panel already built.
            Place<FriendsController>(depth: -1, setup: c =>
            {
                c.panelFriends = friends.gameObject;
                c.panelSearch = Blank(); c.panelHelp = Blank();
                c.friendsBtn = Blank<UIToggle>(); c.searchBtn = Blank<UIToggle>();
            });
            return friends;
        }

        [Fact]
        public void AGiftRequestSendsTheTokenAndSetsThePlayersGiftRecord()
        {
            using (var session = new LobbySession())
            {
                Place<FriendsManager>(depth: -1);
                Assert.NotNull(session.Request("FriendsList"));
                EmptyFriendLists();

                var friends = FriendsPanel();
                // Waking the friends panel asks GiftsStatus. The answer names the player's own id
                // and leaves every other field at its default, so no earlier gift request stands
                // in the way.
                Assert.NotNull(session.Request("GiftsStatus"));
                Answer(Message.Build("GiftsStatusAnswer", new GiftStatus { user_id = session.Profile.pub.id }));

                var token = Place<GiftToken>(depth: -1, setup: t => { t.labelValue = Blank<UILabel>(); t.iconToken = Blank<UISprite>(); });
                token.LoadTokenGift("Swordsman", 5);
                // The click goes through SendMessage("OnClick"), the way the UI would deliver it,
                // so the token's own click handler runs.
                token.gameObject.SendMessage("OnClick");

                Assert.Equal("Swordsman", session.Request("GiftsRequest").GetString(0));
                // The panel takes the hero's name with "_token2d" as the sprite, shows 0 out of
                // the most tokens Model.Gifts allows this profile to request for that hero, and
                // hides the request button.
                Assert.Equal("Swordsman_token2d", friends.iconGiftRequest.spriteName);
                Assert.Equal("0/" + Model.Gifts.MaxTokensToRequest(Content.Parser, session.Profile, "Swordsman").quantity, friends.labelGiftRequest.text);
                Assert.False(friends.buttonGiftRequest.gameObject.activeSelf);
            }
        }

        // A friend's profile change that arrives while the friends panel lists no friends is taken
        // without an error.
        [Fact]
        public void AFriendsProfileChangeWithNoFriendsListedIsTaken()
        {
            using (var session = new LobbySession())
            {
                Place<FriendsManager>(depth: -1);
                Assert.NotNull(session.Request("FriendsList"));
                EmptyFriendLists();
                FriendsPanel();
                Assert.NotNull(session.Request("GiftsStatus"));

                // A message of this type with the profile serialized into it has the shape the
                // lobby sends when a friend's profile changes.
                var changed = Message.Create("FriendsProfileChanged");
                new PublicProfile { id = "player-42", username = "Ann" }.Serialize(changed);
                Answer(changed);

                // The manager keeps the last changed profile in UpdatedProfile, even with no
                // friend rows listed to update.
                Assert.Equal("player-42", FriendsManager.Instance.UpdatedProfile.id);
            }
        }

        // Friend requests listed from one row prefab: each copied row's accept button accepts its own player.
        [Fact]
        public void EachFriendRequestRowCopiedFromThePrefabAcceptsItsOwnPlayer()
        {
            using (var session = new LobbySession())
            {
                Place<FriendsManager>(depth: -1);
                Assert.NotNull(session.Request("FriendsList"));
                Answer(Message.Build("FriendsListAnswer", new FriendProfileList()));
                // Two pending requests, so the panel will have two request rows.
                Answer(Message.Build("FriendsListRequestsAnswer", new FriendProfileList { profiles = { new FriendProfile { id = "player-1" }, new FriendProfile { id = "player-2" } } }));
                Answer(Message.Build("FriendsListBlockedAnswer", new FriendProfileList()));

                // The panel is built after the lists are answered, so its rows come from loaded
                // data. It then asks FriendsListProfiles for the listed players' public profiles.
                var friends = FriendsPanel();
                Assert.NotNull(session.Request("FriendsListProfiles"));
                var profiles = Message.Create("FriendsListProfiles");
                new PublicProfileList { profiles = { new PublicProfile { id = "player-1", username = "One" }, new PublicProfile { id = "player-2", username = "Two" } } }.Serialize(profiles);
                Answer(profiles);
                // Passing true includes inactive rows, so the check does not depend on which rows
                // the panel has shown yet.
                FriendSlot[] rows = friends.grid_request.GetComponentsInChildren<FriendSlot>(true);
                Assert.Equal(new[] { "player-1", "player-2" }, rows.Select(r => r.profile.id));

                // The second row is clicked first. With player-2 expected before player-1, a row
                // that held the first or last profile instead of its own would show up as the
                // wrong order.
                rows[1].ButtonAcceptFriend.SendMessage("OnClick");
                // The accept goes out on a later frame, so the test waits for it, up to a budget
                // of 400.
                Assert.True(LobbySession.RunUntil(() => Count(session, "FriendsAcceptRequest") > 0, 400));
                rows[0].ButtonAcceptFriend.SendMessage("OnClick");
                Assert.True(LobbySession.RunUntil(() => Count(session, "FriendsAcceptRequest") > 1, 400));
                // Extra frames let any further, unwanted accept arrive before the sent ids are
                // checked.
                LobbySession.RunUntil(() => false, 20);

                Assert.Equal(new[] { "player-2", "player-1" }, session.Lobby.Received.Where(m => m.Type == "FriendsAcceptRequest").Select(m => m.GetString(0)));
            }
        }

        // The player's clan as the lobby sends it: one member (the player, admin), open, room for more,
        // and the week's clan shop the server rolls from the content's table.
        static Clan ClanOf(LobbySession session, string id)
        {
            // The clan is PUBLIC with 1 of 20 places taken, and the player is both its only member
            // and its admin.
            var clan = new Clan
            {
                info = new ClanInfo { id = id, name = "Wolves", banner = "1-2-3", access = Model.Clans.Access.PUBLIC, maxCapacity = 20, currentCapacity = 1 },
                members = { session.Profile.pub },
                admin = session.Profile.pub.id,
            };
            // ShopOffers rolls the clan's shop from the content into the clan; the assert stops
            // the test early if the roll reports failure.
            Assert.True(Model.ClanShop.ShopOffers(Content.Parser, clan));
            return clan;
        }

        [Fact]
        public void JoiningAClanFromTheSearchListSendsTheJoinAndTheClanScreenOpensOnTheAnswer()
        {
            using (var session = new LobbySession())
            {
                Place<ClanManager>(depth: -1);
                // The profile names no clan here, so the test only waits for the manager to report
                // its clan as loaded.
                LobbySession.RunUntil(() => ClanManager.Instance.clan_loaded);
                var clanScreen = Place<PanelClanManager>(depth: -1, setup: p =>
                {
                    p.panelNoClan = Blank(); p.panelClan = Blank(); p.panelInviteFriendsToClan = Blank(); p.panelRewards = Blank();
                    p.panelLevelUp = Blank(); p.panelQuestInfo = Blank(); p.panelQuestStarted = Blank(); p.panelQuestFinished = Blank();
                    p.panelClanShop = Blank();
                    // An empty array gives the panel no clan notifications to hide.
                    p.hideClanNotifications = new ClanNotification[0];
                });
                // Without a clan the panel shows its no-clan view.
                Assert.True(clanScreen.panelNoClan.activeSelf);

                var slotPrefab = Blank("SlotClan");
                var slot = slotPrefab.AddComponent<SlotClan>();
                slot.clanBanner = slotPrefab.AddComponent<ClanBanner>();
                slot.clanName = Blank<UILabel>(); slot.members = Blank<UILabel>(); slot.trophies = Blank<UILabel>();
                slot.join = Blank<UIButton>(); slot.request = Blank<UIButton>();
                slot.clanFlag = Blank<CountryFlag>();
                slot.clanFlag.flagIcon = Blank<UISprite>(); slot.clanFlag.countryName = Blank<UILabel>(); slot.clanFlag.countryName_selected = Blank<UILabel>();
                slot.clanFlag.countryNameSide = Blank<UILabel>(); slot.clanFlag.countryNameSide_selected = Blank<UILabel>(); slot.clanFlag.selected = Blank();
                // The parts are parented under the slot prefab. When the grid copies it, each row
                // then gets its own labels and buttons; parts left outside would be shared by
                // every row.
                foreach (Transform t in new[] { slot.clanName.transform, slot.members.transform, slot.trophies.transform, slot.join.transform, slot.request.transform, slot.clanFlag.transform })
                    t.SetParent(slotPrefab.transform);
                var search = Place<ClanSearch>(depth: -1, setup: s =>
                {
                    s.clan_name = Blank<UILabel>(); s.search_button = Blank<UIButton>();
                    s.grid = Blank<GridSearchSuggest>();
                    s.grid.grid = Blank<UIGrid>(); s.grid.slotClan = slotPrefab;
                });

                search.clan_name.text = "Wolves";
                // The name-changed handler runs as the input would call it, before the search tap
                // sends ClanSearch.
                search.nameChanged();
                search.searchClan();
                Assert.Equal("Wolves", session.Request("ClanSearch").GetString(0));
                Clan wolves = ClanOf(session, "clan-7");
                // One clan in the answer gives exactly one row, and that row shows its join
                // button.
                Answer(Message.Build("ClanSearch", new ClanInfoList { clan_info = { wolves.info } }));
                SlotClan row = search.grid.grid.GetComponentsInChildren<SlotClan>(true).Single();
                Assert.Equal("Wolves", row.clanName.text);
                Assert.True(row.join.gameObject.activeSelf);

                row.clickJoin();
                Assert.Equal("clan-7", session.Request("ClanJoin").GetString(0));
                // The join answer carries the Success result code first, then the clan serialized
                // after it.
                var answer = Message.Create("ClanJoinAnswer", (int)Model.Clans.MessageResult.Success);
                wolves.Serialize(answer);
                Answer(answer);

                // Handling the answer stores the clan in the profile, switches the clan screen
                // from no-clan to clan, and hides the search screen.
                Assert.Equal("clan-7", session.Profile.pub.clan.id);
                Assert.True(clanScreen.panelClan.activeSelf);
                Assert.False(clanScreen.panelNoClan.activeSelf);
                Assert.False(search.gameObject.activeSelf);
            }
        }

        // A player in a clan: the profile names it, ClanManager asks for it and the lobby's answer is handed in.
        static Clan InClan(LobbySession session)
        {
            // The profile names the clan before ClanManager wakes, so waking sends ClanLoadPlayer
            // with this id.
            session.Profile.pub.clan = new PlayerClan { id = "clan-7", name = "Wolves" };
            Place<ClanManager>(depth: -1);
            Assert.Equal("clan-7", session.Request("ClanLoadPlayer").GetString(0));
            Clan clan = ClanOf(session, "clan-7");
            // Answer calls the handler directly, so the clan is loaded by the time the next line
            // checks it. The manager's own clan is returned, not the local one.
            Answer(Message.Build("ClanLoadPlayer", clan));
            Assert.True(ClanManager.Instance.clan_loaded);
            return ClanManager.Instance.clan;
        }

        [Fact]
        public void AChatLineGoesOutAndAnIncomingOneIsListed()
        {
            using (var session = new LobbySession())
            {
                InClan(session);
                // The chat manager asks for the chat log on waking; an empty log is handed back.
                var chat = Place<ClanChatManager>(depth: -1);
                Assert.NotNull(session.Request("ClanGetChatLog"));
                Answer(Message.Build("ClanGetChatLog", new ChatLog()));

                // The row table sits under a panel that carries a scroll view, and ForceScroll on
                // the controller is pointed at that scroll view.
                var panel = Blank<UIPanel>("Scroll");
                var scroll = panel.gameObject.AddComponent<UIScrollView>();
                var rowPrefab = Blank("ChatRow");
                rowPrefab.AddComponent<UIWidget>();
                var row = rowPrefab.AddComponent<ChatMessageController>();
                row.playerBubble = Blank("mine"); row.othersBubble = Blank("others");
                // One text label is enough for these rows; the other per-row arrays are empty.
                row.texts = new[] { Blank<UILabel>("text") };
                row.usernames = new UILabel[0]; row.avatars = new PlayerAvatarDisplay[0]; row.credentials = new UILabel[0]; row.timestamps = new UILabel[0];
                // Bubbles and text go under the prefab, so each copied row carries its own.
                foreach (Transform t in new[] { row.playerBubble.transform, row.othersBubble.transform, row.texts[0].transform })
                    t.SetParent(rowPrefab.transform);
                var view = Place<ChatController>(depth: -1, setup: c =>
                {
                    c.gameObject.AddComponent<ForceScroll>().scroll = scroll;
                    c.table = Blank<UITable>();
                    c.table.transform.SetParent(panel.transform);
                    c.messagePrefab = rowPrefab;
                    c.input = Blank<UIInput>();
                });
                // Frames for the chat controller's start-up before the first line is spoken.
                LobbySession.RunUntil(() => false, 5);

                view.input.value = "Hello clan";
                // Speak sends ClanChatSpeak with the input's text.
                view.Speak();
                Assert.Equal("Hello clan", session.Request("ClanChatSpeak").GetString(0));

                // The timestamp is now in the string form Common.StringDate gives, so the line
                // counts as just sent.
                var incoming = new ChatMessage { userId = "player-9", username = "Nine", text = "Welcome!", type = Model.Clans.ChatMessageType.PlainText, timestamp = Common.StringDate.String(DateTime.UtcNow) };
                Answer(Message.Build("ClanChatNew", incoming));

                Assert.Contains(chat.Messages.msgs, m => m.text == "Welcome!");
                var rows = view.table.GetComponentsInChildren<ChatMessageController>(true).Select(r => r.msg.text).ToList();
                // No answer is handed in for the spoken line, yet it is listed ahead of the
                // incoming one. The client lists its own line without waiting for the lobby.
                Assert.Equal(new[] { "Hello clan", "Welcome!" }, rows);
            }
        }

        // The clan shop's grid lists the week's three slots; the rare one's popup buys its hero's
        // tokens for the slot's coins and tells the lobby.
        [Fact]
        public void AClanShopPurchaseTakesTheClanCoinsAndSendsTheBuy()
        {
            using (var session = new LobbySession())
            {
                InClan(session);
                // The player starts with 25 rare coins. After the buy, 15 are expected, so the
                // rare slot costs 25 - 15 = 10.
                session.Profile.clanCoins.Single(c => c.type == "coinRare").value = 25;

                var shopGrid = Blank("ShopGrid");
                var tokenPrefab = Blank("RewardToken3D");
                var show = tokenPrefab.AddComponent<ShowToken3D>();
                show.amount_lbl = Blank<UILabel>(); show.grid = Blank<UIGrid>(); show.tokenBought = Blank();
                show.token_common = Blank("common"); show.token_rare = Blank("rare"); show.token_epic = Blank("epic");
                // Each token model gets a renderer child to carry.
                foreach (GameObject model in new[] { show.token_common, show.token_rare, show.token_epic })
                    Blank<MeshRenderer>("token").transform.SetParent(model.transform);
                // All parts go under the token prefab so a copy carries its own.
                foreach (Component part in new Component[] { show.amount_lbl, show.grid, show.tokenBought.transform, show.token_common.transform, show.token_rare.transform, show.token_epic.transform })
                    part.transform.SetParent(tokenPrefab.transform);
                // One object serves as the coin's label, its item info and its price display.
                var coinPrefab = Blank<UILabel>("ClanCoin");
                var coinInfo = coinPrefab.gameObject.AddComponent<ShopItemInfo>();
                coinInfo.amount = coinPrefab; coinInfo.spr = coinPrefab.gameObject.AddComponent<UISprite>();
                var coinPrice = coinPrefab.gameObject.AddComponent<ShopPriceChanged>();
                coinPrice.amount = coinPrefab; coinPrice.fx = Blank("fx");

                var shop = Place<PanelClanShop>(depth: -1, setup: p =>
                {
                    p.clanShopGrid = shopGrid;
                    p.confirmationPopup = Place<ClanShopConfirmation>(depth: -1, setup: c =>
                    {
                        c.gridCost = Blank<UIGrid>(); c.clan_coin = coinPrefab.gameObject;
                        c.unit_name = Blank<UILabel>(); c.rarity = Blank<UILabel>(); c.unit_spr = Blank<UI2DSprite>();
                        c.shopGrid = shopGrid; c.rewardToken3D = tokenPrefab;
                        c.containerUnit = Blank(); c.containerToken = Blank(); c.containerCost = Blank(); c.lbl_notEnoughCoins = Blank();
                        c.button = Blank<UIButton>(); c.lbl_button = Blank<UILabel>(); c.lbl_exclusive = Blank(); c.UIHero3D = Blank();
                    });
                });
                // The shop item prefab stays asleep and is only copied by the grid.
                var itemPrefab = Prefab("ClanShopItem", typeof(ClanShopItem));
                itemPrefab.GetComponent<ClanShopItem>().shop_item_info = coinPrefab.gameObject;
                // The grid, placed last, lists the clan's rolled shop into its own UIGrid, which
                // is moved under the shop grid the confirmation popup also holds.
                var grid = Place<ClanShopGrid>(depth: -1, setup: g => { g.clanShopGrid = Blank<UIGrid>(); g.clanShopItem = itemPrefab; g.clanShopGrid.transform.SetParent(shopGrid.transform); });
                var items = grid.clanShopGrid.GetComponentsInChildren<ClanShopItem>(true);
                // The first slot is skipped; the other two show the Shaman and Colossus units the
                // shop rolled.
                Assert.Equal(new[] { "Shaman_avatar_long", "Colossus_avatar_long" }, items.Skip(1).Select(i => i.spr_unit.spriteName));
                // Every listed slot has at least one cost entry in its cost grid.
                Assert.All(items, i => Assert.NotEmpty(i.gridCost.transform.Cast<Transform>()));

                // The second slot is the Shaman one, and its popup opens with the buy button
                // enabled because 25 coins cover its price.
                items[1].OpenConfirmationPopup();
                Assert.True(shop.confirmationPopup.gameObject.activeSelf);
                Assert.True(shop.confirmationPopup.button.isEnabled);

                // Tokens are read before the buy, so the check below sees only the tokens this buy
                // adds.
                int tokensBefore = Lanes.UnitExtensions.GetNumTokens(session.Profile, Content.Parser, "Shaman");
                shop.confirmationPopup.Buy();

                Assert.NotNull(session.Request("BuyItem"));
                Assert.Equal(15, session.Profile.clanCoins.Single(c => c.type == "coinRare").value);
                // The hero gains exactly the number of tokens the globals give a rare slot.
                Assert.Equal(tokensBefore + Content.Globals.GetInt("slot_rare_reward_tokens"), Lanes.UnitExtensions.GetNumTokens(session.Profile, Content.Parser, "Shaman"));
            }
        }

        [Fact]
        public void TheNewsFeedListsTheRowsOfItsTable()
        {
            // The table comes by HTTP from content.example, and the country look-up's outside host,
            // both pointed at this machine by the host.
            using (var session = new LobbySession())
            {
                // The downloader fetches the feed table on waking; the test waits until it reports
                // done.
                var downloader = Place<FeedsDownloader>(depth: -1);
                Assert.True(LobbySession.RunUntil(() => downloader.feedsDownloaded));

                var feedPrefab = Blank("Feed");
                var row = feedPrefab.AddComponent<PopulateFeed>();
                row.image = Blank<UITexture>(); row.icon = Blank<UILabel>(); row.title = Blank<UILabel>();
                row.body = Blank<UILabel>(); row.date = Blank<UILabel>();
                row.buttonOpenURL = Blank("url"); row.buttonOpenSection = Blank("section");
                foreach (Component part in new Component[] { row.image, row.icon, row.title, row.body, row.date, row.buttonOpenURL.transform, row.buttonOpenSection.transform })
                    part.transform.SetParent(feedPrefab.transform);
                // FeedsManager copies one feed row per table row into its grid.
                var wall = Place<FeedsManager>(depth: -1, setup: f => { f.grid = Blank<UIGrid>(); f.feedPrefab = feedPrefab; });

                var rows = wall.grid.GetComponentsInChildren<PopulateFeed>(true);
                // The rows keep the table's order, and every row shows its open-section button.
                Assert.Equal(new[] { "Join a clan", "Welcome to the lanes" }, rows.Select(r => r.title.text));
                Assert.All(rows, r => Assert.True(r.buttonOpenSection.activeSelf));
                // Reading the feed sends MarkAsRead with the server's current date as yyyy-MM-dd,
                // after which the downloader reports no unread news.
                Assert.Equal(CurrentServerTime.Instance.now().ToString("yyyy-MM-dd"), session.Request("MarkAsRead").GetString(0));
                Assert.False(downloader.AnyNews());
            }
        }

        // The no-clan panel's create button opens the new clan's editor with the name typed
        // in the panel, and accepting it sends ClanCreate; a blank name opens nothing.
        [Fact]
        public void TheNoClanPanelsCreateButtonOpensTheEditorWithTheNameAndABlankNameNothing()
        {
            using (var session = new LobbySession())
            {
                Place<ClanManager>(depth: -1);
                LobbySession.RunUntil(() => ClanManager.Instance.clan_loaded);
                // The editor gets PanelChangeDepth in setup, before waking, and stays inactive
                // until the create button opens it.
                var editor = Place<ClanEditInfo>("panel - clan edit", e => e.gameObject.AddComponent<PanelChangeDepth>(), active: false);
                // The dynamic panels controller is placed with depth -1 and points at the editor.
                Place<DynamicPanelsController>("DynamicPanels", p => { p.MasterFolder = Blank(); p.panelClanEdit = editor.gameObject; }, -1);
                // With the default depth of 2, the no-clan panel's object fields are filled with
                // blank objects and the components they name.
                var firstLook = Place<PanelFirstLook>("panel - no clan");
                Place<PanelClanManager>(depth: -1, setup: p =>
                {
                    p.panelNoClan = firstLook.gameObject; p.panelClan = Blank(); p.panelInviteFriendsToClan = Blank(); p.panelRewards = Blank();
                    p.panelLevelUp = Blank(); p.panelQuestInfo = Blank(); p.panelQuestStarted = Blank(); p.panelQuestFinished = Blank();
                    p.panelClanShop = Blank();
                    p.hideClanNotifications = new ClanNotification[0];
                });
                firstLook.ClickCreate();
                // The create button is placed after ClickCreate, also at depth 2, so its clanName
                // input is one the placer created.
                var create = Place<ClanCreateButton>("button - create");

                // A name of spaces counts as blank: the editor stays shut and the panel's created
                // container stays shown.
                create.clanName.value = "  ";
                create.createClan();
                Assert.False(editor.gameObject.activeSelf);
                Assert.True(firstLook.containerCreated.activeSelf);

                create.clanName.value = "Wolves";
                create.createClan();
                Assert.True(editor.gameObject.activeSelf);
                Assert.Equal("Wolves", editor.clanName.value);
                Assert.False(firstLook.containerCreated.activeSelf);

                // Accepting sends ClanCreate, whose body parses back into a ClanInfo carrying the
                // typed name; the count of one shows a blank name sent nothing.
                editor.OnAccept();
                var sent = new ClanInfo();
                sent.ParseFromMessage(session.Request("ClanCreate"));
                Assert.Equal("Wolves", sent.name);
                Assert.Equal(1, Count(session, "ClanCreate"));
            }
        }

        // A player the platform's game services sign in is linked through them: the
        // sign-in's id is kept in the profile and sent to the lobby as a game-service account.
        [Fact]
        public void AGameServicesSignInLinksTheAccountWithItsId()
        {
            using (var session = new LobbySession())
            {
                // The game-services test id is set before anything signs in, so the sign-in
                // returns this id.
                GooglePlayGames.PlayGamesPlatform.TestPlayerId = "g-4711";
                var account = Place<AccountManager>(depth: -1, setup: a =>
                {
                    a.panelChooseService = Blank(); a.panelChooseAccount = Blank();
                    a.panelAccountConfirmation = Blank(); a.panelAccountInformation = Blank();
                    a.labelAccountHeader = Blank<UILabel>(); a.labelAccountMessage = Blank<UILabel>();
                });
                Assert.NotNull(session.Request("AccountIsLinked"));
                // The lobby reports the account as not linked.
                Answer(Message.Create("AccountIsLinked", false));

                // Placing the game-services manager starts a sign-in. The wait returns once one is
                // under way; by the time the link request is read, it has ended.
                Blank<GameServicesManager>("GameServices");
                Assert.True(LobbySession.RunUntil(() => GameServicesManager.LoginInProgress, 5));

                // The lobby receives the id prefixed with "<gp>", and the profile keeps it
                // unprefixed.
                Assert.Equal("<gp>g-4711", session.Request("AccountLinkSocial").GetString(0));
                Assert.False(GameServicesManager.LoginInProgress);
                Assert.Equal("g-4711", session.Profile.gameservice_id);
                // A true link answer marks the account linked and shows the confirmation panel.
                Answer(Message.Create("AccountLinkSocialAnswer", true));
                Assert.True(account.IsLinked);
                Assert.True(account.panelAccountConfirmation.activeSelf);
            }
        }

        // A test's user signs in from the Facebook button: the answer comes on a later frame, the
        // sign-in is over by the time the app pauses, so the pause flushes the profile; the
        // signed-in player's invite is sent.
        [Fact]
        public void AFacebookSignInFromItsButtonEndsSoAPauseFlushesTheProfileAndTheInviteIsSent()
        {
            using (var session = new LobbySession())
            {
                // A test access token and a canned graph reply for "/me" stand in for a real
                // sign-in.
                Facebook.Unity.FB.TestUser = new Facebook.Unity.AccessToken("token-1", "fb-1", new[] { "public_profile" });
                Facebook.Unity.FB.TestGraph["/me"] = "{\"id\":\"fb-1\",\"name\":\"Ann\"}";
                Place<SocialManager>(depth: -1);
                var button = Place<FacebookButton>("button - facebook");
                // The SDK must finish initializing before the button's click can sign in.
                Assert.True(LobbySession.RunUntil(() => Facebook.Unity.FB.IsInitialized, 50));

                button.SendMessage("OnClick");
                Assert.True(LobbySession.RunUntil(() => SocialManager.Instance.IsUserLoginComplete, 50));
                Assert.Equal("fb-1", session.Profile.facebook_id);
                Assert.True(button.LoggedFacebook.activeSelf);

                // The flush count is taken before the pause, so any rise comes from the pause
                // itself.
                int flushes = Count(session, "ProfileFlush");
                ClientSession.instance.SendMessage("OnApplicationPause", true);
                Assert.True(LobbySession.RunUntil(() => Count(session, "ProfileFlush") > flushes, 400));

                // The invite is seen through the analytics event it records: a socialShare with
                // actionID "invite".
                Place<FacebookInviteButton>("button - invite").SendMessage("OnClick");
                Assert.True(LobbySession.RunUntil(() => DeltaDNA.DDNA.Instance.Events.OfType<DeltaDNA.GameEvent>().Any(e => e.Name == "socialShare" && (string)e.parameters.GetParam("actionID") == "invite")));
            }
        }

        [Fact]
        public void LinkingAnAccountIsRefusedWhileNotSignedIn()
        {
            using (var session = new LobbySession())
            {
                // The social manager is placed with no test user, so no one is signed in.
                Place<SocialManager>(depth: -1);
                var account = Place<AccountManager>(depth: -1, setup: a =>
                {
                    a.panelChooseService = Blank(); a.panelChooseAccount = Blank();
                    a.panelAccountConfirmation = Blank(); a.panelAccountInformation = Blank();
                    a.labelAccountHeader = Blank<UILabel>(); a.labelAccountMessage = Blank<UILabel>();
                });
                Assert.NotNull(session.Request("AccountIsLinked"));
                Answer(Message.Create("AccountIsLinked", false));

                // The link button opens the service choice; the Facebook choice follows while not
                // signed in.
                account.OnButtonLinkAccountClick();
                Assert.True(account.panelChooseService.activeSelf);
                account.OnButtonFacebookClick();

                // Still on the service choice, and nothing asked of the lobby.
                Assert.True(account.panelChooseService.activeSelf);
                session.Request("AccountLinkSocial");
                // Not one AccountLinkSocial message reached the lobby, and the account stays
                // unlinked.
                Assert.Equal(0, Count(session, "AccountLinkSocial"));
                Assert.False(account.IsLinked);
            }
        }
    }
}
