/*
 * Turns raw stored settings into typed, validated values with fallbacks. Each getter reads one
 * named key through ISettingsSource, checks the range or enum membership, and returns a fixed
 * default when the key is absent or invalid, logging the invalid case. BuildKind gates several
 * settings: production builds force some values, and the dev-only setting reads as null on other
 * builds. Most getters also catch read or parse exceptions and return their default, but the log
 * and download directory getters do not, so their exceptions reach the caller.
 */
using System;
using DSASharedCore.Helpers;
using DSASharedCore.Interfaces;
using DSASharedCore.Models;

namespace DSASharedCore.Controllers.Computer
{
    public class SettingsReadController : ISettingsRead
    {
        /// <summary>
        /// Write-only: assigning it replaces FileHelper with a new instance bound to the given file
        /// system, which discards any FileHelper set earlier, so a FileHelper assigned afterwards
        /// wins.
        /// </summary>
        public IFileSystem FileSystem
        {
            set
            {
                FileHelper = new FileHelper();
                FileHelper.FileSystem = value;
            }
        }
        /// <summary>
        /// Keys passed to ISettingsSource. Each getter reads at most one of them;
        /// GetTelemetryDirectory reaches the logging key through GetLogDirectory, and
        /// GetTelemetryUploadFrequency reads none.
        /// </summary>
        private const string LOGGING_DIRECTORY_SETTING_NAME = "LoggingDirectory";
        private const string LANGUAGE_SETTING_NAME = "LanguageSetting";
        private const string SOURCE_ENVIRONMENT_SETTING_NAME = "SourceEnvironment";
        private const string OVERRIDE_INTEL_DETECTION_SETTING_NAME = "OverrideIntelDetection";
        private const string CONCURRENT_DOWNLOADS_SETTING_NAME = "ConcurrentDownloads";
        private const string DOWNLOAD_DIRECTORY_SETTING_NAME = "DownloadDirectory";
        private const string AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME = "AutoCheckScanFrequency";
        private const string AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME = "AutoCheckScanLastScan";
        private const string AUTO_CHECK_SCAN_NEXT_SCAN_SETTING_NAME = "AutoCheckScanNextScan";
        private const string NUMBER_UPDATES_AVAILABLE_SETTING_NAME = "NumberUpdatesAvailable";
        private const string USER_INITIATED_SCAN_SETTING_NAME = "UserInitiatedScan";
        private const string DATA_SOURCE_DIRECTORY_SETTING_NAME = "DataSourceDirectory";
        private const string TELEMETRY_OPT_IN_SETTING_NAME = "TelemetryOptIn";

        /// <summary>
        /// Both constructors fill all four collaborators, and each one can be replaced afterwards.
        /// </summary>
        public ISettingsSource SettingsSourceController { get; set; }
        public IBuildKind BuildKind { get; set; }
        public ILogging Logging { get; set; }
        public FileHelper FileHelper { get; set; }

        /// <summary>
        /// Production wiring: settings come from the registry-backed SettingsSourceController and
        /// logging from the shared DsaSharedCore instance.
        /// </summary>
        public SettingsReadController()
        {
            this.SettingsSourceController = new SettingsSourceController();
            this.Logging = DsaSharedCore.Logging;
            this.FileHelper = new FileHelper();
            this.BuildKind = new BuildKindController();
        }

        //Use for testing purposes
        public SettingsReadController(ISettingsSource settingsOverride)
        {
            // Only the settings source differs from the default constructor.
            this.SettingsSourceController = settingsOverride;
            this.Logging = DsaSharedCore.Logging;
            this.FileHelper = new FileHelper();
            this.BuildKind = new BuildKindController();
        }

        /// <summary>
        /// Returns the stored logging directory only if FileHelper accepts it. A missing or invalid
        /// value falls back to the logger's default directory, and the invalid case is logged.
        /// There is no try block here, so a read failure propagates.
        /// </summary>
        public string GetLogDirectory()
        {
            var returnValue = this.SettingsSourceController.ReadStringSetting(LOGGING_DIRECTORY_SETTING_NAME);
            if (returnValue == null)
            {
                return this.Logging.GetDefaultLoggingDirectory();
            }
            else
            {
                if (!this.FileHelper.IsValidDirectory(returnValue, out string error))
                {
                    DsaSharedCore.Logging.TraceError(
                        "LoggingDirectory " + returnValue + " is not valid: " + error, this.GetType());
                    return this.Logging.GetDefaultLoggingDirectory();
                }
                else
                {
                    return returnValue;
                }
            }
        }

