/*
 * Formats time spans as short countdown text with localized unit suffixes, and truncates DateTime
 * values to a tick resolution. The public entry points turn seconds into a TimeSpan where needed
 * and pass it to one of three private formatters. Each formatter picks the largest nonzero unit
 * and gets its suffix from abr, which looks it up through InGame.Utils.LocUtils.Localize.
 * printCountDown shows two units, printHigherDigitCountDown shows one, and printPreviewCountDown
 * also drops a second unit that is zero.
 */
using System;

public static class DateTimeTools
{
    /// <summary>
    /// Picks which localized suffix abr returns.
    /// </summary>
    enum Type
    {        
        Days,
        Hours,
        Minutes,
        Seconds
    }

    /// <summary>
    /// Subtracts the remainder and keeps Kind; passing TimeSpan.TicksPerMinute drops the seconds. A
    /// resolution of zero throws DivideByZeroException.
    /// </summary>
    public static DateTime Truncate(this DateTime date, long resolution)
    {
        return new DateTime(date.Ticks - (date.Ticks % resolution), date.Kind);
    }

    public static string countDownDHMS(double elapsed_time)
    {
        var t = TimeSpan.FromSeconds(elapsed_time);
        return printCountDown(t);
    }

    public static string countDownHigherDigit(double elapsed_time)
    {
        var t = TimeSpan.FromSeconds(elapsed_time);
        return printHigherDigitCountDown(t);
    }

    public static string countDownDHMS(TimeSpan t)
    {
        return printCountDown(t);
    }

    public static string previewCountDown(TimeSpan t)
    {
        return printPreviewCountDown(t);
    }

    static string printCountDown(TimeSpan t)
    {

        // Each later test only runs after the earlier units were zero. For example, 1 day 3 hours
        // gives "1" + day suffix + " 03" + hour suffix; "{1:00}" pads the smaller unit to two
        // digits.
        if (t.Days != 0)
            return string.Format("{0:##}" + abr(Type.Days) + " {1:00}" + abr(Type.Hours), t.Days, t.Hours);
        else if (t.Days == 0 && t.Hours != 0)
            return string.Format("{0:##}" + abr(Type.Hours) + " {1:00}" + abr(Type.Minutes), t.Hours, t.Minutes);
        else if (t.Hours == 0 && t.Minutes != 0)
            return string.Format("{0:##}" + abr(Type.Minutes) + " {1:00}" + abr(Type.Seconds), t.Minutes, t.Seconds);
        else if (t.Minutes == 0 && t.Seconds != 0)
            return string.Format("{0:##}" + abr(Type.Seconds), t.Seconds);

        // This is reached when days, hours, minutes and seconds are all zero; milliseconds are
        // ignored, so 0.5 seconds also gives the literal "0s".
        return "0s";
    }

    static string printHigherDigitCountDown(TimeSpan t)
    {
        // Shows only the largest nonzero unit without padding, so 90 minutes gives "1" + hour
        // suffix.
        if (t.Days != 0)
            return string.Format("{0}" + abr(Type.Days), t.Days);
        else if (t.Days == 0 && t.Hours != 0)
            return string.Format("{0}" + abr(Type.Hours), t.Hours);
        else if (t.Hours == 0 && t.Minutes != 0)
            return string.Format("{0}" + abr(Type.Minutes), t.Minutes);
        else if (t.Minutes == 0 && t.Seconds != 0)
            return string.Format("{0}" + abr(Type.Seconds), t.Seconds);
        return "0s";
    }

    static string printPreviewCountDown(TimeSpan t)
    {
        // Units below the second one shown are ignored. 2 days 5 hours gives "2d 05h" with
        // localized suffixes, and 2 days 0 hours gives only the days.
        if (t.Days != 0 && t.Hours != 0)
            return string.Format("{0:##}" + abr(Type.Days) + " {1:00}" + abr(Type.Hours), t.Days, t.Hours);
        else if (t.Days != 0 && t.Hours == 0)
            return string.Format("{0:##}" + abr(Type.Days), t.Days);
        else if (t.Hours != 0 && t.Minutes != 0)
            return string.Format("{0:##}" + abr(Type.Hours) + " {1:00}" + abr(Type.Minutes), t.Hours, t.Minutes);
        else if (t.Hours != 0 && t.Minutes == 0)
            return string.Format("{0:##}" + abr(Type.Hours), t.Hours);
        else if (t.Minutes != 0 && t.Seconds != 0)
            return string.Format("{0:##}" + abr(Type.Minutes) + " {1:00}" + abr(Type.Seconds), t.Minutes, t.Seconds);
        else if (t.Minutes != 0 && t.Seconds == 0)
            return string.Format("{0:##}" + abr(Type.Minutes), t.Minutes);
        else if (t.Seconds != 0)
            return string.Format("{0:##}" + abr(Type.Seconds), t.Seconds);

        // A zero span gives an empty string here, while the other formatters return "0s".
        return string.Empty;
    }

    /// <summary>
    /// All four Type values are handled; any other value returns an empty suffix.
    /// </summary>
    static string abr(Type t)
    {
        string s = string.Empty;

        switch (t)
        {
            case Type.Days: s = InGame.Utils.LocUtils.Localize("TID_GEN_TIME_DAYS_ONE"); break;
            case Type.Hours: s = InGame.Utils.LocUtils.Localize("TID_GEN_TIME_HOURS_ONE"); break;
            case Type.Minutes: s = InGame.Utils.LocUtils.Localize("TID_GEN_TIME_MINUTES_ONE"); break;
            case Type.Seconds: s = InGame.Utils.LocUtils.Localize("TID_GEN_TIME_SECONDS_ONE"); break;
        }

        return s;
    }
}
