// Stand-in for DDNA (DeltaDNA analytics SDK): keeps the settings and the user id it is started with; events are dropped, nothing is sent.
using System;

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
        }
    }
}
