// Stand-in for UnityEngine.Time (Unity engine): the frame clock that EngineLoop advances.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static float timeSinceLevelLoadStart;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity smooths deltaTime over several frames; here it is just the last frame's deltaTime.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float fixedUnscaledTime { get { return fixedTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static int captureFramerate { get; set; }
        public static float maximumDeltaTime { get; set; } = 0.333f;
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static float timeSinceLevelLoad { get { return time - timeSinceLevelLoadStart; } }

        /// <summary>
        /// Unity caps deltaTime at maximumDeltaTime; this method applies no cap.
        /// </summary>
        internal static void Advance(float frameTime)
        {
            unscaledDeltaTime = frameTime;
            unscaledTime += frameTime;
            deltaTime = frameTime * timeScale;
            time += deltaTime;
        }

        internal static void ResetClock()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = timeSinceLevelLoadStart = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
