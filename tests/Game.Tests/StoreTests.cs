using System;
using System.IO;
using System.Linq;
using Lanes;
using ServiceMessages;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneObjects;

namespace Game.Tests
{
    /// <summary>
    /// The store and the rewards screens, run against the lobby stand-in. The
    /// Main_Menu scene is empty in the host, so each test places the screen's objects as the scene
    /// would hold them.
    /// </summary>
    public class StoreTests : IDisposable
    {
        public StoreTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        // ---- shop boxes ----

        [Fact]
        public void BuyingABoxWithEnoughGemsTakesTheGemsQueuesTheBoxAndSendsGachaPurchase()
        {
            using (var session = new LobbySession())
            {
                session.Profile.gems = 120;
                int boxes = session.Profile.gachas.Count;
                var popup = ShopBoxPopup();

                popup.OnBuyOneGatchaBox();

                Assert.Equal(70, session.Profile.gems);
                Assert.Equal(boxes + 1, session.Profile.gachas.Count);
                Assert.Equal("basic_box", session.Profile.gachas.Last().type);
                Assert.Equal("shop_basic", session.Request("GachaPurchase").GetString(0));
            }
        }

        [Fact]
        public void BuyingABoxWithTooFewGemsOpensTheNoGemsPanelAndBuysNothing()
        {
            using (var session = new LobbySession())
            {
                session.Profile.gems = 49;
                int boxes = session.Profile.gachas.Count;
                var panels = Panels();
                var popup = ShopBoxPopup();

                popup.OnBuyOneGatchaBox();
                LobbySession.RunUntil(() => false, 20);

                Assert.True(panels.panelNoGems.activeSelf);
                Assert.Equal(49, session.Profile.gems);
                Assert.Equal(boxes, session.Profile.gachas.Count);
                Assert.DoesNotContain(session.Lobby.Received, m => m.Type == "GachaPurchase");
            }
        }

        /// <summary>The shop's box popup, opened on the premium box of the content's shop.</summary>
        static ShopBoxConfirmation ShopBoxPopup()
        {
            UICamera.currentCamera = Place<Camera>("UI Camera");
            Place<GetWorldPosition>("World positions");
            var popup = Place<ShopBoxConfirmation>("Shop box popup", c =>
            {
                c.UI_box3D_prefab = Box3DPrefab();
                c.box_content.generic_content.currency_info_prefab = Prefab("currency_info", typeof(CurrencyInfo));
            }, 3);
            popup.init("shop_basic");
            LobbySession.RunUntil(() => false, 5);
            return popup;
        }

        /// <summary>The 3D box the shop shows: a ShowBox3D with the tweens ShopItem3D moves.</summary>
        static GameObject Box3DPrefab()
        {
            var prefab = Prefab("UI_box3D", typeof(ShowBox3D));
            prefab.AddComponent<TweenPosition>();
            var container = Blank("Container box 3D", prefab.transform);
            container.AddComponent<TweenPosition>();
            prefab.GetComponent<ShowBox3D>().containerBox3D = container;
            return prefab;
        }

        static DynamicPanelsController Panels()
        {
            return Place<DynamicPanelsController>("Dynamic panels", c => c.panelNoGems = Place<PanelChangeDepth>("Panel no gems", active: false).gameObject);
        }

        // ---- victory chests ----

        /// <summary>
        /// A chest started from its popup and left to count down past its time (the lobby's clock
        /// answering later) opens for free on a tap.
        /// </summary>
        [Fact]
        public void AVictoryChestWhoseTimeIsOverOpensForFreeOnATap()
        {
            using (var session = new LobbySession())
            {
                session.Profile.gems = 100;
                int boxes = session.Profile.gachas.Count;
                Panels();
                SlotBoxPopup popup;
                var slot = StartedChest(out popup);
                Answer(Message.Create("QuestsNow", Common.StringDate.String(DateTime.UtcNow.AddSeconds(Model.SlotBoxes.LockedTime("0", Content.Parser) + 60))));
                Assert.True(LobbySession.RunUntil(() => slot.status_ready_collect.activeSelf, 20));

                slot.OnSlotClick();

                Assert.Equal(100, session.Profile.gems);
                Assert.Equal(boxes + 1, session.Profile.gachas.Count);
                Assert.Equal("basic_box", session.Profile.gachas.Last().type);
                Assert.Equal(0, session.Request("SlotBoxClaim").GetInt(0));
                Assert.Equal(Model.SlotBoxes.EMPTY, SlotBoxesController.Instance.GetLocalSlotBoxes()[0].id);
            }
        }

