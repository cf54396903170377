using System.Globalization;

namespace ap.installer.Utils
{
    class LanguagesUtil
    {
        /// <summary>
        /// The two-letter language code of a culture name, as the app's language folders and
        /// Language.txt use it: "fr-FR" gives "fr". An empty, invariant or unknown name gives "en".
        /// </summary>
        internal static string GetCurrentCultureCode(string cultureName)
        {
            try
            {
                string code = new CultureInfo(cultureName ?? string.Empty).TwoLetterISOLanguageName;
                return code == CultureInfo.InvariantCulture.TwoLetterISOLanguageName ? "en" : code;
            }
            catch (CultureNotFoundException)
            {
                return "en";
            }
        }
    }
}
