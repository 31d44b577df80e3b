// Stand-in for Unity's Localization package: the game's list of available locales.
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }

    public class Locale
    {
        public LocaleIdentifier Identifier { get; set; }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public static class LocalizationSettings
    {
        /// <summary>
        /// This list starts empty here; Unity fills it with the project's locales.
        /// </summary>
        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
    }
}
