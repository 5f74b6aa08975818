using System.Globalization;
using System.Resources;

namespace GeneralItems.Resources.Language
{
    /// <summary>
    /// Texts shown to the user, in the language of the current UI culture (Strings.resx and its
    /// culture variants).
    /// </summary>
    public static class LanguageSupport
    {
        private static readonly ResourceManager strings = new ResourceManager("GeneralItems.Resources.Language.Strings", typeof(LanguageSupport).Assembly);

        /// <summary>
        /// The text stored under key; the key itself when there is none.
        /// </summary>
        public static string FetchStringUsingCurrentCulture(string key)
        {
            return strings.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
