using System.Collections.Generic;

namespace Slipways.General.Localizations
{
    /// <summary>
    /// The localization calls the game writes on the string ID or the number itself
    /// ("menu.title".LS(), months.Plural("unit.month")); each is Localization's method of that name.
    /// Kept apart from Localization so files importing it with "using static" still call L and LS
    /// by their bare names.
    /// </summary>
    public static class LocalizationExtensions
    {
        public static string L(this string stringID, string fallbackValue = null) => Localization.L(stringID, fallbackValue);

        public static string L(this string stringID, string fallbackValue = null, params object[] parameters) =>
            Localization.L(stringID, fallbackValue, parameters);

        public static LocalizedString LS(this string stringID, string fallbackValue = null, params object[] parameters) =>
            Localization.LS(stringID, fallbackValue, parameters);

        /// <summary>
        /// The form with parameters but no fallback ("product.tooltip_wealth".LS(12)): a first
        /// argument that is not a string is the first parameter.
        /// </summary>
        public static string L(this string stringID, object parameter, params object[] moreParameters) =>
            Localization.L(stringID, null, Prepend(parameter, moreParameters));

        public static LocalizedString LS(this string stringID, object parameter, params object[] moreParameters) =>
            Localization.LS(stringID, null, Prepend(parameter, moreParameters));

        public static string MakeSentence(this string text) => Localization.MakeSentence(text);

        public static string CommaList(this string stringID, IEnumerable<string> entries) => Localization.CommaList(stringID, entries);

        public static string Plural(this int number, string stringId) => Localization.Plural(number, stringId);

        public static string ShortenedNumber(this int number, int limit = 10000) => Localization.ShortenedNumber(number, limit);

        private static object[] Prepend(object first, object[] rest)
        {
            var all = new object[rest.Length + 1];
            all[0] = first;
            rest.CopyTo(all, 1);
            return all;
        }
    }
}
