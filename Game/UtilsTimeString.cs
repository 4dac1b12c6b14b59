/*
 * Turns a remaining duration into a localized string, measured against CurrentServerTime rather
 * than the device clock. Every overload reduces its input to a TimeSpan and passes it to
 * GetRemainingTimeStringImpl, which reports through ended whether time is up and returns an empty
 * string when it is.
 */
using System;

using InGame.Utils;

/// <summary>
/// Handles creation of remaining time strings, using real server time.
/// </summary>
public class UtilsTimeString
{

    public static string GetRemainingTimeString(DateTime endTime)
    {
        bool ended;
        return GetRemainingTimeString(endTime, out ended);
    }

    public static string GetRemainingTimeString(TimeSpan remaining)
    {
        bool ended;
        return GetRemainingTimeStringImpl(remaining, out ended);
    }

    public static string GetRemainingTimeString(DateTime endTime, out bool ended)
    {
        DateTime now = CurrentServerTime.Instance.now();
        TimeSpan remaining = endTime - now;
        return GetRemainingTimeStringImpl(remaining, out ended);
    }

    static string GetRemainingTimeStringImpl(TimeSpan remaining, out bool ended)
    {
        ended = (remaining.TotalMilliseconds<=0);
        // One second is added before formatting, so a span under one second is formatted as at
        // least one second rather than as zero.
        remaining = remaining.Add(TimeSpan.FromSeconds(1));
        return (ended ? string.Empty : InGame.Utils.LocUtils.FormatLocalize(remaining));
    }

    public static string GetRemainingTimeString(DateTime startTime, float durationHours, out bool ended)
    {
        DateTime now = CurrentServerTime.Instance.now();
        // Here the end point is derived from the start time plus durationHours, through
        // Utils.GetRemainingTime.
        TimeSpan remaining = InGame.Utils.Utils.GetRemainingTime(durationHours, startTime, now);
        return GetRemainingTimeStringImpl(remaining, out ended);
    }
}
