/*
 * Resolves text IDs to display strings, preferring a dictionary parsed from downloaded content for
 * the active language, then the I2 term store, then the ID itself. LoadContent builds that
 * dictionary once, and it is rebuilt only after Invalidate clears the Downloaded flag. SetLanguage
 * swaps the dictionary and also updates I2 and the saved "language" preference. The parameter
 * overloads all go through the single-ID Localize and fill the "{0}" to "{2}" placeholders by
 * plain string replacement. FormatLocalize turns a TimeSpan into a compact duration and then
 * replaces its unit letters with localized unit words.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lanes;
using InGame.Utils;
using UnityEngine;
using I2.Loc;

namespace InGame.Utils
{
    public static class LocUtils
    {
		public static string ContentBucket = "dorrinia.lanes.content.prod";
        /// <summary>
        /// Both thresholds are second counts compared against TotalSeconds: 300 seconds is five
        /// minutes and 172800 seconds is two days.
        /// </summary>
        public const int THRESHOLD_DISPLAY_SECONDS = 300;
        public const int THRESHOLD_DISPLAY_DAYS = 172800;

		/// <summary>
		/// Becomes true in LoadContent and false only through Invalidate; labels check it before
		/// localizing.
		/// </summary>
		public static bool Downloaded { get; private set;}

        static LocalizationParser parser;
		static Dictionary<string, string> activeDict;

		// parses the incoming content text once and records it as the localization
		public static void LoadContent(string text)
		{
			// Later calls are ignored while the flag is set, so new content text only takes effect
			// after Invalidate.
			if(!LocUtils.Downloaded)
			{
				LocUtils.parser = new LocalizationParser(text);
				LocUtils.activeDict = LocUtils.parser.GetDictionary(LocalizationManager.CurrentLanguageCode);
				LocUtils.Downloaded = true;	
			}
		}

		// handling an invalidation by force
		public static void Invalidate()
		{
			// The parser and active dictionary are kept, so lookups keep using the old content
			// until LoadContent runs again.
			LocUtils.Downloaded = false;
		}
        public static bool HasLanguage(string code)
        {
            // Depends on the parser created by LoadContent.
            return parser.HasLanguage(code);
        }
        public static void SetLanguage(string code)
        {
			// set the current language in the game
			string convertedLangCode = I2.Loc.LocalizationManager.GetLanguageFromCode(code);
			// I2 only switches when it knows the language, but the preference below is saved
			// either way.
			if(I2.Loc.LocalizationManager.HasLanguage(convertedLangCode, true, true))
			{
            	I2.Loc.LocalizationManager.CurrentLanguageCode = code;
			}
			// set the player pref
            PlayerPrefs.SetString("language", code);

			// switch the active dictionary to the new language
			if(LocUtils.parser != null)
			{
				// Before any content is loaded there is no parser, so only I2 and the preference
				// change.
				activeDict = LocUtils.parser.GetDictionary(code);
			}
        }
        public static string GetLanguage()
        {
			// get the saved language, falling back to the current one in the game
			if(PlayerPrefs.HasKey("language"))
			{
            	return PlayerPrefs.GetString("language");
			}
            return I2.Loc.LocalizationManager.CurrentLanguageCode;
        }

        public static string Localize(string tid)
        {
            // Null or empty IDs yield an empty string rather than the ID itself.
            if (string.IsNullOrEmpty(tid))
                return string.Empty;

			// first, try to get it from the downloaded dictionary
			string result = string.Empty;

			if(LocUtils.activeDict != null)
			{
				if(LocUtils.activeDict.ContainsKey(tid))
				{
					result = LocUtils.activeDict[tid];
					// An entry that is present but empty in the downloaded table falls through to
					// I2 rather than showing blank.
					if(!string.IsNullOrEmpty(result))
					{
						return result;
					}
				}
			}

			// get from the actual language store
			string localize = LocalizationManager.GetTermTranslation(tid, false, 0);
			if(!string.IsNullOrEmpty(localize))
			{
				return localize;
			}

            // With no translation anywhere, the raw ID is shown, so "TID_X" renders as "TID_X".
            return tid;
        }

        public static string Localize(string tid, bool replaceReturnChar)
        {
            // Turns the two-character sequence backslash-n stored in content into a real line
            // break.
            if(replaceReturnChar)
                return Localize(tid).Replace("\\n", "\n");
            
            return Localize(tid);
        }

		// checks to see if this key is in the table
        public static bool HasKey(string tid)
        {

            // Once a downloaded dictionary exists, only it is consulted, so terms that exist only
            // in I2 report false here.
            if(activeDict != null)
                return activeDict.ContainsKey(tid);
            else
            {
                string temp;
                return I2.Loc.LocalizationManager.TryGetTermTranslation(tid, out temp, false, 0);
            }
        }

        public static string Localize(string tid, string param1)
        {
            string result = Localize(tid);
            return result.Replace("{0}", param1);
        }

        public static string Localize(string tid, string param1, string param2)
        {
            if (string.IsNullOrEmpty(tid))
                return string.Empty;
            
            string result = Localize(tid);
            return result.Replace("{0}", param1).Replace("{1}", param2);
        }

        public static string Localize(string tid, string param1, string param2, string param3)
        {
            if (string.IsNullOrEmpty(tid))
                return string.Empty;
            
                string result = Localize(tid);
            return result.Replace("{0}", param1).Replace("{1}", param2).Replace("{2}", param3);
        }

        public static string Localize(string tid, string[] tidParams, bool replaceReturnChar = false)
        {
            if (string.IsNullOrEmpty(tid))
                return string.Empty;
            
            string result = Localize(tid);
            int index = 0;
            // Only the first three entries are substituted; index keeps counting, so any later
            // entries are skipped.
            foreach(string s in tidParams)
            {
                switch(index)
                {
                    case 0:
                        result = result.Replace("{0}", s);
                        break;
                    case 1:
                        result = result.Replace("{1}", s);
                        break;
                    case 2:
                        result = result.Replace("{2}", s);
                        break;
                }
                index++;
            }

            if(replaceReturnChar)
                return result.Replace("\\n", "\n");

            return result;
        }

        public static string FormatLocalize(this TimeSpan t)
        {
            string str = string.Empty;
            // Over two days shows days and hours: 180000 seconds gives "2d 2h", while exactly
            // 172800 falls to the last branch and gives "48h".
            if (t.TotalSeconds > THRESHOLD_DISPLAY_DAYS)
            {
                str = string.Format("{0}d {1}h", (int)t.TotalDays, t.Hours);
            }
            else if (t.TotalSeconds < THRESHOLD_DISPLAY_SECONDS)
            {
                // Under five minutes: 45 seconds gives "45s" and 90 seconds gives "1m 30s".
                if (t.Minutes == 0)
                    str = string.Format("{0}s", (int)t.TotalSeconds);
                else
                    str = string.Format("{0}m {1:00}s", (int)t.TotalMinutes, t.Seconds);
            }
            else
            {
                // From five minutes up to two days: 600 seconds gives "10m", 3600 gives "1h" and
                // 3700 gives "1h 01m".
                if ((int)t.TotalHours == 0)
                    str = string.Format("{0}m", (int)t.TotalMinutes);
                else if (t.Minutes == 0)
                    str = string.Format("{0}h", (int)t.TotalHours);
                else
                    str = string.Format("{0}h {1:00}m", (int)t.TotalHours, t.Minutes);
            }

            // Unit letters are replaced in the order d, h, m, s with the localized words from the
            // term table.
            if (str.Contains("d"))
                str = str.Replace("d", LocUtils.Localize("TID_GEN_TIME_DAYS_ONE"));
            if (str.Contains("h"))
                str = str.Replace("h", LocUtils.Localize("TID_GEN_TIME_HOURS_ONE"));
            if (str.Contains("m"))
                str = str.Replace("m", LocUtils.Localize("TID_GEN_TIME_MINUTES_ONE"));
            if (str.Contains("s"))
                str = str.Replace("s", LocUtils.Localize("TID_GEN_TIME_SECONDS_ONE"));

            return str;
        }
    }
}
