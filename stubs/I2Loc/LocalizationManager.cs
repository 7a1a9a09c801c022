// Stand-in for I2 Localization's LocalizationManager. No language source is shipped, so no
// language is known: names and codes look up nothing and the current language is unset.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string CurrentLanguage { get; set; } = string.Empty;

        public static string CurrentLanguageCode => GetLanguageCode(CurrentLanguage);

        public static string GetLanguageCode(string language) => string.Empty;

        public static string GetLanguageFromCode(string code, bool exactMatch) => string.Empty;

        public static bool HasLanguage(string language, bool allowDiscartingRegion, bool initialize, bool skipDisabled) => false;
    }
}