        /// <summary>
        /// Missing, undefined or unreadable values all give SystemDefault. Example: a stored 99
        /// that matches no LanguageSetting member is logged and replaced, while a non-numeric
        /// string makes ReadIntSetting throw, which the catch turns into SystemDefault.
        /// </summary>
        public LanguageSetting GetLanguageSetting()
        {
            try
            {
                var value = this.SettingsSourceController.ReadIntSetting(LANGUAGE_SETTING_NAME);
                if (!value.HasValue)
                {
                    return LanguageSetting.SystemDefault;
                }

                // Enum.IsDefined checks the integer against the declared member values.
                if (!Enum.IsDefined(typeof(LanguageSetting), value.Value))
                {
                    DsaSharedCore.Logging.TraceError(
                        $"{value.Value} is not a valid {LANGUAGE_SETTING_NAME} setting", this.GetType());
                    return LanguageSetting.SystemDefault;
                }

                return (LanguageSetting) value.Value;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get LanguageSetting setting", ex, this.GetType());
                return LanguageSetting.SystemDefault;
            }
        }

        /// <summary>
        /// Production builds always report Production without reading the key. Other builds return
        /// the stored value if it is a defined SourceEnvironment, and Production otherwise.
        /// </summary>
        public SourceEnvironment GetSourceEnvironment()
        {
            if (this.BuildKind.IsProdBuild())
            {
                return SourceEnvironment.Production;
            }

            try
            {
                var value = this.SettingsSourceController.ReadIntSetting(SOURCE_ENVIRONMENT_SETTING_NAME);
                if (!value.HasValue)
                {
                    return SourceEnvironment.Production;
                }

                if (!Enum.IsDefined(typeof(SourceEnvironment), value.Value))
                {
                    DsaSharedCore.Logging.TraceError(
                        $"{value.Value} is not a valid {SOURCE_ENVIRONMENT_SETTING_NAME} setting", this.GetType());
                    return SourceEnvironment.Production;
                }

                // On a beta build a stored Test value returns here; any other defined value, on
                // beta or any other non-production build, is cast below.
                if (this.BuildKind.IsBetaBuild() && value.Value == (int) SourceEnvironment.Test)
                {
                    return SourceEnvironment.Test;
                }

                return (SourceEnvironment) value.Value;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get SourceEnvironment setting", ex, this.GetType());
                return SourceEnvironment.Production;
            }
        }

        /// <summary>
        /// Production builds always return false. Elsewhere the stored boolean is used, with false
        /// for missing or unparsable values.
        /// </summary>
        public bool GetOverrideIntelDetection()
        {
            if (this.BuildKind.IsProdBuild())
            {
                return false;
            }

            try
            {
                var value = this.SettingsSourceController.ReadBoolSetting(OVERRIDE_INTEL_DETECTION_SETTING_NAME);
                if (!value.HasValue)
                {
                    return false;
                }

                return value.Value;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get OverrideIntelDetection setting", ex, this.GetType());
                return false;
            }
        }

        /// <summary>
        /// Accepts 1 to 5 inclusive and otherwise returns 3. Example: a stored 0 or 6 is logged and
        /// gives 3, while a stored 5 is returned as is.
        /// </summary>
        public int GetConcurrentDownloads()
        {
            try
            {
                var value = this.SettingsSourceController.ReadIntSetting(CONCURRENT_DOWNLOADS_SETTING_NAME);
                if (!value.HasValue)
                {
                    return 3;
                }

                if (value.Value < 1 || value.Value > 5)
                {
                    DsaSharedCore.Logging.TraceError(
                        $"{value.Value} is not a valid {CONCURRENT_DOWNLOADS_SETTING_NAME} setting", this.GetType());
                    return 3;
                }

                return value.Value;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get ConcurrentDownloads setting", ex, this.GetType());
                return 3;
            }
        }

        /// <summary>
        /// Null means there is no usable override: either the key is absent, or FileHelper rejects
        /// the directory, which is logged. Read exceptions are not caught here.
        /// </summary>
        public string GetDownloadDirectory()
        {
            var returnValue = this.SettingsSourceController.ReadStringSetting(DOWNLOAD_DIRECTORY_SETTING_NAME);
            if (returnValue == null)
            {
                return null;
            }

            if (!this.FileHelper.IsValidDirectory(returnValue, out string error))
            {
                DsaSharedCore.Logging.TraceError(
                    "DownloadDirectory " + returnValue + " cannot be accessed: " + error, this.GetType());
                return null;
            }

            return returnValue;
        }

        /// <summary>
        /// Weekly is the default for a missing, undefined or unreadable value. A stored 4 or -1
        /// lies outside Never..Monthly (0..3), so it is logged and becomes Weekly.
        /// </summary>
        public AutoCheckScanFrequency GetAutoCheckScanFrequency()
        {
            try
            {
                var value = this.SettingsSourceController.ReadIntSetting(AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME);
                if (!value.HasValue)
                {
                    return AutoCheckScanFrequency.Weekly;
                }

                if (!Enum.IsDefined(typeof(AutoCheckScanFrequency), value.Value))
                {
                    DsaSharedCore.Logging.TraceError(
                        $"{value.Value} is not a valid {AUTO_CHECK_SCAN_FREQUENCY_SETTING_NAME} setting", this.GetType());
                    return AutoCheckScanFrequency.Weekly;
                }

                return (AutoCheckScanFrequency) value.Value;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get AutoCheckScanFrequency setting", ex, this.GetType());
                return AutoCheckScanFrequency.Weekly;
            }
        }

