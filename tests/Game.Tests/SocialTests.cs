using System;
using System.Linq;
using Lanes;
using ServiceMessages;
using UnityEngine;
using Xunit;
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
        // A screen component on a new object, its fields filled before it wakes, as the scene holds it.
        static T Screen<T>(Action<T> fill = null) where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T screen = go.AddComponent<T>();
            fill?.Invoke(screen);
            go.SetActive(true);
            return screen;
        }

        static T Widget<T>(string name = null) where T : Component
        {
            return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
        }

        static GameObject Obj(string name = "object")
        {
            return new GameObject(name);
        }

        // Hands a message to the client as the lobby's answer would come.
        static void Answer(Message m)
        {
            ClientSession.instance.OnMessage(m);
        }

        static int Count(LobbySession session, string type)
        {
            return session.Lobby.Received.Count(m => m.Type == type);
        }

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
                Screen<FriendsManager>();
                Assert.NotNull(session.Request("FriendsList"));
                EmptyFriendLists();

                new GameObject("BackCtrl").AddComponent<ButtonBackAndroidCtrl>();
                var back = Widget<UIButton>("Back");
                back.gameObject.AddComponent<ButtonBackAndroid>();
                var search = Screen<PanelSearchFriendsManager>(p =>
                {
                    p.grid = Widget<UIGrid>().gameObject;
                    p.rowPrefab = Obj("row");
                    p.labelFriendCode = Widget<UILabel>();
                    p.buttonUsernameSearch = Widget<UIButton>();
                    p.panelSearching = Obj();
                    p.panelResults = Obj();
                    p.panelInvite = Obj();
                    p.backButton = back.gameObject;
                });
                var add = Screen<AddFriend>(a => { a.content = Obj("content"); a.labelSent = Obj("sent"); });
                LobbySession.RunUntil(() => false, 3);

                // An empty code keeps the button off and a tap sends nothing; a bot (no id) gets no request.
                search.OnInputSearchChange();
                Assert.False(search.buttonUsernameSearch.isEnabled);
                search.OnButtonSearchClick();
                add.SetFriend("", "battle");
                Assert.False(add.content.activeSelf);
                add.Add();

                search.labelFriendCode.text = "FRIEND42";
                search.OnInputSearchChange();
                Assert.True(search.buttonUsernameSearch.isEnabled);
                search.OnButtonSearchClick();
                add.SetFriend("player-42", "battle");
                Assert.True(add.content.activeSelf);
                add.Add();

                Assert.Equal("player-42", session.Request("FriendsProfile").GetString(0));
                Assert.Equal("FRIEND42", session.Request("FriendsSearch").GetString(0));
                Assert.Equal("player-42", session.Request("FriendsRequest").GetString(0));
                Assert.Equal(1, Count(session, "FriendsSearch"));
                Assert.Equal(1, Count(session, "FriendsRequest"));
                Assert.True(add.labelSent.activeSelf);
                Assert.False(add.content.activeSelf);
            }
        }

        [Fact]
        public void AGiftRequestSendsTheTokenAndSetsThePlayersGiftRecord()
        {
            using (var session = new LobbySession())
            {
                Screen<FriendsManager>();
                Assert.NotNull(session.Request("FriendsList"));
                EmptyFriendLists();

                var friends = Screen<PanelFriendsManager>(p =>
                {
                    p.grid_request = Widget<UIGrid>().gameObject;
                    p.grid_friends = Widget<UIGrid>().gameObject;
                    p.grid_blocked = Widget<UIGrid>().gameObject;
                    p.request_label = Obj(); p.friends_label = Obj(); p.blocked_label = Obj();
                    p.rowPrefab = Obj("row");
                    p.scrollView = Widget<UIScrollView>();
                    p.table = Widget<UITable>();
                    p.panelFriends = Obj(); p.panelLoading = Obj(); p.panelConfirmation = Obj(); p.slotLoadMore = Obj();
                    p.labelRequestAccepted = Obj(); p.labelFriendRemoved = Obj(); p.labelFriendBlocked = Obj();
                    p.labelFriendUnblocked = Obj(); p.labelGiftSent = Obj();
                    p.buttonGiftRequest = Widget<UIButton>();
                    p.iconGiftRequest = Widget<UISprite>();
                    p.labelGiftRequest = Widget<UILabel>();
                    p.labelGiftTimer = Widget<UILabel>();
                    p.panelGiftsRequest = Obj();
                    p.panelGiftsCollect = Screen<PanelGiftsReceived>(g => g.grid = Widget<UIGrid>()).gameObject;
                });
                Screen<FriendsController>(c =>
                {
                    c.panelFriends = friends.gameObject;
                    c.panelSearch = Obj(); c.panelHelp = Obj();
                    c.friendsBtn = Widget<UIToggle>(); c.searchBtn = Widget<UIToggle>();
                });
                Assert.NotNull(session.Request("GiftsStatus"));
                Answer(Message.Build("GiftsStatusAnswer", new GiftStatus { user_id = session.Profile.pub.id }));

                var token = Screen<GiftToken>(t => { t.labelValue = Widget<UILabel>(); t.iconToken = Widget<UISprite>(); });
                token.LoadTokenGift("Swordsman", 5);
                token.gameObject.SendMessage("OnClick");

                Assert.Equal("Swordsman", session.Request("GiftsRequest").GetString(0));
                Assert.Equal("Swordsman_token2d", friends.iconGiftRequest.spriteName);
                Assert.Equal("0/" + Model.Gifts.MaxTokensToRequest(Content.Parser, session.Profile, "Swordsman").quantity, friends.labelGiftRequest.text);
                Assert.False(friends.buttonGiftRequest.gameObject.activeSelf);
            }
        }

        // The player's clan as the lobby sends it: one member (the player, admin), open, room for more.
        static Clan ClanOf(LobbySession session, string id)
        {
            return new Clan
            {
                info = new ClanInfo { id = id, name = "Wolves", banner = "1-2-3", access = Model.Clans.Access.PUBLIC, maxCapacity = 20, currentCapacity = 1 },
                members = { session.Profile.pub },
                admin = session.Profile.pub.id,
                shop = new ServiceMessages.ClanShop { currentWeek = Model.ClanShop.GetWeekOfYear(DateTime.UtcNow), slot_common = "Swordsman", slot_rare = "Shaman", slot_epic = "Colossus" },
            };
        }

        [Fact]
        public void JoiningAClanFromTheSearchListSendsTheJoinAndTheClanScreenOpensOnTheAnswer()
        {
            using (var session = new LobbySession())
            {
                Screen<ClanManager>();
                LobbySession.RunUntil(() => ClanManager.Instance.clan_loaded);
                var clanScreen = Screen<PanelClanManager>(p =>
                {
                    p.panelNoClan = Obj(); p.panelClan = Obj(); p.panelInviteFriendsToClan = Obj(); p.panelRewards = Obj();
                    p.panelLevelUp = Obj(); p.panelQuestInfo = Obj(); p.panelQuestStarted = Obj(); p.panelQuestFinished = Obj();
                    p.panelClanShop = Obj();
                    p.hideClanNotifications = new ClanNotification[0];
                });
                Assert.True(clanScreen.panelNoClan.activeSelf);

                var slotPrefab = Obj("SlotClan");
                var slot = slotPrefab.AddComponent<SlotClan>();
                slot.clanBanner = slotPrefab.AddComponent<ClanBanner>();
                slot.clanName = Widget<UILabel>(); slot.members = Widget<UILabel>(); slot.trophies = Widget<UILabel>();
                slot.join = Widget<UIButton>(); slot.request = Widget<UIButton>();
                slot.clanFlag = Widget<CountryFlag>();
                slot.clanFlag.flagIcon = Widget<UISprite>(); slot.clanFlag.countryName = Widget<UILabel>(); slot.clanFlag.countryName_selected = Widget<UILabel>();
                slot.clanFlag.countryNameSide = Widget<UILabel>(); slot.clanFlag.countryNameSide_selected = Widget<UILabel>(); slot.clanFlag.selected = Obj();
                foreach (Transform t in new[] { slot.clanName.transform, slot.members.transform, slot.trophies.transform, slot.join.transform, slot.request.transform, slot.clanFlag.transform })
                    t.SetParent(slotPrefab.transform);
                var search = Screen<ClanSearch>(s =>
                {
                    s.clan_name = Widget<UILabel>(); s.search_button = Widget<UIButton>();
                    s.grid = Widget<GridSearchSuggest>();
                    s.grid.grid = Widget<UIGrid>(); s.grid.slotClan = slotPrefab;
                });

                search.clan_name.text = "Wolves";
                search.nameChanged();
                search.searchClan();
                Assert.Equal("Wolves", session.Request("ClanSearch").GetString(0));
                Clan wolves = ClanOf(session, "clan-7");
                Answer(Message.Build("ClanSearch", new ClanInfoList { clan_info = { wolves.info } }));
                SlotClan row = search.grid.grid.GetComponentsInChildren<SlotClan>(true).Single();
                Assert.Equal("Wolves", row.clanName.text);
                Assert.True(row.join.gameObject.activeSelf);

                row.clickJoin();
                Assert.Equal("clan-7", session.Request("ClanJoin").GetString(0));
                var answer = Message.Create("ClanJoinAnswer", (int)Model.Clans.MessageResult.Success);
                wolves.Serialize(answer);
                Answer(answer);

                Assert.Equal("clan-7", session.Profile.pub.clan.id);
                Assert.True(clanScreen.panelClan.activeSelf);
                Assert.False(clanScreen.panelNoClan.activeSelf);
                Assert.False(search.gameObject.activeSelf);
            }
        }

        // A player in a clan: the profile names it, ClanManager asks for it and the lobby's answer is handed in.
        static Clan InClan(LobbySession session)
        {
            session.Profile.pub.clan = new PlayerClan { id = "clan-7", name = "Wolves" };
            Screen<ClanManager>();
            Assert.Equal("clan-7", session.Request("ClanLoadPlayer").GetString(0));
            Clan clan = ClanOf(session, "clan-7");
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
                var chat = Screen<ClanChatManager>();
                Assert.NotNull(session.Request("ClanGetChatLog"));
                Answer(Message.Build("ClanGetChatLog", new ChatLog()));

                var panel = Widget<UIPanel>("Scroll");
                var scroll = panel.gameObject.AddComponent<UIScrollView>();
                var rowPrefab = Obj("ChatRow");
                rowPrefab.AddComponent<UIWidget>();
                var row = rowPrefab.AddComponent<ChatMessageController>();
                row.playerBubble = Obj("mine"); row.othersBubble = Obj("others");
                row.texts = new[] { Widget<UILabel>("text") };
                row.usernames = new UILabel[0]; row.avatars = new PlayerAvatarDisplay[0]; row.credentials = new UILabel[0]; row.timestamps = new UILabel[0];
                foreach (Transform t in new[] { row.playerBubble.transform, row.othersBubble.transform, row.texts[0].transform })
                    t.SetParent(rowPrefab.transform);
                var view = Screen<ChatController>(c =>
                {
                    c.gameObject.AddComponent<ForceScroll>().scroll = scroll;
                    c.table = Widget<UITable>();
                    c.table.transform.SetParent(panel.transform);
                    c.messagePrefab = rowPrefab;
                    c.input = Widget<UIInput>();
                });
                LobbySession.RunUntil(() => false, 5);

                view.input.value = "Hello clan";
                view.Speak();
                Assert.Equal("Hello clan", session.Request("ClanChatSpeak").GetString(0));

                var incoming = new ChatMessage { userId = "player-9", username = "Nine", text = "Welcome!", type = Model.Clans.ChatMessageType.PlainText, timestamp = Common.StringDate.String(DateTime.UtcNow) };
                Answer(Message.Build("ClanChatNew", incoming));

                Assert.Contains(chat.Messages.msgs, m => m.text == "Welcome!");
                var rows = view.table.GetComponentsInChildren<ChatMessageController>(true).Select(r => r.msg.text).ToList();
                Assert.Equal(new[] { "Hello clan", "Welcome!" }, rows);
            }
        }

        [Fact]
        public void AClanShopPurchaseTakesTheClanCoinsAndSendsTheBuy()
        {
            using (var session = new LobbySession())
            {
                InClan(session);
                Model.ClanShop.Validate(session.Profile);
                session.Profile.clanCoins.Single(c => c.type == "coinCommon").value = 25;

                var shopGrid = Obj("ShopGrid");
                var tokenPrefab = Obj("RewardToken3D");
                var show = tokenPrefab.AddComponent<ShowToken3D>();
                show.amount_lbl = Widget<UILabel>(); show.grid = Widget<UIGrid>(); show.tokenBought = Obj();
                show.token_common = Obj("common"); show.token_rare = Obj("rare"); show.token_epic = Obj("epic");
                foreach (GameObject model in new[] { show.token_common, show.token_rare, show.token_epic })
                    new GameObject("token").AddComponent<MeshRenderer>().transform.SetParent(model.transform);
                foreach (Component part in new Component[] { show.amount_lbl, show.grid, show.tokenBought.transform, show.token_common.transform, show.token_rare.transform, show.token_epic.transform })
                    part.transform.SetParent(tokenPrefab.transform);
                var coinPrefab = Widget<UILabel>("ClanCoin");
                var coinInfo = coinPrefab.gameObject.AddComponent<ShopItemInfo>();
                coinInfo.amount = coinPrefab; coinInfo.spr = coinPrefab.gameObject.AddComponent<UISprite>();
                var coinPrice = coinPrefab.gameObject.AddComponent<ShopPriceChanged>();
                coinPrice.amount = coinPrefab; coinPrice.fx = Obj("fx");

                var shop = Screen<PanelClanShop>(p =>
                {
                    p.clanShopGrid = shopGrid;
                    p.confirmationPopup = Screen<ClanShopConfirmation>(c =>
                    {
                        c.gridCost = Widget<UIGrid>(); c.clan_coin = coinPrefab.gameObject;
                        c.unit_name = Widget<UILabel>(); c.rarity = Widget<UILabel>(); c.unit_spr = Widget<UI2DSprite>();
                        c.shopGrid = shopGrid; c.rewardToken3D = tokenPrefab;
                        c.containerUnit = Obj(); c.containerToken = Obj(); c.containerCost = Obj(); c.lbl_notEnoughCoins = Obj();
                        c.button = Widget<UIButton>(); c.lbl_button = Widget<UILabel>(); c.lbl_exclusive = Obj(); c.UIHero3D = Obj();
                    });
                });

                var item = Screen<ClanShopItem>(i =>
                {
                    i.notification = Obj(); i.lbl_exclusive = Obj(); i.lbl_unlock = Obj();
                    i.spr_unit = Widget<UISprite>(); i.value_tokens = Widget<UILabel>(); i.icon_tokens = Widget<UISprite>();
                    i.gridCost = Widget<UIGrid>(); i.shop_item_info = coinPrefab.gameObject;
                });
                var price = Model.ClanShop.GetPrice(Content.Parser, session.Profile, ClanManager.Instance.clan.shop, Model.ClanShop.SlotType.COMMON);
                item.init(price, "Swordsman", Model.ClanShop.SlotType.COMMON);
                item.OpenConfirmationPopup();
                Assert.True(shop.confirmationPopup.gameObject.activeSelf);
                Assert.True(shop.confirmationPopup.button.isEnabled);

                int tokensBefore = Lanes.UnitExtensions.GetNumTokens(session.Profile, Content.Parser, "Swordsman");
                shop.confirmationPopup.Buy();

                Assert.NotNull(session.Request("BuyItem"));
                Assert.Equal(15, session.Profile.clanCoins.Single(c => c.type == "coinCommon").value);
                Assert.True(Lanes.UnitExtensions.GetNumTokens(session.Profile, Content.Parser, "Swordsman") > tokensBefore);
            }
        }

        [Fact]
        public void TheNewsFeedListsTheRowsOfItsTable()
        {
            // The table comes by HTTP from content.example, and the country look-up's outside host,
            // both pointed at this machine by the host.
            using (var session = new LobbySession())
            {
                var downloader = Screen<FeedsDownloader>();
                Assert.True(LobbySession.RunUntil(() => downloader.feedsDownloaded));

                var feedPrefab = Obj("Feed");
                var row = feedPrefab.AddComponent<PopulateFeed>();
                row.image = Widget<UITexture>(); row.icon = Widget<UILabel>(); row.title = Widget<UILabel>();
                row.body = Widget<UILabel>(); row.date = Widget<UILabel>();
                row.buttonOpenURL = Obj("url"); row.buttonOpenSection = Obj("section");
                foreach (Component part in new Component[] { row.image, row.icon, row.title, row.body, row.date, row.buttonOpenURL.transform, row.buttonOpenSection.transform })
                    part.transform.SetParent(feedPrefab.transform);
                var wall = Screen<FeedsManager>(f => { f.grid = Widget<UIGrid>(); f.feedPrefab = feedPrefab; });

                var rows = wall.grid.GetComponentsInChildren<PopulateFeed>(true);
                Assert.Equal(new[] { "Join a clan", "Welcome to the lanes" }, rows.Select(r => r.title.text));
                Assert.All(rows, r => Assert.True(r.buttonOpenSection.activeSelf));
                Assert.Equal(CurrentServerTime.Instance.now().ToString("yyyy-MM-dd"), session.Request("MarkAsRead").GetString(0));
                Assert.False(downloader.AnyNews());
            }
        }

        [Fact]
        public void LinkingAnAccountIsRefusedWhileNotSignedIn()
        {
            using (var session = new LobbySession())
            {
                Screen<SocialManager>();
                var account = Screen<AccountManager>(a =>
                {
                    a.panelChooseService = Obj(); a.panelChooseAccount = Obj();
                    a.panelAccountConfirmation = Obj(); a.panelAccountInformation = Obj();
                    a.labelAccountHeader = Widget<UILabel>(); a.labelAccountMessage = Widget<UILabel>();
                });
                Assert.NotNull(session.Request("AccountIsLinked"));
                Answer(Message.Create("AccountIsLinked", false));

                account.OnButtonLinkAccountClick();
                Assert.True(account.panelChooseService.activeSelf);
                account.OnButtonFacebookClick();

                // Still on the service choice, and nothing asked of the lobby.
                Assert.True(account.panelChooseService.activeSelf);
                session.Request("AccountLinkSocial");
                Assert.Equal(0, Count(session, "AccountLinkSocial"));
                Assert.False(account.IsLinked);
            }
        }
    }
}
