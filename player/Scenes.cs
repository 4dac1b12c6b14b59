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

        public static void Register()
        {
            EngineLoop.RegisterScene("Splash", () =>
            {
                var splash = new GameObject("Splash").AddComponent<Splash>();
                splash.delay = SplashDelay;
            });
        }
    }
}