        /// <summary>
        /// Before its time is over a tap only opens the chest's popup, which shows the price to open
        /// it now (one gem plus TIMEBOX_GEMS_PER_MIN, 0.1, a second left of the basic box's 600).
        /// With just that many gems paying there opens it, the gems spent; a gem short, nothing is
        /// taken and the chest stays in its slot.
        /// </summary>
        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void AVictoryChestStillCountingDownCostsThePriceItsPopupShows(int shortBy, bool paid)
        {
            using (var session = new LobbySession())
            {
                int boxes = session.Profile.gachas.Count;
                var panels = Panels();
                SlotBoxPopup popup;
                var slot = StartedChest(out popup);

                slot.OnSlotClick();
                Assert.True(popup.status_opening.activeSelf);
                Assert.True(LobbySession.RunUntil(() => !string.IsNullOrEmpty(popup.pay_to_open_opening.text), 5));
                int price = int.Parse(popup.pay_to_open_opening.text);
                Assert.InRange(price, 59, 60);
                session.Profile.gems = price - shortBy;
                popup.PayToInstantOpening();

                Assert.Equal(paid ? 0 : price - shortBy, session.Profile.gems);
                Assert.Equal(paid ? boxes + 1 : boxes, session.Profile.gachas.Count);
                Assert.Equal(!paid, panels.panelNoGems.activeSelf);
                Assert.Equal(paid, session.Request("SlotBoxPayToUnlock") != null);
                Assert.Equal(paid, SlotBoxesController.Instance.GetLocalSlotBoxes()[0].id == Model.SlotBoxes.EMPTY);
                Assert.DoesNotContain(session.Lobby.Received, m => m.Type == "SlotBoxClaim");
            }
        }

        /// <summary>
        /// The chest slot of the main menu holding a victory chest, its countdown started from its
        /// popup: the chest the debug panel's "New Box" puts in the profile (cycle 0, the basic
        /// box), taken into the slots as the menu takes a won battle's chest.
        /// </summary>
        static SlotBox StartedChest(out SlotBoxPopup popup)
        {
            UICamera.currentCamera = Place<Camera>("UI Camera");
            Place<GetWorldPosition>("World positions");
            Place<SlotBoxesController>("Slot boxes");
            Assert.True(LobbySession.RunUntil(() => SlotBoxesController.Instance.Initialized, 50));
            popup = Place<SlotBoxPopup>("Slot box popup", p => p.UI_box3D_prefab = Box3DPrefab(), 3);
            popup.box_content.generic_content.currency_info_prefab = Prefab("currency_info", typeof(CurrencyInfo));
            var before = PlayerProfile.Instance.data;
            SROptions.Current.NewBox();
            // The debug panel saves the profile and asks for it again: the menu goes on with the reloaded one.
            Assert.True(LobbySession.RunUntil(() => PlayerProfile.IsLoaded && PlayerProfile.Instance.data != before, 100));
            Assert.NotNull(SlotBoxesController.Instance.AddBox());
            var slot = Place<SlotBox>("Slot 1", s => Collectable(s.collectable_item));
            slot.Init(SlotBoxesController.Instance.GetLocalSlotBoxes()[0]);
            Assert.True(slot.status_ready_open.activeSelf);

            slot.OnSlotClick();
            popup.StartOpening();
            LobbySession.RunUntil(() => false, 2);
            Assert.True(slot.status_opening.activeSelf);
            return slot;
        }

        // ---- gem subscription ----

