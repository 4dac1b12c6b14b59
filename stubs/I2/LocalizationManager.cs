// Stand-in for I2.Loc.LocalizationManager (I2 Localization): keeps the current language code in PlayerPrefs, so a restart starts in it; its own term sources (editor assets) are missing, so every term is not found and the game's downloaded table answers.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        // The languages the game ships, code to name, as I2's language source lists them.
        private static readonly Dictionary<string, string> languages = new Dictionary<string, string>
        {
            { "en", "English" }, { "es", "Spanish" }, { "pt", "Portuguese" }, { "ru", "Russian" },
            { "it", "Italian" }, { "fr", "French" }, { "de", "German" }, { "tr", "Turkish" },
            { "ja", "Japanese" }, { "zh", "Chinese" }, { "ko", "Korean" }
        };

        private const string LanguageKey = "I2 Language";
        private static string currentCode;

        /// <summary>The language chosen on this device, read once a run from PlayerPrefs; English until one is chosen.</summary>
        public static string CurrentLanguageCode
        {
            get { return currentCode ?? (currentCode = PlayerPrefs.GetString(LanguageKey, "en")); }
            set
            {
                currentCode = value;
                PlayerPrefs.SetString(LanguageKey, value);
            }
        }

        /// <summary>A new run of the engine: the language is read from PlayerPrefs again.</summary>
        internal static void Reset()
        {
            currentCode = null;
        }

        /// <summary>The language name for a code ("es" gives "Spanish"); null for a code it doesn't know.</summary>
        public static string GetLanguageFromCode(string code)
        {
            string name;
            return code != null && languages.TryGetValue(code, out name) ? name : null;
        }

        public static bool HasLanguage(string language, bool allowDiscartingRegion = true, bool initialize = true)
        {
            return language != null && languages.ContainsValue(language);
        }

        public static string GetTermTranslation(string term, bool fixForRTL = true, int maxLineLengthForRTL = 0)
        {
            string translation;
            TryGetTermTranslation(term, out translation, fixForRTL, maxLineLengthForRTL);
            return translation;
        }

        public static bool TryGetTermTranslation(string term, out string translation, bool fixForRTL = true, int maxLineLengthForRTL = 0)
        {
            translation = null;
            return false;
        }
    }
}
