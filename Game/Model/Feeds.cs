/*
 * Stores when the player last read the feed by parsing a date string into the profile.
 */
using System;

namespace Model
{
    public class Feeds
    {
        public const string MARK_AS_READ = "MarkAsRead";

        public static void MarkAsRead(ServiceMessages.PlayerProfileData profile, string date)
        {
            // Invariant culture stops device locale from changing the parse; malformed text throws
            // FormatException.
            profile.last_feed = DateTime.Parse(date, System.Globalization.CultureInfo.InvariantCulture);            
        }
    }
}