        /// <summary>
        /// The gem shop lists the subscription at the day's price (a new player's promotion);
        /// bought there and its receipt validated by the lobby, which grants what the SKU holds,
        /// its daily gems are delivered once a day.
        /// </summary>
        [Fact]
        public void ABoughtSubscriptionsDailyGemsAreDeliveredOnceADay()
        {
            using (var session = new LobbySession())
            {
                UICamera.currentCamera = Place<Camera>("UI Camera");
                Place<GetWorldPosition>("World positions");
                Place<SocialManager>("Social");
                var iap = Place<IAPManager>("IAP");
                Assert.True(LobbySession.RunUntil(() => iap.IsInitialized, 50));
                Place<DynamicPanelsController>("Dynamic panels", c => c.popupConfirmationGemsSubscription.AddComponent<GemsSubscriptionBox>());
                var shop = Place<GemsController>("Gems shop", c =>
                {
                    c.gem_button_prefab = Prefab("Gems button", typeof(ShopGemsButton));
                    c.gems_subscription_prefab = Prefab("Subscription", typeof(GemsSubscriptionBox));
                });
                Assert.True(LobbySession.RunUntil(() => shop.grid_items.GetComponentInChildren<GemsSubscriptionBox>() != null, 50));

                shop.grid_items.GetComponentsInChildren<GemsSubscriptionBox>().Single().OnBuy();
                string sku = Assert.Single(UnityEngine.Purchasing.UnityPurchasing.PendingPurchases);
                Assert.Equal(Content.Globals.GetString("GEMS_SUBSCRIPTION_PROMO_PRICE"), sku);
                UnityEngine.Purchasing.UnityPurchasing.CompletePurchase(sku, "receipt-1", "transaction-1");
                Assert.Equal("receipt-1", session.Request("ShopValidateReceipt").GetString(1));
                // The lobby's part: the receipt holds, and the server grants the SKU's items and
                // the subscription on the profile it keeps, then answers.
                var kept = session.Lobby.Profile(session.Profile.device_id);
                Model.Shop.CreateShopDelivery(kept, Content.Parser, sku);
                Assert.NotNull(kept.shop_delivery);
                Assert.True(Model.GemsSubscribe.Subscribe(kept, Content.Parser, sku));
                Answer(Message.Create("ShopValidateReceipt", true));
                Assert.True(LobbySession.RunUntil(() => session.Profile.gems_subscription.subscribed_times == 1, 100));

                int gems = session.Profile.gems;
                var widget = Place<GemsSubscriptionController>("Gems subscription", g => Collectable(g.collecableItem));
                Assert.True(LobbySession.RunUntil(() => widget.collectButton.activeSelf, 50));
                widget.Collect();
                widget.Collect();

                Assert.Equal(gems + Content.SKUs[sku].gems, session.Profile.gems);
                Assert.NotNull(session.Request("GetDelivery"));
                Assert.True(session.Profile.gems_subscription.next_delivery > DateTime.UtcNow.AddHours(23));
            }
        }

        // ---- gacha opening ----

        [Fact]
        public void OpeningABoxSendsGachaThrowAndShowsTheServersAnswerAsRewards()
        {
            using (var session = new LobbySession())
            {
                session.Profile.gems = 5;
                session.Profile.gachas.Clear();
                session.Profile.gachas.Add(new ServiceMessages.Gacha { type = "basic_box" });
                var gacha = GachaScreen();

                gacha.OpenBox();
                Assert.Equal(1, session.Request("GachaThrow").GetInt(0));
                Assert.Empty(session.Profile.gachas);

                var answer = new GachaAnswer();
                answer.rewards.Add(new Bundle { gems = 25 });
                var message = Message.Create("GachaAnswer");
                answer.Serialize(message);
                Answer(message);
                Assert.True(LobbySession.RunUntil(() => gacha.RewardsReady, 200));

                Assert.Equal(30, session.Profile.gems);
                Assert.Equal("Gem", gacha.rewardAnchors.SelectMany(a => a.Cast<Transform>()).Single().name);
                Assert.Equal("25", gacha.GetComponentsInChildren<GachaRewardInfo>(true).Single().amount.text);
            }
        }

