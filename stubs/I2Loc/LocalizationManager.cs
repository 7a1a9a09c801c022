// Stand-in for I2 Localization's LocalizationManager. No language source is shipped: it knows the
// game's language names and codes, and keeps the current language under "I2 Language" in the
// player prefs, as I2 does.
using System;
using System.Linq;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        /// <summary>
        /// The game's languages: name and code.
        /// </summary>
        static readonly string[,] Languages =
        {
            { "English", "en" }, { "German", "de" }, { "French", "fr" }, { "Spanish", "es" }, { "Italian", "it" },
            { "Portuguese", "pt" }, { "Russian", "ru" }, { "Japanese", "ja" }, { "Korean", "ko" }, { "Chinese", "zh" },
        };

        /// <summary>
        /// The language chosen last, English on a device where none was chosen.
        /// </summary>
        public static string CurrentLanguage
        {
            get { return PlayerPrefs.GetString("I2 Language", "English"); }
            set { PlayerPrefs.SetString("I2 Language", value); }
        }

        public static string CurrentLanguageCode => GetLanguageCode(CurrentLanguage);

        /// <summary>
        /// The language's code; empty for a language the game does not have.
        /// </summary>
        public static string GetLanguageCode(string language) => Find(language, 0, 1);

        /// <summary>
        /// The name of the code's language; empty for a code the game does not have (the codes
        /// have no regions, so every match is exact).
        /// </summary>
        public static string GetLanguageFromCode(string code, bool exactMatch) => Find(code, 1, 0);

        public static bool HasLanguage(string language, bool allowDiscartingRegion, bool initialize, bool skipDisabled) => Find(language, 0, 1).Length > 0;

        static string Find(string key, int from, int to)
        {
            int row = Enumerable.Range(0, Languages.GetLength(0)).FirstOrDefault(i => string.Equals(Languages[i, from], key, StringComparison.OrdinalIgnoreCase), -1);
            return row < 0 ? string.Empty : Languages[row, to];
        }
    }
}
