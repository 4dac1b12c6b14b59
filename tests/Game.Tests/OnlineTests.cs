/*
 * Drives the client's online flows end to end: quick match, GameFlow relaunch, lobby loss and
 * restart, a live battle, a friend challenge, spectating and replay. Each test opens a
 * LobbySession, sets static game state such as GameManager.NextGameMode or
 * PhotonGameClient.RoomId, and loads a scene or calls a launcher. It then waits with
 * LobbySession.RunUntil and acknowledges each ProfileFlush through AnswerFlush. Where a Photon
 * room is involved, a RoomServer joins it as the server and trades Messages with the client as
 * events of code 15. Every RoomServer is kept in a static list that Dispose disconnects and
 * empties, and EngineLoop is reset before and after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ExitGames.Client.Photon.LoadBalancing;
using Lanes;
using Messages;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.SceneObjects;
using GameObject = UnityEngine.GameObject;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using EventData = ExitGames.Client.Photon.EventData;
using OperationResponse = ExitGames.Client.Photon.OperationResponse;

namespace Game.Tests
{
    /// <summary>
    /// The battles that go through the lobby and the Photon game server: quick match, online battle,
    /// reconnect, challenge, spectate and replay. The Photon server is the in-process stand-in; where
    /// the real server would answer in a room, a second Photon client of the test plays its part.
    /// </summary>
    public class OnlineTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so this reset runs before every
        /// test, and Dispose resets again after it.
        /// </summary>
        public OnlineTests()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// Runs after each test, even a failed one. It disconnects every RoomServer the test built
        /// and empties the static list, so the next test starts with none.
        /// </summary>
        public void Dispose()
        {
            // The Photon stand-in's rooms outlive a test: leave them.
            foreach (var server in RoomServer.All)
                server.Disconnect();
            // Cleared after the loop rather than inside it, so the list isn't changed while
            // foreach walks it.
            RoomServer.All.Clear();
            EngineLoop.Reset();
        }

        /// <summary>The server's side of a Photon room: joins it by name, keeps what it gets, sends game messages.</summary>
        private class RoomServer : LoadBalancingClient
        {
            /// <summary>
            /// Filled by the constructor, so Dispose can disconnect every server a test made,
            /// including one whose join never finished.
            /// </summary>
            public static readonly List<RoomServer> All = new List<RoomServer>();
            /// <summary>
            /// The room to join or create once the JoinLobby answer arrives.
            /// </summary>
            private string room;
            /// <summary>
            /// Null until the JoinGame answer arrives. Tests wait for it to become non-null as the
            /// sign that the server is in the room.
            /// </summary>
            public Hashtable RoomProperties;
            /// <summary>
            /// Every event received, in arrival order. Messages filters these, and the bot test
            /// reads Join events straight from this list.
            /// </summary>
            public readonly List<EventData> Events = new List<EventData>();

            /// <summary>
            /// Only starts the connection. Nothing further happens until Service is pumped, which
            /// Until does on every loop step.
            /// </summary>
            public RoomServer(string room)
            {
                this.room = room;
                AppVersion = Application.version;
                UserId = "server";
                // Connects to the EU region's master server. The JoinLobby answer that follows
                // drives the room join in OnOperationResponse.
                ConnectToRegionMaster("EU");
                // Registered before any answer comes back, so a server whose join is still pending
                // is disconnected too.
                All.Add(this);
            }

            /// <summary>
            /// The base handler runs first so State is updated before this reacts. The join takes
            /// two answers: JoinLobby leads to OpJoinOrCreateRoom, and JoinGame carries the joined
            /// room's properties.
            /// </summary>
            public override void OnOperationResponse(OperationResponse response)
            {
                base.OnOperationResponse(response);
                // Join-or-create works whichever side comes first. In the bot test the server
                // creates MatchMaking itself; in the veteran test it joins the room the client
                // made.
                if (response.OperationCode == OperationCode.JoinLobby)
                    OpJoinOrCreateRoom(room, new RoomOptions(), null, null);
                // In the veteran test, the rank 15 and elo 1512 the client put on the matchmaking
                // room are read from here.
                if (response.OperationCode == OperationCode.JoinGame)
                    RoomProperties = (Hashtable)response.Parameters[ParameterCode.GameProperties];
            }

            /// <summary>
            /// Stores every event instead of acting on it; tests inspect them afterwards.
            /// </summary>
            public override void OnEvent(EventData ev)
            {
                Events.Add(ev);
            }

            /// <summary>
            /// Rebuilt on each read from the events received so far, which are those dispatched by
            /// the last Service call. Code 15 is the code Send raises, and the client's own game
            /// messages, such as GameDataAck and PlayerButtonClick, arrive under it too.
            /// </summary>
            public List<Message> Messages
            {
                get { return Events.Where(e => e.Code == 15).Select(e => Message.Create(e.Parameters)).ToList(); }
            }

            /// <summary>
            /// Sends the Message as a Hashtable in a reliable event (the true argument) with code
            /// 15. Null options leave the receivers at Photon's default.
            /// </summary>
            public void Send(Message m)
            {
                loadBalancingPeer.OpRaiseEvent(15, m.ToHashtable(), true, null);
            }

            /// <summary>
            /// Calls Service on every step of LobbySession.RunUntil, because a LoadBalancingClient
            /// sends and dispatches only when serviced. The bool result is what the tests assert.
            /// </summary>
            public bool Until(Func<bool> done)
            {
                return LobbySession.RunUntil(() => { Service(); return done(); });
            }
        }

        /// <summary>Waits for the n-th "ProfileFlush" the lobby gets and hands the client the lobby's acknowledgement.</summary>
        private static void AnswerFlush(LobbySession session, int n)
        {
            // The count covers every ProfileFlush received so far, so n is cumulative. The second
            // call, with n = 2, waits for a new flush instead of matching the first one again.
            Assert.True(LobbySession.RunUntil(() => session.Lobby.Received.Count(m => m.Type == "ProfileFlush") >= n));
            // The acknowledgement goes out only after the flush is seen; the tests expect the
            // battle scene to follow it.
            Answer(Message.Create("ProfileFlush"));
        }

        private static bool InBattleScene()
        {
            return LobbySession.RunUntil(() => SceneManager.GetActiveScene().name == "Battle_castles");
        }

        /// <summary>
        /// Builds the searching panel with TimeOut and FightLauncher components and gives the
        /// launcher blank button and error containers, so those fields are set before Launch.
        /// </summary>
        private static FightLauncher NewLauncher()
        {
            return Place("panel - searching", null, -1, go =>
            {
                go.GetComponent<FightLauncher>().buttonsContainer = Blank("buttons");
                go.GetComponent<FightLauncher>().errorContainer = Blank("error");
            }, typeof(TimeOut), typeof(FightLauncher)).GetComponent<FightLauncher>();
        }

        [Fact]
        public void QuickMatchOfANewPlayerGoesToABotInAPrivateRoom()
        {
            using (var session = new LobbySession())
            {
                // Sets up the premise of the test: this profile has fewer than five battles,
                // unlike the 10 the veteran tests give it.
                Assert.True(session.Profile.numBattles < 5);
                GameManager.NextGameMode = EGameMode.Ranked;
                var launcher = NewLauncher();
                // Joined before Launch, so any client that came to matchmaking would show up as a
                // Join event.
                var matchmaking = new RoomServer("MatchMaking");
                Assert.True(matchmaking.Until(() => matchmaking.State == ClientState.Joined));

                launcher.Launch();
                AnswerFlush(session, 1);

                Assert.True(InBattleScene());
                Assert.True(GameManager.PlayAgainstBot);
                // A room id starting with "<player id>@" is the private room; the text after @
                // isn't checked.
                Assert.StartsWith(session.Profile.pub.id + "@", PhotonGameClient.RoomId);
                Assert.Equal("castles", PhotonGameClient.BattleConfig.sceneId);
                // Nobody else joined the matchmaking room.
                matchmaking.Service();
                // The Service call above dispatches any events still queued. Actor 1 is this
                // server, the first in the room it created, so a Join from any other actor number
                // would mean the client entered matchmaking.
                Assert.DoesNotContain(matchmaking.Events, e => e.Code == EventCode.Join && (int)e.Parameters[ParameterCode.ActorNr] != 1);
            }
        }

        [Fact]
        public void QuickMatchOfAVeteranJoinsMatchmakingAndFightsInTheAssignedRoom()
        {
            using (var session = new LobbySession())
            {
                // Ten battles take the player past the new-player path. Rank and elo are set to
                // the values that must appear on the matchmaking room.
                session.Profile.numBattles = 10;
                session.Profile.pub.rank = 15;
                session.Profile.pub.elo = 1512;
                GameManager.NextGameMode = EGameMode.Ranked;
                var launcher = NewLauncher();

                launcher.Launch();
                AnswerFlush(session, 1);

                // The client creates the matchmaking room with its rank and elo; the server joins it.
                var client = launcher.GetComponents<MonoBehaviour>().OfType<PhotonBaseClient>().Single();
                // Waits for the client first, so the room already exists with its properties when
                // the server joins it; if the server came first it would create a room without
                // them.
                Assert.True(LobbySession.RunUntil(() => client.IsConnected));
                var server = new RoomServer("MatchMaking");
                Assert.True(server.Until(() => server.RoomProperties != null));
                Assert.Equal(15, server.RoomProperties["rank"]);
                Assert.Equal(1512, server.RoomProperties["elo"]);

                var assign = Message.Create("MatchMakingAssignRoom");
                // Assigns room-42 with an empty teamId and the castles scene; the client must move
                // to that room.
                new MatchMakingResponse { roomId = "room-42", teamId = string.Empty, config = new BattleConfig { sceneId = "castles" } }.Serialize(assign);
                server.Send(assign);
                // The second flush: the first came at Launch, and this one follows the room
                // assignment.
                AnswerFlush(session, 2);

                Assert.True(InBattleScene());
                Assert.Equal("room-42", PhotonGameClient.RoomId);
                Assert.False(GameManager.PlayAgainstBot);
                Assert.Equal("room-42", session.Profile.currentBattle.matchmakingResponse.roomId);
                // The matchmaking client leaves Photon once the room is assigned.
                Assert.True(client.IsDisconnected);
            }
        }

        [Theory]
        [InlineData(10, true)]
        [InlineData(3600, false)]
        public void GameFlowRelaunchesABattleStartedWithinTheReconnectionWindow(int secondsAgo, bool relaunched)
        {
            using (var session = new LobbySession())
            {
                session.Profile.currentBattle = new CurrentBattle
                {
                    battleStart = DateTime.UtcNow.AddSeconds(-secondsAgo),
                    matchmakingResponse = new MatchMakingResponse { roomId = "room-7", teamId = string.Empty, config = new BattleConfig { sceneId = "castles" } }
                };
                // Casual differs from the Ranked used elsewhere, so the assertion on NextGameMode
                // shows the mode came from this stored value.
                PlayerPrefs.SetString("Reconnect.GameMode", EGameMode.Casual.ToString());

                SceneManager.LoadScene("GameFlow");

                if (relaunched)
                {
                    AnswerFlush(session, 1);
                    Assert.True(InBattleScene());
                    Assert.Equal("room-7", PhotonGameClient.RoomId);
                    Assert.True(PhotonGameClient.AddReconnect);
                    Assert.Equal(EGameMode.Casual, GameManager.NextGameMode);
                }
                else
                {
                    // Outside the window nothing is flushed, so no AnswerFlush is given and the
                    // flow must reach the main menu on its own.
                    Assert.True(LobbySession.RunUntil(() => SceneManager.GetActiveScene().name == "Main_Menu"));
                    Assert.False(PhotonGameClient.AddReconnect);
                    Assert.DoesNotContain(session.Lobby.Received, m => m.Type == "ProfileFlush");
                }
            }
        }
        [Fact]
        public void RestartAfterTheLobbyWasLostLogsInAgainAndGoesBackToThePendingBattle()
        {
            using (var session = new LobbySession())
            {
                // A veteran's battle that matchmaking assigned is under way when the lobby goes down.
                session.Profile.numBattles = 10;
                GameManager.NextGameMode = EGameMode.Ranked;
                NewLauncher().Launch();
                AnswerFlush(session, 1);
                var server = new RoomServer("MatchMaking");
                Assert.True(server.Until(() => server.RoomProperties != null));
                var assign = Message.Create("MatchMakingAssignRoom");
                new MatchMakingResponse { roomId = "room-42", teamId = string.Empty, config = new BattleConfig { sceneId = "castles" } }.Serialize(assign);
                server.Send(assign);
                AnswerFlush(session, 2);
                Assert.True(InBattleScene());
                // The error panel is placed and one frame is run before the lobby is stopped, so
                // the panel is in the scene when the loss is reported.
                var panel = Place<Hud_ErrorPanel>("panel - error");
                EngineLoop.Frame();
                // Kept to prove the restart builds a new ClientSession rather than reusing this
                // one.
                var lostSession = ClientSession.instance;

                // Stopping the lobby must bring up the error panel and drop the connection.
                session.Lobby.Stop();
                Assert.True(LobbySession.RunUntil(() => panel.gameObject.activeSelf));
                Assert.False(ClientSession.IsConnected);

                // The lobby is started again before the click, so the new login can reach it.
                session.Lobby.Start();
                panel.OnRestartClick();

                // The GameFlow scene's own session logs in again, the profile is loaded and the
                // flow goes back to the battle that was under way.
                Assert.True(LobbySession.RunUntil(() => session.Lobby.Received.Count(m => m.Type == "ProfileFlush") >= 3));
                // Two logins: one before the loss and one after the restart.
                Assert.Equal(2, session.Lobby.Received.Count(m => m.Type == "LoginExtended"));
                Assert.NotSame(lostSession, ClientSession.instance);
                Assert.True(ClientSession.IsConnected && PlayerProfile.IsLoaded);
                Answer(Message.Create("ProfileFlush"));
                // After the third flush is acknowledged, the client must return to room-42 with
                // the reconnect flag set and Ranked as the mode.
                Assert.True(LobbySession.RunUntil(() => PhotonGameClient.RoomId == "room-42" && SceneManager.GetActiveScene().name == "Battle_castles"));
                Assert.True(PhotonGameClient.AddReconnect);
                Assert.Equal(EGameMode.Ranked, GameManager.NextGameMode);
            }
        }

        [Fact]
        public void OnlineBattleStartsFromTheServersStartInfoAndRelaysThePlayersCommands()
        {
            using (var session = new LobbySession())
            {
                var config = new BattleConfig { sceneId = "castles" };
                GameManager.NextGameMode = EGameMode.Ranked;
                // Set directly, so loading the battle scene by itself starts the Photon game
                // client for room-9.
                PhotonGameClient.RoomId = "room-9";
                PhotonGameClient.BattleConfig = config;
                SceneManager.LoadScene("Battle_castles");

                // SceneManager.LoadScene completes on a later frame, so the GameManager object is
                // waited for rather than looked up at once.
                Assert.True(LobbySession.RunUntil(() => GameObject.Find("GameManager") != null));
                var client = GameObject.Find("GameManager").GetComponent<PhotonGameClient>();
                Assert.True(LobbySession.RunUntil(() => client.IsConnected));
                // The server joins only after the client has created the room, so it reads the
                // gamemode and cfg.scene properties the client set.
                var server = new RoomServer("room-9");
                Assert.True(server.Until(() => server.RoomProperties != null));
                Assert.Equal("Ranked", server.RoomProperties["gamemode"]);
                Assert.Equal("castles", server.RoomProperties["cfg.scene"]);

                // The server's start info: this player against a bot.
                var mode = GameModeFactory.Create(EGameMode.Ranked);
                var players = new List<LanePlayer> { new LocalPlayer(session.Profile.Copy()) };
                players.Add(mode.CreateBot(Content.Parser, 25, 1, PlayerTeam.Blue, players, false, config));
                var startInfo = Message.Create("GameStartInfo");
                // The seeded Random(1) makes the start info the same on every run.
                mode.CreateGameStartInfo(new System.Random(1), config, players, ContentParser.Create(), Content.Parser).Serialize(startInfo);
                server.Send(startInfo);

                // GameStart is sent only after the client's GameDataAck, and the simulation is
                // checked to exist at that point.
                Assert.True(server.Until(() => server.Messages.Any(m => m.Type == "GameDataAck")));
                var simulation = GameManager.Instance.GetSimulation();
                Assert.NotNull(simulation);
                server.Send(Message.Create("GameStart"));
                // Passing ten frames shows the simulation advances once GameStart arrives.
                Assert.True(server.Until(() => simulation.GetFrame() > 10));

                // A lane choice must reach the server as a PlayerButtonClick event.
                GameManager.Instance.SetMinionsLane(0);
                Assert.True(server.Until(() => server.Messages.Any(m => m.Type == "PlayerButtonClick")));
                var command = new PlayerCommand();
                command.ParseFromMessage(server.Messages.Last(m => m.Type == "PlayerButtonClick"));
                Assert.Equal(GameButton.SetMinionLane, command.buttonId);
                // The same SetMinionsLane(0) must arrive as lane 0 for a Red player and lane 1 for
                // any other team.
                Assert.Equal(GameManager.Instance.GetPlayerTeam() == PlayerTeam.Red ? 0 : 1, command.laneId);
            }
        }

        [Fact]
        public void ARefusedFriendChallengeIsCancelledAndShownAsRejected()
        {
            using (var session = new LobbySession())
            {
                // The friends UI the challenge flow touches is built from empty objects and
                // labels, so none of its fields are null.
                Blank<FriendsManager>("FriendsManager");
                Blank<PanelHeaderManager>("PanelHeader");
                Place<DynamicPanelsController>("DynamicPanels", p =>
                {
                    p.MasterFolder = Blank("MasterFolder");
                    p.panelFriendProfile = Blank("panel - friend profile");
                }, -1);

                var waitingRoom = Blank("panel - friends challenge");
                var room = waitingRoom.AddComponent<FriendsChallengeManager>();
                room.LabelWaiting = Blank<UILabel>("label - waiting");
                room.LabelWaitingFriend = Blank<UILabel>("label - waiting friend");
                room.LabelFriendsOnline = Blank<UILabel>("label - friends online");
                room.TextFriendsOnline = Blank("text - friends online");
                room.LabelFriendJoined = Blank("label - friend joined");
                room.LabelFriendRejected = Blank("label - friend rejected");
                room.buttonNextTeam = Blank<UIButton>("button - next team");
                room.buttonNextTeam.gameObject.AddComponent<ChangeTeamButton>();
                room.buttonPrevTeam = Blank<UIButton>("button - previous team");
                room.buttonPrevTeam.gameObject.AddComponent<ChangeTeamButton>();

                var challenge = Place<ChallengeClient>("ChallengeClient", c =>
                {
                    c.PanelNotification = Blank("panel - notification");
                    c.PanelNotification.AddComponent<NotificationController>();
                    c.PanelFriendsChallenge = waitingRoom;
                }, -1);
                // One frame lets the placed components start before the challenge is sent.
                EngineLoop.Frame();

                challenge.ChallengeFriend("friend-1");
                // Argument 0 of the lobby's ChallengeRequest carries the friend's id.
                var request = session.Request("ChallengeRequest");
                Assert.Equal("friend-1", request.GetString(0));
                Assert.Equal(EGameMode.Challenge, GameManager.NextGameMode);

                // The lobby's rejection for friend-1 must make the client cancel the request, show
                // the rejected label and clear its challenge state.
                Answer(Message.Create("ChallengeRequestRejected", "friend-1"));

                var cancel = session.Request("ChallengeRequestCancel");
                Assert.Equal("friend-1", cancel.GetString(0));
                Assert.True(room.LabelFriendRejected.activeSelf);
                Assert.False(FriendsChallengeManager.IsPlaying);
                Assert.Equal(string.Empty, challenge.ChallengeRequestId);
            }
        }

        [Fact]
        public void SpectatingAFriendWatchesTheBattleTheSpectatorServerSendsToItsWinner()
        {
            using (var session = new LobbySession())
            {
                SpectatorGameClient.StartSpectateUser("friend-2");
                var request = session.Request("Spectator.BattleDetails");
                Assert.Equal("friend-2", request.GetString(0));

                // The answer names the castles scene, the one InBattleScene waits for.
                Answer(Message.Create("Spectator.BattleDetailsAnswer", "castles"));
                AnswerFlush(session, 1);

                Assert.True(InBattleScene());

                // The watcher reaches the spectator server the lobby's login answer named.
                var spectator = session.Lobby.Spectator;
                // friend-2 appearing in Viewed shows the watcher asked the spectator server for
                // that user.
                Assert.True(LobbySession.RunUntil(() => spectator.Viewed.Contains("friend-2")));
                Assert.NotNull(GameManager.Instance.GetComponent<SpectatorGameClient>());

                // The game server's part: the friend's battle, two bots, restored to the watcher
                // part way, then its commands, its state every 20 steps and its result.
                var mode = GameModeFactory.Create(EGameMode.Ranked);
                var players = BattleTests.TwoBots(mode);
                GameStartInfo info;
                // The same two-bot setup BattleTests uses; info receives the start info the
                // watcher is restored from.
                var battle = BattleTests.Create(mode, players, 5, out info);
                var commands = new List<PlayerCommand>();
                // Copies each server command as the battle produces it, so both the restore and
                // the later sends carry the same inputs.
                battle.OnEvent += (sender, e) => { if (e.serverCommand != null) commands.Add(e.serverCommand.Copy()); };
                // 600 frames are played before the restore, so the watcher joins part way rather
                // than at frame 0.
                while (battle.GetFrame() < 600)
                    BattleTests.Step(battle, players);
                var restore = new GameStateRestore { startInfo = info, commands = commands.ToList(), state = battle.GetGameState() };
                GameStateUpdate restored = null;
                // The listener reads the watcher's state the moment the restore is applied. It is
                // removed in finally so it can't outlive the test.
                Action onRestored = () => restored = GameManager.Instance.GetSimulation().GetGameState();
                Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_RESTORED, onRestored);
                try
                {
                    var message = Message.Create("GameStateRestore");
                    restore.Serialize(message);
                    // Send must report exactly 1 for the single watcher of friend-2.
                    Assert.Equal(1, spectator.Send("friend-2", message));
                    Assert.True(LobbySession.RunUntil(() => restored != null));
                }
                finally { Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_RESTORED, onRestored); }
                // Joins each unit's id, lane and x position into one comma-separated string, so
                // two states can be compared in a single assertion.
                Func<GameStateUpdate, string> units = s => string.Join(",", s.units.Select(u => u.id + "@" + u.lane + ":" + u.posx));
                Assert.Equal(restore.state.frame, restored.frame);
                Assert.Equal(units(restore.state), units(restored));

                // The server keeps the watcher's pace; the battle's end is sent once it is over.
                var watched = GameManager.Instance.GetSimulation();
                // sent counts the commands already forwarded; synced is the frame of the last
                // state sent.
                int sent = commands.Count, synced = battle.GetFrame();
                bool over = false;
                Action<Message> send = m => spectator.Send("friend-2", m);
                Assert.True(EngineLoop.RunUntil(() =>
                {
                    // The battle steps only while it is behind the watcher, or freely once the
                    // watcher has finished, so the server never runs ahead of what is being
                    // watched.
                    while (!battle.Finished() && (battle.GetFrame() < watched.GetFrame() || watched.Finished()))
                        BattleTests.Step(battle, players);
                    // Forwards only the commands made since the last pass; ToList takes a copy
                    // before sending.
                    foreach (var command in commands.Skip(sent).ToList())
                    {
                        var create = Message.Create("ServerCreateCommand");
                        command.Serialize(create);
                        send(create);
                    }
                    sent = commands.Count;
                    // A state goes out every 20 frames (synced 600 sends again at 620) and once
                    // more when the battle ends. Because && binds tighter than ||, the end case is
                    // Finished() && !over.
                    if (battle.GetFrame() >= synced + 20 || battle.Finished() && !over)
                    {
                        var update = Message.Create("GameStateUpdate");
                        battle.GetGameState().Serialize(update);
                        send(update);
                        synced = battle.GetFrame();
                    }
                    // over makes GameFinished go out a single time.
                    if (battle.Finished() && !over)
                    {
                        var finished = Message.Create("GameFinished");
                        new GameResult { winner = battle.GetWinner() }.Serialize(finished);
                        send(finished);
                        over = true;
                    }
                    return GameManager.Instance.IsFinished;
                }, 20000));

                // The watcher must report the battle's winner and reach at least the frame the
                // battle ended on.
                Assert.Equal(battle.GetWinner(), GameManager.Instance.GameResult.winner);
                Assert.True(GameManager.Instance.GetSimulation().GetFrame() >= battle.GetFrame());
            }
        }

        [Fact]
        public void AReplayFromTheLobbyIsResimulatedToTheRecordedEnd()
        {
            // A battle of two bots as BattleTests runs one, its commands recorded with their frames.
            var mode = GameModeFactory.Create(EGameMode.Ranked);
            var players = BattleTests.TwoBots(mode);
            var replay = new Replay();
            var simulation = BattleTests.Create(mode, players, 5, out replay.startInfo);
            // Capped at 36000 frames; the assertion after the loop confirms the battle finished
            // within the cap.
            while (!simulation.Finished() && simulation.GetFrame() < 36000)
            {
                foreach (var player in players)
                {
                    var command = player.GetCommand(simulation);
                    // A player with no command this frame records nothing.
                    if (command == null)
                        continue;
                    // Each command is injected before Step and a copy is recorded, so the replay
                    // carries the same inputs in the same order.
                    simulation.InjectInput(command);
                    replay.commands.Add(command.Copy());
                }
                simulation.Step();
            }
            Assert.True(simulation.Finished());

            using (var session = new LobbySession())
            {
                ReplayGameClient.LaunchReplay(session.Profile.pub.id, "replay-1");
                var request = session.Request("ReplayGet");
                // Argument 1 of ReplayGet carries the replay id.
                Assert.Equal("replay-1", request.GetString(1));

                var answer = Message.Create("ReplayGetAnswer");
                replay.Serialize(answer);
                Answer(answer);
                AnswerFlush(session, 1);
                Assert.True(InBattleScene());
                Assert.True(LobbySession.RunUntil(() => GameObject.Find("GameManager") != null));

                // What the replay's own simulation broadcasts: its last state and the result.
                GameResult result = null;
                GameStateUpdate state = null;
                // Subscribed once the scene is up. state is overwritten on each update, so it ends
                // as the last one received, while result keeps only the first GameFinished.
                GameObject.Find("GameManager").GetComponent<ReplayGameClient>().OnMessage += (sender, m) =>
                {
                    if (m.Type == "GameStateUpdate")
                    {
                        state = new GameStateUpdate();
                        state.ParseFromMessage(m);
                    }
                    else if (m.Type == "GameFinished" && result == null)
                    {
                        result = new GameResult();
                        result.ParseFromMessage(m);
                    }
                };
                // A time scale of 20 speeds the replay up, and the wait allows 36000 / 16 = 2250
                // loop steps.
                ReplayGameClient.SetTimeScale(20f);
                Assert.True(EngineLoop.RunUntil(() => result != null, 36000 / 16));

                Assert.Equal(simulation.GetWinner(), result.winner);
                // The same final frame and the same unit string as the recorded run show the
                // replay resimulated the battle exactly.
                Assert.Equal(simulation.GetFrame(), state.frame);
                Func<GameStateUpdate, string> units = s => string.Join(",", s.units.Select(u => u.id + "@" + u.lane + ":" + u.posx));
                Assert.Equal(units(simulation.GetGameState()), units(state));
            }
        }
    }
}
