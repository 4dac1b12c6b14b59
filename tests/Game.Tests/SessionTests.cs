/*
 * Tests that drive the game client against a local lobby through LobbySession, a disposable scope.
 * Its static RunUntil runs the client until a condition holds and reports whether it did, with the
 * number as a limit. Some tests answer the client with a crafted LoginResponse and watch Messenger
 * events, ConnectionError.lastError or stored content. Others build scene objects with Place and
 * Blank and check what components do to them. Listeners added to the static Messenger are removed
 * in finally blocks, so a failed assertion cannot leave one attached for later tests. The two skin
 * tests build GameObjects directly, without a session.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanes;
using Lanes.MiniJSON;
using Lobby;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.SceneObjects;

namespace Game.Tests
{
    public class SessionTests
    {
        [Fact]
        public void GameFlowLogsInLoadsProfileAndContentThenStartsTheFirstTutorialBattle()
        {
            // With tutorial set, a fresh session should log in, ask for the profile, hold unit
            // content, and then reach the first tutorial battle scene without further input.
            using (var session = new LobbySession(tutorial: true))
            {
                Assert.Contains(session.Lobby.Received, m => m.Type == "LoginExtended");
                Assert.Contains(session.Lobby.Received, m => m.Type == "ProfileRequest");
                Assert.True(Content.UnitsData.ContainsKey("Swordsman"));
                // Loading the battle scene gets a limit of 200, well above the 50 used for a
                // simple broadcast.
                Assert.True(LobbySession.RunUntil(() => SceneManager.GetActiveScene().name == "Battle_castles", 200));
                Assert.Equal(Common.EGameMode.Tutorial0, GameManager.NextGameMode);
            }
        }

        /// <summary>
        /// Each case pairs a refusal with its outcome: an error field leads to GAME_ON_ERROR and
        /// ERROR_LOBBY_CONNECT, and a clientVersion field leads to GAME_ON_OLD_VERSION and
        /// ERROR_CLIENT_UPDATE.
        /// </summary>
        [Theory]
        [InlineData("{\"error\":\"banned\"}", MessengerEventsEnum.GAME_ON_ERROR, ConnectionError.ERROR_LOBBY_CONNECT)]
        [InlineData("{\"clientVersion\":\"9.9\"}", MessengerEventsEnum.GAME_ON_OLD_VERSION, ConnectionError.ERROR_CLIENT_UPDATE)]
        public void ARefusedLoginBroadcastsItsErrorAndSetsTheErrorCode(string response, MessengerEventsEnum expected, string error)
        {
            using (new LobbySession())
            {
                // Stays null until the client broadcasts on the expected event, which makes it the
                // wait condition below.
                string heard = null;
                System.Action<string> listener = text => heard = text;
                Messenger<string>.AddListener(expected, listener);
                try
                {
                    // Answer hands the client the LoginResponse as though the lobby had sent it,
                    // carrying the response JSON as its body.
                    Answer(Message.Create("LoginResponse", response), asReceived: true);
                    Assert.True(LobbySession.RunUntil(() => heard != null, 50));
                    Assert.Equal(error, ConnectionError.lastError);
                }
                finally { Messenger<string>.RemoveListener(expected, listener); }
            }
        }

        [Fact]
        public void ContentWhoseChecksumDoesNotMatchIsNeitherLoadedNorKept()
        {
            using (new LobbySession())
            {
                const string file = "localization.tsv.gz", wrong = "0123456789abcdef0123456789abcdef";
                // The stored checksum is read first, so the end can show that the rejected value
                // never replaced it.
                var chk = Downloader.LoadContentChecksum();
                object kept = chk[file];
                chk[file] = wrong;
                // The key names the gzip file, but the URL is a file URI for the plain
                // localization.tsv in the local content folder.
                var urls = new Dictionary<string, object> { { file, new System.Uri(Path.Combine(LobbyServer.FindContentFolder(), "localization.tsv")).AbsoluteUri } };
                // Cleared so that the wait below can only be satisfied by an error raised during
                // this download.
                ConnectionError.lastError = null;

                // The login answer carries both the altered checksum table and the URL map, which
                // starts the content download.
                Answer(Message.Create("LoginResponse", Json.Serialize(new Dictionary<string, object> { { "chk", chk }, { "contentURLs", urls } })), asReceived: true);

                Assert.True(LobbySession.RunUntil(() => ConnectionError.lastError == ConnectionError.ERROR_CONTENT_DOWNLOAD, 200));
                Assert.False(InGame.Utils.LocUtils.Downloaded);
                // An equal value here means the mismatching checksum was not persisted.
                Assert.Equal(kept, Downloader.LoadContentChecksum()[file]);
            }
        }

        // The language chosen in the settings is the one a restart on the same device loads its texts in.
        [Fact]
        public void ARestartLoadsTheTextsInTheLanguageChosenBefore()
        {
            // Holds the first session's persistentDataPath, so the second session reuses the same
            // storage, as a restart on one device would.
            string device;
            using (new LobbySession())
            {
                device = Application.persistentDataPath;
                var spanish = Place<LanguageSelector>("Spanish", l => { l.gameObject.AddComponent<UILabel>().text = "Español"; l.languageCode = "es"; });
                // Sent through SendMessage, as the UI would deliver a click, so the selector
                // stores Spanish as the chosen language.
                spanish.SendMessage("OnClick");
            }
            using (new LobbySession(device: device))
            {
                var label = Place<LocalizeLabel>("Name", l => { l.gameObject.AddComponent<UILabel>(); l.tid = "TID_UNIT_SWORDSMAN"; });
                // The condition is never true, so this only runs the client for its full limit of
                // two, giving the label time to localize.
                LobbySession.RunUntil(() => false, 2);
                Assert.Equal("Espadachín", label.GetComponent<UILabel>().text);
            }
        }

        // An asset pack the host holds dresses a hero's skinned meshes in the pack's material.
        [Fact]
        public void AnAssetPacksMaterialDressesTheHerosMeshes()
        {
            using (new LobbySession())
            {
                var gold = new Texture2D(4, 4) { name = "gold" };
                var pack = new AssetBundle();
                pack.Add(new UnityEngine.Material(Shader.Find("Standard")) { name = "swordsman_gold", mainTexture = gold });
                // Registered under HomeURL plus "heroskins" with version 1, the same pack name
                // that the materialName below starts with.
                AssetBundleManager.Register(AssetBundleManager.HomeURL + "heroskins", 1, pack);
                var hero = Place<DLCMaterial>("Swordsman", h =>
                {
                    // The pack name and the material name inside it, joined by a slash.
                    h.materialName = "heroskins/swordsman_gold";
                    var body = Blank<SkinnedMeshRenderer>("body");
                    body.transform.SetParent(h.transform);
                    // The body starts with a plain Standard material, so the texture check at the
                    // end can only pass if the pack's material replaced it.
                    body.sharedMaterial = new UnityEngine.Material(Shader.Find("Standard"));
                });
                LobbySession.RunUntil(() => false, 2);
                // Assert.Same requires the very texture object put in the pack, not a copy.
                Assert.Same(gold, hero.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ALostLobbyConnectionReconnectsOrReportsTheFailure(bool lobbyComesBack)
        {
            using (var session = new LobbySession())
            {
                string error = null;
                System.Action<string> listener = text => error = text;
                Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_ERROR, listener);
                try
                {
                    // Taken before the stop, so the reconnect check below counts only requests
                    // that came after it.
                    int profileRequests = session.Lobby.Received.Count(m => m.Type == "ProfileRequest");
                    session.Lobby.Stop();
                    if (lobbyComesBack)
                    {
                        session.Lobby.Start();
                        // The session logs in again and, restarted, asks for the profile again.
                        Assert.True(LobbySession.RunUntil(() => session.Lobby.Received.Count(m => m.Type == "ProfileRequest") > profileRequests && ClientSession.IsConnected));
                        // One login at start plus exactly one after the reconnect.
                        Assert.Equal(2, session.Lobby.Received.Count(m => m.Type == "LoginExtended"));
                        Assert.Null(error);
                    }
                    else
                    {
                        // No limit is passed here, so RunUntil's own default applies.
                        Assert.True(LobbySession.RunUntil(() => error != null));
                        Assert.False(ClientSession.IsConnected);
                    }
                }
                finally { Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_ERROR, listener); }
            }
        }

        // A skin's SetActive operation, read from the JSON a skin row of the content holds,
        // switches off the object it names on the unit, and back on when the skin is reverted.
        [Fact]
        public void ASkinsSetActiveOperationSwitchesTheObjectItNames()
        {
            var unit = new GameObject("Swordsman");
            var helmet = new GameObject("helmet");
            helmet.transform.SetParent(new GameObject("head").transform);
            helmet.transform.parent.SetParent(unit.transform);
            var skins = unit.AddComponent<SkinManager>();
            // Takes a fragment of the form "name": [operations]; obj is a path below the unit, and
            // active "0" means off.
            skins.AddSkinFromJSON("\"bare\": [ { \"SetActive\": { \"obj\": \"head/helmet\", \"active\": \"0\" } } ]");

            skins.Apply("bare");
            Assert.False(helmet.activeSelf);
            skins.Revert();
            Assert.True(helmet.activeSelf);
        }

        // A skin's prefab placed in the unit's local coordinates lands at its offset from the unit.
        [Fact]
        public void ASkinsPrefabInLocalCoordinatesLandsAtItsOffsetFromTheUnit()
        {
            var unit = new GameObject("Swordsman");
            // Worked example: the unit sits at (10, 0, 0) with no rotation or scale, so a local
            // offset of (0, 2, 0) should place the cape at (10, 2, 0) in world space.
            unit.transform.position = new Vector3(10, 0, 0);
            unit.AddComponent<AnimBridge>();
            var skins = unit.AddComponent<SkinManager>();
            skins.AddSkinFromJSON("\"caped\": [ { \"InstantiatePrefab\": { \"prefab\": \"Skins/Cape\", \"offset\": \"(0, 2, 0)\" } } ]");

            skins.Apply("caped");

            // Found by name as a direct child, which also shows the prefab was parented to the
            // unit.
            Assert.Equal(new Vector3(10, 2, 0), unit.transform.Find("Cape").position);
        }
    }
}