        /// <summary>The altar's box-opening screen, with its three box sprites and three reward anchors.</summary>
        static GachaController GachaScreen()
        {
            return Place<GachaController>("Gacha", c =>
            {
                c.boxes = new[] { "box 1", "box 2", "box 3" }.Select(n => Blank(n, c.transform)).ToArray();
                foreach (var box in c.boxes)
                    box.AddComponent<UISprite>();
                c.rewardAnchors = new[] { "anchor 1", "anchor 2", "anchor 3" }.Select(n => Blank(n, c.transform).transform).ToArray();
                Blank("box", c.gatcha_box.transform);
                c.widgetPrefabGems = Prefab("widget gems", typeof(GachaRewardInfo), typeof(GachaProgressionInfo));
            });
        }

        // ---- in-app purchases ----

        [Fact]
        public void AnInAppPurchaseStaysUnpaidAtTheStoreAndGrantsNothing()
        {
            using (var session = new LobbySession())
            {
                int gems = session.Profile.gems;
                var iap = Place<IAPManager>("IAP");
                Assert.True(LobbySession.RunUntil(() => iap.IsInitialized, 50));

                iap.OnPurchaseClicked("sku_gems_1");
                LobbySession.RunUntil(() => false, 50);

                Assert.Equal(new[] { "sku_gems_1" }, UnityEngine.Purchasing.UnityPurchasing.PendingPurchases);
                Assert.True(IAPManager.PurchaseInProgress);
                Assert.Equal(gems, session.Profile.gems);
                Assert.DoesNotContain(session.Lobby.Received, m => m.Type == "ShopValidateReceipt");
            }
        }

        /// <summary>
        /// Once the store (by the test's own call) reports the purchase with a receipt, the client
        /// only sends the receipt to the lobby; whatever the lobby answers, the client grants
        /// nothing itself — a valid receipt only makes it ask for the profile the lobby filled.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AStorePurchaseIsOnlyValidatedByTheLobbyNeverGrantedByTheClient(bool valid)
        {
            using (var session = new LobbySession())
            {
                int gems = session.Profile.gems;
                Place<SocialManager>("Social");
                var iap = Place<IAPManager>("IAP");
                Assert.True(LobbySession.RunUntil(() => iap.IsInitialized, 50));
                iap.OnPurchaseClicked("sku_gems_1");

                UnityEngine.Purchasing.UnityPurchasing.CompletePurchase("sku_gems_1", "receipt-1", "transaction-1");
                Assert.Equal("receipt-1", session.Request("ShopValidateReceipt").GetString(1));
                int profileRequests = session.Lobby.Received.Count(m => m.Type == "ProfileRequest");
                Assert.Equal(gems, session.Profile.gems);
                Answer(Message.Create("ShopValidateReceipt", valid));
                LobbySession.RunUntil(() => false, 50);

                Assert.Equal(new[] { "sku_gems_1" }, UnityEngine.Purchasing.UnityPurchasing.ConfirmedPurchases);
                Assert.False(IAPManager.PurchaseInProgress);
                Assert.Equal(gems, session.Profile.gems);
                Assert.Equal(valid ? profileRequests + 1 : profileRequests, session.Lobby.Received.Count(m => m.Type == "ProfileRequest"));
            }
        }

