using Lanes;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The host's part that the engine's scene files play in Unity: for each scene name the code
    /// loads, the root objects and components the code expects to find in it.
    /// </summary>
    public static class Scenes
    {
        /// <summary>Seconds the splash screen holds before GameFlow is activated.</summary>
        public const float SplashDelay = 1.5f;

        /// <summary>
        /// Registers the scenes and points the lobby's host name at the lobby stand-in on this
        /// machine: the session's address look-up then gives the lobby's TCP address, and the tables
        /// the code fetches by HTTP (content.example) come from it. The country
        /// look-up's host is pointed at it too, where it finds nothing, so no request leaves the
        /// machine.
        /// </summary>
        public static void Register(Lobby.LobbyServer lobby)
        {
            WWW.HostOverrides["lobby.example"] = "127.0.0.1:" + lobby.AddressPort;
            WWW.HostOverrides["geoip.nekudo.com"] = "127.0.0.1:" + lobby.AddressPort;
            WWW.HostOverrides["content.example"] = "127.0.0.1:" + lobby.AddressPort;

            EngineLoop.RegisterScene("Splash", () =>
            {
                var splash = new GameObject("Splash").AddComponent<Splash>();
                splash.delay = SplashDelay;
            });

            EngineLoop.RegisterScene("GameFlow", () =>
            {
                // The scene holds the session with the profile on every load, as the engine's scene
                // does: the new session logs in again (or takes over the open connection) and the
                // older one, kept across scenes, retires itself in its Update. The tracking and the
                // tutorial live across scenes on their own objects: the code keeps the first of each
                // and a later copy destroys itself.
                var session = new GameObject("ClientSession");
                session.SetActive(false);
                session.AddComponent<ClientSession>();
                Object.DontDestroyOnLoad(session);
                session.AddComponent<PlayerProfile>();
                session.SetActive(true);
                new GameObject("TrackingClient").AddComponent<TrackingClient>();
                new GameObject("Tutorial").AddComponent<Tutorial>();
                new GameObject("GameFlow").AddComponent<GameFlow>();
            });
            BattleScene.Register();
        }
    }
}
