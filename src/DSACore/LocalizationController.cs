using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using DSAUtility;

namespace DSACore
{
    /// <summary>
    /// Maps the languages the web page and the settings name to the languages DSA supports and to cultures.
    /// </summary>
    public class LocalizationController : LoggingBaseClass
    {
        /// <summary>
        /// Keys are lower-case ISO 639-1 codes and their ISO 639-2 forms, where that standard has
        /// two codes for a language. Portuguese always maps to PtBr, and Chinese maps to ZhCn
        /// unless the country says otherwise.
        /// </summary>
        private static readonly Dictionary<string, UserLanguage> _isoLanguages = new Dictionary<string, UserLanguage>
        {
            { "en", UserLanguage.En }, { "eng", UserLanguage.En },
            { "fr", UserLanguage.Fr }, { "fra", UserLanguage.Fr }, { "fre", UserLanguage.Fr },
            { "de", UserLanguage.De }, { "deu", UserLanguage.De }, { "ger", UserLanguage.De },
            { "es", UserLanguage.Es }, { "spa", UserLanguage.Es },
            { "it", UserLanguage.It }, { "ita", UserLanguage.It },
            { "pt", UserLanguage.PtBr }, { "por", UserLanguage.PtBr },
            { "ja", UserLanguage.Ja }, { "jpn", UserLanguage.Ja },
            { "ru", UserLanguage.Ru }, { "rus", UserLanguage.Ru },
            { "ko", UserLanguage.Ko }, { "kor", UserLanguage.Ko },
            { "zh", UserLanguage.ZhCn }, { "zho", UserLanguage.ZhCn }, { "chi", UserLanguage.ZhCn },
        };

        /// <summary>
        /// Lower-case ISO 3166 codes. Only these countries turn Chinese into ZhTw.
        /// </summary>
        private static readonly HashSet<string> _traditionalChineseCountries = new HashSet<string> { "tw", "hk", "mo" };

        /// <summary>
        /// Keys are lower case because lookups lower the input first.
        /// </summary>
        private static readonly Dictionary<string, string> _cultures = new Dictionary<string, string>
        {
            { "en", "en-US" },
            { "fr", "fr-FR" },
            { "de", "de-DE" },
            { "es", "es-ES" },
            { "it", "it-IT" },
            { "pt-br", "pt-BR" },
            { "ja", "ja-JP" },
            { "ru", "ru-RU" },
            { "ko", "ko-KR" },
            { "zh-cn", "zh-CN" },
            { "zh-tw", "zh-TW" },
        };

        /// <summary>
        /// The language of an ISO 639 language code and an ISO 3166 country code (pt+br: PtBr, zh+tw: ZhTw).
        /// </summary>
        /// <exception cref="ArgumentException">The language is missing or not supported.</exception>
        public UserLanguage GetUserLanguageFromUriPath(string language, string country)
        {
            // Input is trimmed and lowered, so "EN " gives En. A null, blank or unknown language
            // throws instead of falling back to a default.
            if (string.IsNullOrWhiteSpace(language) || !_isoLanguages.TryGetValue(language.Trim().ToLowerInvariant(), out var userLanguage))
            {
                throw new ArgumentException($"unsupported language {language}");
            }

            // A null country counts as empty, which keeps ZhCn.
            if (userLanguage == UserLanguage.ZhCn && _traditionalChineseCountries.Contains((country ?? "").Trim().ToLowerInvariant()))
            {
                return UserLanguage.ZhTw;
            }

            return userLanguage;
        }

        public void SetThreadCulture(UserLanguage userLanguage)
        {
            var culture = GetCulture(userLanguage);
            // Both are set so that formatting and resource lookup use the same language. Only the
            // calling thread changes.
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// The language's long date pattern without the day of the week.
        /// </summary>
        public string CleanLongDatePattern(UserLanguage userLanguage)
        {
            var pattern = GetCulture(userLanguage).DateTimeFormat.LongDatePattern;
            // Removes the weekday with the spaces and commas around it, e.g. "dddd, MMMM d, yyyy"
            // becomes "MMMM d, yyyy".
            return Regex.Replace(pattern, @"[\s,]*dddd[\s,]*", " ").Trim();
        }

        /// <summary>
        /// The culture name of a supported language code, e.g. "pt-br": "pt-BR".
        /// </summary>
        public string CultureStringFromLanguage(string language)
        {
            // A null or unknown code gives "en-US" rather than failing.
            return language != null && _cultures.TryGetValue(language.ToLowerInvariant(), out var culture) ? culture : _cultures["en"];
        }

        private CultureInfo GetCulture(UserLanguage userLanguage)
        {
            return new CultureInfo(CultureStringFromLanguage(DsaApp.Settings.GetSupportedLanguageString(userLanguage)));
        }
    }
}