        /// <summary>
        /// The shop lists the offers table's offers for the player (and tells the lobby of them). An
        /// offer bought with gems hides its popup; a tap on an offer opens it again with the price,
        /// and the lobby's next bundle opens its popup, which the shop hid.
        /// </summary>
        [Fact]
        public void TheShopsPopupsOpenAgainAfterAnOfferIsBoughtWithGems()
        {
            using (var session = new LobbySession())
            {
                session.Profile.gems = 120;
                var shop = ShopScreen(out ShopOffersManager offers);
                Assert.True(LobbySession.RunUntil(() => offers.grid.transform.childCount == 2, 400));
                Assert.Equal(new[] { "offer_1", "offer_2" }, ShopOffersDownloader.Instance.validOffers.Select(o => o.offer_id));
                Assert.NotNull(session.Request("UpdateOffers"));
                Assert.Contains(session.Profile.shopOffers.offer, o => o.offer_id == "offer_1" && o.product_id == "offer_gems");
                var heroOffer = offers.grid.GetComponentsInChildren<ShopOfferBundle>().Single(o => o.bundle_title.text == "Hero offer");
                var popup = offers.confirmationPopup;

                UICamera.Notify(heroOffer.gameObject, "OnClick", null);
                popup.GetComponent<ShopConfirmationPopupBuyButton>().OnBuyClick();
                Assert.Equal(70, session.Profile.gems);
                Assert.Equal("offer_2", session.Request("BuyByGems").GetString(0));
                Assert.False(popup.gameObject.activeSelf);
                UICamera.Notify(heroOffer.gameObject, "OnClick", null);
                Assert.True(popup.gameObject.activeSelf);
                Assert.Equal("50", popup.gems_cost.text);

                OpenBundlePopup(shop, DateTime.UtcNow.AddDays(1));
            }
        }

        /// <summary>
        /// The bundle popup left open past the bundle's end asks the lobby for the next bundle once,
        /// not on every frame.
        /// </summary>
        [Fact]
        public void AnOpenBundlePopupAsksForTheNextBundleOnceWhenTheBundleEnds()
        {
            using (var session = new LobbySession())
            {
                var shop = ShopScreen(out ShopOffersManager offers);
                Assert.True(LobbySession.RunUntil(() => offers.grid.transform.childCount == 2, 400));
                OpenBundlePopup(shop, DateTime.UtcNow.AddSeconds(2));
                int asked = session.Lobby.Received.Count(m => m.Type == "ShopNextBundle");
                Assert.True(LobbySession.RunUntil(() => !shop.bundleConfirmation.countDown.gameObject.activeSelf, 1000));
                LobbySession.RunUntil(() => false, 200);
                Assert.InRange(session.Lobby.Received.Count(m => m.Type == "ShopNextBundle") - asked, 1, 3);
            }
        }

        /// <summary>
        /// Hands the shop the lobby's answer to its "ShopNextBundle", this week's bundle ending at
        /// finished, and taps the bundle button, which opens the bundle popup.
        /// </summary>
        static void OpenBundlePopup(ShopController shop, DateTime finished)
        {
            var bundle = Message.Create("ShopNextBundle");
            new ShopBundle { sku = "sku_bundle_1", bundle_id = "offer_hero_bundle", finished = finished, unlock_hero = "Shaman", tokens = 10, is_available = true }.Serialize(bundle);
            Answer(bundle);
            UICamera.Notify(shop.panelBundle.gameObject, "OnClick", null);
            Assert.True(shop.bundleConfirmation.gameObject.activeSelf);
        }

        /// <summary>
        /// The shop screen: its boxes, its bundle button and the bundle popup, the offers list from
        /// the downloaded table and the offer popup.
        /// </summary>
        static ShopController ShopScreen(out ShopOffersManager offers)
        {
            UICamera.currentCamera = Place<Camera>("UI Camera");
            Place<GetWorldPosition>("World positions");
            var iap = Place<IAPManager>("IAP");
            Assert.True(LobbySession.RunUntil(() => iap.IsInitialized, 50));
            Place<ClanManager>(depth: -1);
            Place<ShopManager>("Shop manager");
            Place<ShopOffersDownloader>("Offers downloader");
            var shop = Place<ShopController>("Shop", c =>
            {
                c.shop_button_prefab = Prefab("Shop button", typeof(ShopButtonCtrl));
                c.gems_subscription_prefab = Prefab("Subscription", typeof(GemsSubscriptionBox));
                c.panelStarterPack = Blank("Starter pack", c.containerStarterPack.transform).transform;
                c.panelBundle = Place("Bundle", c.containerBundles.transform, 2, go => go.GetComponent<ShopBundleData>().itemGroup = new ShopBundleGroup(), typeof(ShopBundleData), typeof(ShopBundleButton)).transform;
                c.bundleConfirmation = ShopPopup<ShopBundleConfirmation>("Bundle popup", c.transform);
                c.bundleConfirmation.item_prefab = Prefab("Item", typeof(ShopDeliveryItem));
            });
            offers = Place<ShopOffersManager>("Offers", m =>
            {
                m.shop_offer_prefab = Prefab("Offer", typeof(ShopOfferBundle));
                m.confirmationPopup = ShopPopup<ShopOfferConfirmation>("Offer popup", null);
                m.confirmationPopup.item_prefab = Prefab("Item", typeof(ShopDeliveryItem));
            });
            return shop;
        }

