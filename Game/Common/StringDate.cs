/*
 * Converts among DateTime values, invariant-culture text and DBTimestamp doubles, which count
 * seconds from the Epoch of 1970-01-01 00:00:00. StringFromDBTimestamp and DBTimestampFromString
 * chain through the DateTime form, so text always passes through String or DateTime.
 */
using System;
using System.Globalization;

namespace Common
{
    public static class StringDate
    {
        /// <summary>
        /// Built on the first read of Formats; the order matters because String always writes with
        /// the first pattern, the seven-digit fraction.
        /// </summary>
        private static string[] dateFormats = null;

        private static string[] Formats
        {
            get
            {
                if (dateFormats == null)
                    dateFormats = new string[] { "yyyy-MM-dd HH:mm:ss.fffffff", "yyyy-MM-dd HH:mm:ss.ffff" };

                return dateFormats;
            }
        }

        private static DateTime? epoch = null;

        public static DateTime Epoch
        {
            get
            {
                if (!epoch.HasValue)
                    epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

                return epoch.Value;
            }
        }

        /// <summary>
        /// ParseExact accepts either pattern, so text with exactly seven or exactly four fraction
        /// digits parses; any other fraction length or layout throws FormatException.
        /// </summary>
        public static DateTime DateTime(string str)
        {
            return System.DateTime.ParseExact(str, Formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static string String(DateTime dateTime)
        {
            // The invariant culture is passed here, so separators match the invariant parse.
            return dateTime.ToString(Formats[0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds the seconds to Epoch; for example 1.5 gives 1970-01-01 00:00:01.5, which
        /// StringFromDBTimestamp writes as 1970-01-01 00:00:01.5000000.
        /// </summary>
        public static DateTime DateTimeFromDBTimestamp(double timestamp)
        {
            return Epoch.AddSeconds(timestamp);
        }

        public static string StringFromDBTimestamp(double timestamp)
        {
            return String(DateTimeFromDBTimestamp(timestamp));
        }

        public static double DBTimestampFromString(string timestamp)
        {
            return DBTimestampFromDateTime(DateTime(timestamp));
        }

        /// <summary>
        /// Subtracts Epoch and returns the whole difference in seconds with its fraction kept;
        /// dates before 1970 give negative values.
        /// </summary>
        public static double DBTimestampFromDateTime(DateTime date)
        {
            return (date - Epoch).TotalSeconds;
        }
    }
}
