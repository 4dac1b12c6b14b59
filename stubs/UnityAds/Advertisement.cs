// Stand-in for UnityEngine.Advertisements (Unity Ads): supported on Android and iPhone, an ad is ready once initialised, and a shown ad never ends by itself: only a test's own call (EndShow) ends it and calls the game back.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
        public string gamerSid { get; set; }
    }

    public static class Advertisement
    {
        private static ShowOptions showing;

        public static bool isSupported
        {
            get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        public static bool isInitialized { get; private set; }

        public static bool testMode { get; private set; }

        /// <summary>Stand-in only: the game id given to Initialize.</summary>
        public static string gameId { get; private set; }

        /// <summary>True while an ad shows and a test has not ended it.</summary>
        public static bool isShowing { get; private set; }

        /// <summary>Stand-in only: the placement of the ad showing (or last shown).</summary>
        public static string shownPlacement { get; private set; }

        /// <summary>Stand-in only: the options of the ad showing (or last shown).</summary>
        public static ShowOptions shownOptions { get { return showing; } }

        public static void Initialize(string gameId, bool testMode)
        {
            Advertisement.gameId = gameId;
            Advertisement.testMode = testMode;
            isInitialized = isSupported;
        }

        public static bool IsReady()
        {
            return IsReady(null);
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized && !isShowing;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            if (!IsReady(placementId))
            {
                if (options != null && options.resultCallback != null)
                    options.resultCallback(ShowResult.Failed);
                return;
            }
            showing = options;
            shownPlacement = placementId;
            isShowing = true;
        }

        /// <summary>Stand-in only, for a test: the ad showing ends with this result.</summary>
        public static void EndShow(ShowResult result)
        {
            if (!isShowing)
                return;
            isShowing = false;
            if (showing != null && showing.resultCallback != null)
                showing.resultCallback(result);
        }
    }
}
