// Stand-in for the Vungle SDK Unity plug-in (Vungle): an ad is available once initialised, and a played ad never ends by itself: only a test's own call (EndAd) ends it and raises onAdFinishedEvent.
using System;
using System.Collections.Generic;

public class AdFinishedEventArgs
{
    public bool WasCallToActionClicked { get; set; }
    public bool IsCompletedView { get; set; }
    public double TimeWatched { get; set; }
    public double TotalDuration { get; set; }
}

public static class Vungle
{
    public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

    private static bool initialized;

    /// <summary>True while an ad plays and a test has not ended it.</summary>
    public static bool isPlaying { get; private set; }

    /// <summary>Stand-in only: the options of the ad playing (or last played).</summary>
    public static Dictionary<string, object> playedOptions { get; private set; }

    /// <summary>Stand-in only: true between onPause and onResume.</summary>
    public static bool isPaused { get; private set; }

    public static void init(string androidAppId, string iosAppId, string winAppId = "")
    {
        initialized = true;
    }

    public static bool isAdvertAvailable()
    {
        return initialized && !isPlaying;
    }

    public static void playAdWithOptions(Dictionary<string, object> options)
    {
        if (!isAdvertAvailable())
            return;
        playedOptions = options;
        isPlaying = true;
    }

    public static void onPause()
    {
        isPaused = true;
    }

    public static void onResume()
    {
        isPaused = false;
    }

    /// <summary>Stand-in only, for a test: the ad playing ends, raising onAdFinishedEvent with these figures.</summary>
    public static void EndAd(AdFinishedEventArgs args)
    {
        if (!isPlaying)
            return;
        isPlaying = false;
        if (onAdFinishedEvent != null)
            onAdFinishedEvent(args);
    }
}
