/*
 * Reads and writes the program's settings as strings through DsaApp.Registry and turns them into
 * typed values. Every read goes through Read, which maps a blank value to null, so an unset
 * setting and an empty one both fall back to a default or to null. ReadInt and ReadEnum build on
 * Read, and the property getters then apply a range check or a path check to the result. Setters
 * go the other way: CheckDirectory, the range check or the enum check throws before anything is
 * written, and integers and enums are stored as decimal strings. The language helpers are
 * separate: they map a LanguageSetting and a culture name to a UserLanguage, and that to a code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DSAUtility;

namespace DSACore
{
    /// <summary>
    /// The user's settings, kept in the registry (HKLM\Software\Intel\Driver and Support Assistant\Settings).
    /// A missing or invalid value reads as its default.
    /// </summary>
    public class SettingsController : LoggingBaseClass
    {
        private const string LOGGING_DIRECTORY_SETTING_NAME = "LoggingDirectory";
        private const string LANGUAGE_SETTING_NAME = "LanguageSetting";
        private const string SOURCE_ENVIRONMENT_SETTING_NAME = "SourceEnvironment";
        private const string OVERRIDE_INTEL_DETECTION_SETTING_NAME = "OverrideIntelDetection";
        private const string CONCURRENT_DOWNLOADS_SETTING_NAME = "ConcurrentDownloads";
        private const string DOWNLOAD_DIRECTORY_SETTING_NAME = "DownloadDirectory";
        private const string AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME = "AutoCheckScanFrequency";

        /// <summary>
        /// Fallback when the stored count is missing, not a number or outside 1 to 5; for example,
        /// a stored "7" or "abc" reads as 3.
        /// </summary>
        private const int DEFAULT_CONCURRENT_DOWNLOADS = 3;
        private const int MIN_CONCURRENT_DOWNLOADS = 1;
        private const int MAX_CONCURRENT_DOWNLOADS = 5;
        /// <summary>
        /// Sixty seconds: how long ResolveSystemDownloadDirectory waits for the helper before
        /// killing it.
        /// </summary>
        private const int RESOLVE_TIMEOUT_MS = 60 * 1000;

        /// <summary>
        /// The first two letters of each code are distinct, except in the two Chinese entries,
        /// which GetSupportedLanguage handles before it scans this table, so the order of the scan
        /// does not change its result.
        /// </summary>
        private static readonly Dictionary<UserLanguage, string> _languageCodes = new Dictionary<UserLanguage, string>
        {
            { UserLanguage.En, "en" },
            { UserLanguage.Fr, "fr" },
            { UserLanguage.De, "de" },
            { UserLanguage.Es, "es" },
            { UserLanguage.It, "it" },
            { UserLanguage.PtBr, "pt-br" },
            { UserLanguage.Ja, "ja" },
            { UserLanguage.Ru, "ru" },
            { UserLanguage.Ko, "ko" },
            { UserLanguage.ZhCn, "zh-cn" },
            { UserLanguage.ZhTw, "zh-tw" },
        };

        private readonly FileHelper _fileHelper = new FileHelper();

        public string LogDirectory
        {
            get
            {
                // Read returns null for a missing value and for a whitespace value, so either one
                // gives the default directory.
                var value = Read(LOGGING_DIRECTORY_SETTING_NAME);
                if (value == null)
                {
                    return DsaUtility.Logging.GetDefaultLoggingDirectory();
                }

                // A stored path that fails the safety check is logged and replaced by the default
                // instead of being returned.
                if (_fileHelper.IsDirectorySafe(value) != FileHelper.PathSafetyEnum.SafeDirectory)
                {
                    DsaUtility.Logging.TraceError($"{LOGGING_DIRECTORY_SETTING_NAME} {value} is not a safe directory", GetType());
                    return DsaUtility.Logging.GetDefaultLoggingDirectory();
                }

                return value;
            }
            set
            {
                // CheckDirectory throws for an unsafe non-blank path before anything is written; a
                // null or blank value is stored as an empty string, which the getter then reads as
                // the default.
                Write(LOGGING_DIRECTORY_SETTING_NAME, CheckDirectory(value));
                // Reads the property back instead of using value, so clearing the setting moves
                // logging to the default directory and not to an empty path.
                DsaUtility.Logging.ChangeLogDirectory(LogDirectory);
            }
        }

        public string DownloadDirectory
        {
            get
            {
                var value = Read(DOWNLOAD_DIRECTORY_SETTING_NAME);
                // Unlike LogDirectory there is no default here: null means unset, and an unsafe
                // stored path is logged and also reported as null.
                if (value != null && _fileHelper.IsDirectorySafe(value) != FileHelper.PathSafetyEnum.SafeDirectory)
                {
                    DsaUtility.Logging.TraceError($"{DOWNLOAD_DIRECTORY_SETTING_NAME} {value} is not a safe directory", GetType());
                    return null;
                }

                return value;
            }
            // Same check as the LogDirectory setter; an empty value clears the setting.
            set => Write(DOWNLOAD_DIRECTORY_SETTING_NAME, CheckDirectory(value));
        }

        public int ConcurrentDownloads
        {
            get
            {
                var value = ReadInt(CONCURRENT_DOWNLOADS_SETTING_NAME);
                if (value.HasValue && IsValidConcurrentDownloads(value.Value))
                {
                    return value.Value;
                }

                return DEFAULT_CONCURRENT_DOWNLOADS;
            }
            set
            {
                // Rejects 0, 6 and every other value outside 1 to 5 without writing; the getter
                // applies the same bounds to what it reads.
                if (!IsValidConcurrentDownloads(value))
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, $"{CONCURRENT_DOWNLOADS_SETTING_NAME} must be from {MIN_CONCURRENT_DOWNLOADS} to {MAX_CONCURRENT_DOWNLOADS}");
                }

                Write(CONCURRENT_DOWNLOADS_SETTING_NAME, value.ToString());
            }
        }

        public AutoCheckScanFrequency AutoCheckScanFrequency
        {
            // A missing, non-numeric or undefined stored number reads as Weekly.
            get => ReadEnum(AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME, AutoCheckScanFrequency.Weekly);
            set => WriteEnum(AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME, value);
        }

        public LanguageSetting LanguageSetting
        {
            // SystemDefault is the value that makes GetSupportedLanguage pick the language from
            // the culture.
            get => ReadEnum(LANGUAGE_SETTING_NAME, LanguageSetting.SystemDefault);
            set => WriteEnum(LANGUAGE_SETTING_NAME, value);
        }

        /// <summary>
        /// The Download Center environment; a production build always uses production.
        /// </summary>
        public SourceEnvironment SourceEnvironment
        {
            // The production check comes first, so a production build does not read the registry
            // here at all.
            get => Common.IsProdBuild() ? SourceEnvironment.Production : ReadEnum(SOURCE_ENVIRONMENT_SETTING_NAME, SourceEnvironment.Production);
            set => WriteEnum(SOURCE_ENVIRONMENT_SETTING_NAME, value);
        }

        /// <summary>
        /// Treats any system as an Intel system; never in a production build.
        /// </summary>
        public bool OverrideIntelDetection
        {
            // False in a production build; otherwise true only when the stored text parses as a
            // boolean true, so a missing or unparsable value gives false.
            get => !Common.IsProdBuild() && bool.TryParse(Read(OVERRIDE_INTEL_DETECTION_SETTING_NAME), out var value) && value;
            // bool.ToString writes "True" or "False", and bool.TryParse in the getter accepts
            // both.
            set => Write(OVERRIDE_INTEL_DETECTION_SETTING_NAME, value.ToString());
        }

        /// <summary>
        /// Starts DSAServiceHelper to find the user's download directory; the helper sets it on the session.
        /// </summary>
        public void ResolveSystemDownloadDirectory(ulong sessionId)
        {
            TraceMethodStart($"sessionId: {sessionId}");
            // The helper is looked up in the folder of this assembly, not in the working
            // directory.
            var helper = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "DSAServiceHelper.exe");
            using (var process = Process.Start(new ProcessStartInfo(helper, $"resolve {sessionId}") { UseShellExecute = false, CreateNoWindow = true }))
            {
                // Waits at most RESOLVE_TIMEOUT_MS; on timeout the helper is killed and the caller
                // gets a TimeoutException, so TraceMethodEnd is not reached.
                if (!process.WaitForExit(RESOLVE_TIMEOUT_MS))
                {
                    process.Kill();
                    throw new TimeoutException($"{helper} did not resolve the download directory of session {sessionId}");
                }

                // The exit code is only logged; a non-zero code does not throw here.
                DsaUtility.Logging.TraceInformation($"{helper} exited with {process.ExitCode}", GetType());
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// The language to use: the setting, or for the system default the supported language of the culture.
        /// </summary>
        public UserLanguage GetSupportedLanguage(LanguageSetting languageSetting, string cultureName)
        {
            // The cast keeps the numeric value, so each LanguageSetting other than SystemDefault
            // must have the same number as its UserLanguage.
            if (languageSetting != LanguageSetting.SystemDefault)
            {
                return (UserLanguage)languageSetting;
            }

            // A null culture becomes an empty string, which matches no code and ends in English.
            var name = (cultureName ?? "").ToLowerInvariant();
            if (name.StartsWith("zh"))
            {
                // Traditional Chinese for culture names that mention Taiwan, Hong Kong, Macau or
                // the Hant script, e.g. "zh-hant-hk" or "zh-tw"; any other "zh" name, such as
                // "zh-cn" or "zh-sg", gives Simplified.
                return name.Contains("tw") || name.Contains("hk") || name.Contains("mo") || name.Contains("hant") ? UserLanguage.ZhTw : UserLanguage.ZhCn;
            }

            foreach (var pair in _languageCodes)
            {
                // Matches the bare two-letter language or that language with any region: "pt-pt"
                // and "pt-br" both give PtBr, "en-us" gives En, and "ptx" matches nothing.
                if (name == pair.Value.Substring(0, 2) || name.StartsWith(pair.Value.Substring(0, 2) + "-"))
                {
                    return pair.Key;
                }
            }

            // A culture with no supported language, e.g. "nl-nl", falls back to English.
            return UserLanguage.En;
        }

        /// <summary>
        /// The language code the Download Center and the UI use for a language, e.g. "pt-br".
        /// </summary>
        public string GetSupportedLanguageString(UserLanguage userLanguage)
        {
            // An enum value missing from the table gives the English code.
            return _languageCodes.TryGetValue(userLanguage, out var code) ? code : _languageCodes[UserLanguage.En];
        }

        private static bool IsValidConcurrentDownloads(int value)
        {
            return value >= MIN_CONCURRENT_DOWNLOADS && value <= MAX_CONCURRENT_DOWNLOADS;
        }

        private string CheckDirectory(string value)
        {
            // Blank values skip the safety check, which is how a directory setting is cleared.
            if (!string.IsNullOrWhiteSpace(value) && _fileHelper.IsDirectorySafe(value) != FileHelper.PathSafetyEnum.SafeDirectory)
            {
                throw new ArgumentException($"{value} is not a safe directory");
            }

            return value ?? "";
        }

        private string Read(string name)
        {
            var value = DsaApp.Registry.GetSettingValue(name);
            // Maps a whitespace-only value to null, so every caller sees a single unset state.
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        private int? ReadInt(string name)
        {
            // int.TryParse fails on null, so an unset value also comes back as null.
            return int.TryParse(Read(name), out var value) ? value : (int?)null;
        }

        private T ReadEnum<T>(string name, T defaultValue) where T : struct
        {
            var value = ReadInt(name);
            // Only defined members pass; a stored number that names no member is logged, while a
            // non-numeric value returns the default without logging.
            if (value.HasValue && Enum.IsDefined(typeof(T), value.Value))
            {
                return (T)Enum.ToObject(typeof(T), value.Value);
            }

            if (value.HasValue)
            {
                DsaUtility.Logging.TraceError($"{value} is not a valid {name} setting", GetType());
            }

            return defaultValue;
        }

        private void Write(string name, string value)
        {
            DsaApp.Registry.SetSettingValue(name, value);
        }

        private void WriteEnum<T>(string name, T value) where T : struct
        {
            // Checks before writing, so a cast value such as (LanguageSetting)99 throws instead of
            // being stored.
            if (!Enum.IsDefined(typeof(T), value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, $"not a valid {name} setting");
            }

            // Stored as the member's decimal number, the form ReadEnum parses back.
            Write(name, Convert.ToInt32(value).ToString());
        }
    }
}
