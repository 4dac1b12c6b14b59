using System;
using System.IO;
using System.Linq;
using Lanes;
using Lobby;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>
    /// A new player on a fresh device, started as the host starts it: the lobby stand-in on this
    /// machine, the scenes the start registers, and the GameFlow scene run until the profile and
    /// the content are loaded. The tutorial is off unless asked for, so GameFlow goes on to
    /// Main_Menu, where the screens live.
    /// </summary>
    public sealed class LobbySession : IDisposable
    {
        public readonly LobbyServer Lobby;

        /// <param name="device">An earlier session's data folder: the player restarts on that device, its PlayerPrefs kept.</param>
        public LobbySession(bool tutorial = false, string device = null)
        {
            EngineLoop.Reset();
            EngineLoop.RealTime = false;
            Application.persistentDataPath = device ?? Path.Combine(Path.GetTempPath(), "lanes-test-" + Guid.NewGuid().ToString("N"));
            if (device == null)
                PlayerPrefs.DeleteAll();
            // The player starts with fresh statics: no profile cached from the last run (a static the
            // app's end clears), no battle on the way, the launch settings as the program starts with them.
            typeof(PlayerProfile).GetField("s_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // Nor the lobby's clock an earlier run was told: the device clock until the lobby answers.
            foreach (string field in new[] { "offset", "loaded" })
            {
                var clock = typeof(CurrentServerTime).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                clock.SetValue(CurrentServerTime.Instance, Activator.CreateInstance(clock.FieldType));
            }
            GameManager.NextGameMode = Common.EGameMode.Singleplayer;
            GameManager.PlayAgainstBot = false;
            PhotonGameClient.RoomId = string.Empty;
            PhotonGameClient.BattleConfig = null;
            PhotonGameClient.AddReconnect = false;
            GameFlow.NextScene = "Main_Menu";
            PanelTournamentManager.data = null;
            InGame.Utils.LocUtils.Invalidate();
            PlayerPrefs.SetString("tutorial", tutorial.ToString());
            Lobby = new LobbyServer(LobbyServer.FindContentFolder());
            Lobby.Start();
            Player.Scenes.Register(Lobby);
            SceneManager.LoadScene("GameFlow");
            if (!RunUntil(() => PlayerProfile.IsLoaded && Downloader.AllDownloaded && ClientSession.IsConnected))
                throw new TimeoutException("The session did not load the profile and the content");
        }

        public PlayerProfileData Profile { get { return PlayerProfile.Instance.data; } }

        /// <summary>Runs frames, sleeping a little so the lobby's answers arrive, until done() or about 10 s.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                EngineLoop.Frame();
                System.Threading.Thread.Sleep(5);
            }
            return done();
        }

        /// <summary>Waits for the lobby to receive a request of that type; the last one, or null.</summary>
        public Message Request(string type)
        {
            RunUntil(() => Lobby.Received.Any(m => m.Type == type), 400);
            return Lobby.Received.LastOrDefault(m => m.Type == type);
        }

        public void Dispose()
        {
            if (ClientSession.instance != null)
                ClientSession.instance.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
            EngineLoop.Reset();
            Lobby.Dispose();
        }
    }
}