        /// <summary>
        /// DateTime.MinValue stands for no recorded scan and is returned when the key is missing or
        /// its tick count cannot be read.
        /// </summary>
        public DateTime GetAutoCheckScanLastScan()
        {
            try
            {
                var value = this.SettingsSourceController.ReadDateTimeSetting(AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME);
                if (!value.HasValue)
                {
                    return DateTime.MinValue;
                }

                return value.Value;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get AutoCheckScanLastScan setting", ex, this.GetType());
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Same contract as the last-scan getter: MinValue for a missing or unreadable next-scan
        /// time.
        /// </summary>
        public DateTime GetAutoCheckScanNextScan()
        {
            try
            {
                var value = this.SettingsSourceController.ReadDateTimeSetting(AUTO_CHECK_SCAN_NEXT_SCAN_SETTING_NAME);
                if (!value.HasValue)
                {
                    return DateTime.MinValue;
                }

                return value.Value;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get AutoCheckScanNextScan setting", ex, this.GetType());
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Negative counts are logged and reported as 0, as are missing or unreadable values; there
        /// is no upper bound.
        /// </summary>
        public int GetNumberUpdatesAvailable()
        {
            try
            {
                var value = this.SettingsSourceController.ReadIntSetting(NUMBER_UPDATES_AVAILABLE_SETTING_NAME);
                if (!value.HasValue)
                {
                    return 0;
                }

                if (value.Value < 0)
                {
                    DsaSharedCore.Logging.TraceError(
                        $"{value.Value} is not a valid {NUMBER_UPDATES_AVAILABLE_SETTING_NAME} setting",
                        this.GetType());
                    return 0;
                }

                return value.Value;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get NumberUpdatesAvailable setting", ex, this.GetType());
                return 0;
            }
        }

        /// <summary>
        /// Missing or unparsable values read as false.
        /// </summary>
        public bool GetUserInitiatedScan()
        {
            try
            {
                var value = this.SettingsSourceController.ReadBoolSetting(USER_INITIATED_SCAN_SETTING_NAME);
                if (!value.HasValue)
                {
                    return false;
                }

                return value.Value;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get UserInitiatedScan setting", ex, this.GetType());
                return false;
            }
        }

        /// <summary>
        /// Only dev builds, per BuildKind, can return a directory; every other build gets null
        /// without the key being read. A directory that FileHelper rejects is logged and also gives
        /// null, and ConfigurationController treats null as having no local data source.
        /// </summary>
        public string GetDataSourceDirectory()
        {
            if (!this.BuildKind.IsDevBuild())
            {
                return null;
            }

            try
            {
                var returnValue = this.SettingsSourceController.ReadStringSetting(DATA_SOURCE_DIRECTORY_SETTING_NAME);
                if (returnValue == null)
                {
                    return null;
                }

                if (!this.FileHelper.IsValidDirectory(returnValue, out string error))
                {
                    DsaSharedCore.Logging.TraceError(
                        "DataSourceDirectory " + returnValue + " cannot be accessed: " + error, this.GetType());
                    return null;
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get DataSourceDirectory setting", ex, this.GetType());
                return null;
            }
        }

        /// <summary>
        /// Non-production builds always report opted in. Production builds need the stored value to
        /// be true, and missing or unreadable values give false.
        /// </summary>
        public bool GetTelemetryOptIn()
        {
            if (!this.BuildKind.IsProdBuild())
            {
                return true;
            }

            try
            {
                var value = this.SettingsSourceController.ReadBoolSetting(TELEMETRY_OPT_IN_SETTING_NAME);
                if (!value.HasValue)
                {
                    return false;
                }

                return value.Value;
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError("Unable to get TelemetryOptIn setting", ex, this.GetType());
                return false;
            }
        }

        /// <summary>
        /// Builds a fixed subfolder under the log directory, so it inherits both the fallback and
        /// the uncaught read errors of GetLogDirectory.
        /// </summary>
        public string GetTelemetryDirectory()
        {
            return System.IO.Path.Combine(this.GetLogDirectory(), "LanternRock");
        }

        /// <summary>
        /// Depends only on build kind, with dev checked before beta: dev gives 5, beta gives 30,
        /// and anything else gives 60.
        /// </summary>
        public int GetTelemetryUploadFrequency()
        {
            if (this.BuildKind.IsDevBuild())
            {
                return 5;
            }

            if (this.BuildKind.IsBetaBuild())
            {
                return 30;
            }

            return 60;
        }
    }
}