        /// <summary>A shop popup: T with its buy button and clan reward on its own object, as the scene holds them.</summary>
        static T ShopPopup<T>(string name, Transform parent) where T : Component
        {
            return Place(name, parent, 2, null, typeof(T), typeof(ShopConfirmationPopupBuyButton), typeof(ClanRewardPopup)).GetComponent<T>();
        }

        // ---- sponsored hero ----

        [Fact]
        public void ASponsoredHeroIsGrantedOnlyAfterAFinishedAd()
        {
            using (var session = new LobbySession())
            {
                session.Profile.numBattles = 4;
                session.Profile.sponsored = new SponsoredHeroes();
                session.Profile.sponsored.units.Add(new SponsoredUnit { name = "Shaman", level = 3 });
                CurrentHero.id = "Shaman";
                Place<AdsController>("Ads");
                var panel = Place<SponsoredController>("Sponsored", s => s.buttonViewAd.AddComponent<UIButton>());
                int profileRequests = session.Lobby.Received.Count(m => m.Type == "ProfileRequest");

                panel.OnWatchVideoButtonClicked();
                Assert.True(UnityEngine.Advertisements.Advertisement.isShowing);
                Assert.Equal(session.Profile.pub.id + "_Android_Shaman", UnityEngine.Advertisements.Advertisement.shownOptions.gamerSid);
                LobbySession.RunUntil(() => false, 100);
                Assert.Equal(profileRequests, session.Lobby.Received.Count(m => m.Type == "ProfileRequest"));

                UnityEngine.Advertisements.Advertisement.EndShow(UnityEngine.Advertisements.ShowResult.Finished);
                var before = session.Profile;
                Assert.True(LobbySession.RunUntil(() => session.Lobby.Received.Count(m => m.Type == "ProfileRequest") > profileRequests, 100));
                Assert.True(LobbySession.RunUntil(() => session.Profile != before, 100));
                Assert.False(panel.labelAvailable.activeSelf);
                // The lobby lends the hero once the ad network tells it of the view; the test hands
                // the client the profile the lobby then answers with.
                var lent = session.Profile.Copy();
                lent.sponsored = new SponsoredHeroes();
                lent.sponsored.units.Add(new SponsoredUnit { name = "Shaman", level = 3, canEquip = true });
                var loaded = Message.Create("ProfileLoaded");
                lent.Serialize(loaded);
                Answer(loaded);

                Assert.True(LobbySession.RunUntil(() => panel.labelAvailable.activeSelf, 600));
                Assert.True(Model.Sponsored.CanEquip(session.Profile, Content.Parser, "Shaman"));
            }
        }

        // ---- the scene's objects ----

        /// <summary>
        /// The item that flies to the altar or the gems counter, hidden until collected: the token
        /// its sprite holds, the sprite it copies, and its tweens.
        /// </summary>
        static void Collectable(CollectableItem item)
        {
            item.gameObject.SetActive(false);
            Blank("token", item.item_sprite.transform).AddComponent<UISprite>();
            item.substituted_item.AddComponent<UISprite>();
            item.tween.AddComponent<TweenPosition>();
            Blank("Sprite", item.tween.transform).AddComponent<TweenPosition>();
        }
    }
}
