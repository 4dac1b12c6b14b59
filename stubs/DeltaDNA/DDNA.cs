// Stand-in for DDNA (DeltaDNA analytics SDK): keeps the settings and the user id it is started with, and the events it is handed in a list; nothing is sent.
using System;
using System.Collections.Generic;

namespace DeltaDNA
{
    public class DDNA
    {
        private static readonly DDNA instance = new DDNA();

        public static DDNA Instance { get { return instance; } }

        private Func<DateTime?> timestampFunc;

        public string ClientVersion { get; set; }

        public string EnvironmentKey { get; private set; }

        public string CollectURL { get; private set; }

        public string EngageURL { get; private set; }

        public string UserID { get; private set; }

        public bool HasStarted { get; private set; }

        /// <summary>The events recorded this run, in order (a GameEvent, a Transaction ...).</summary>
        public readonly List<object> Events = new List<object>();

        /// <summary>A new run of the engine: not started, nothing recorded.</summary>
        internal static void Reset()
        {
            instance.ClientVersion = instance.EnvironmentKey = instance.CollectURL = instance.EngageURL = instance.UserID = null;
            instance.HasStarted = false;
            instance.timestampFunc = null;
            instance.Events.Clear();
        }

        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            EnvironmentKey = envKey;
            CollectURL = collectURL;
            EngageURL = engageURL;
            UserID = userID;
            HasStarted = true;
        }

        public void SetTimestampFunc(Func<DateTime?> func)
        {
            timestampFunc = func;
        }

        public void RecordEvent<T>(T gameEvent) where T : GameEvent<T>
        {
            Events.Add(gameEvent);
        }
    }
}
