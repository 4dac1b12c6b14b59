// Stand-in for UnityEngine.Application (Unity engine): an Android player whose data folder is a temporary folder.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Portuguese = 28, Russian = 30, Spanish = 34, Unknown = 42 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string dataPath = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>A temporary folder; the start or a test may point it elsewhere.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }

        /// <summary>
        /// Both this path and streamingAssetsPath give the same folder as persistentDataPath,
        /// unlike Unity, where each has its own folder.
        /// </summary>
        public static string temporaryCachePath { get { return persistentDataPath; } }
        public static string streamingAssetsPath { get { return persistentDataPath; } }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string version { get; set; } = "1.0.0";
        public static string unityVersion { get { return "standin"; } }
        public static string identifier { get { return "com.lanes.game"; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = 60;
        public static bool runInBackground { get; set; }

        /// <summary>True once the game asked to quit.</summary>
        public static bool quitRequested { get; private set; }

        /// <summary>
        /// Nothing closes: Quit only sets quitRequested and logs, while the Unity player exits.
        /// OpenURL and CaptureScreenshot likewise only log.
        /// </summary>
        public static void Quit() { quitRequested = true; Debug.Log("Application.Quit"); }
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
        public static void CaptureScreenshot(string filename) { Debug.Log("Application.CaptureScreenshot " + filename); }
        public static void CaptureScreenshot(string filename, int superSize) { CaptureScreenshot(filename); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            // A handler that throws is reported and the others still run, as in the Unity player.
            foreach (LogCallback handler in (logMessageReceived?.GetInvocationList() ?? new Delegate[0]).Concat(logMessageReceivedThreaded?.GetInvocationList() ?? new Delegate[0]))
            {
                try { handler(condition, stackTrace, type); }
                catch (Exception e) { lock (Console.Out) Console.WriteLine("Exception in a log handler: " + e); }
            }
        }
    }
}
