using System;
using System.ServiceModel;
using DSACore;
using DSACore.WcfModels;
using DSARestService;
using DSAUtility;
using Download = DSARestService.Download;
using Install = DSARestService.Install;

namespace DSACommunicationService
{
    /// <summary>
    /// Class Dsa.
    /// WCF web service wrapper around multiple DSACore methods.
    /// </summary>
    /// <seealso cref="DSACommunicationService.ISettings" />
    /// <seealso cref="DSACommunicationService.IDownload" />
    /// <seealso cref="DSACommunicationService.IInstall" />
    /// <seealso cref="DSACommunicationService.INotification" />
    /// <seealso cref="DSACommunicationService.ILocalization" />
    public class Dsa : IDsa, ISettings, IDownload, IInstall, INotification, ILocalization
    {
        /// <summary>
        /// Gets the install details.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="recordId">The record identifier.</param>
        /// <returns>An <see cref="InstallDetail" /> object with additional package install information.</returns>
        public InstallDetail GetInstallDetail(ulong sessionId, int recordId)
        {
            // A new Install object is created for each call, so this service keeps no state
            // between calls.
            return new Install().GetInstallDetail(sessionId, recordId);
        }

        /// <summary>
        /// Sets the archive extract path.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="recordId">The record identifier.</param>
        /// <param name="extractPath">The extract path.</param>
        public void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath)
        {
            new Install().SetArchiveExtractPath(sessionId, recordId, extractPath);
        }

        /// <summary>
        /// Sets the session download directory.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="downloadDirectory">The download directory.</param>
        public void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory)
        {
            // A new Download object is created for each call.
            new Download().SetSessionDownloadDirectory(sessionId, downloadDirectory);
        }

        /// <summary>
        /// Gets the culture from language setting.
        /// </summary>
        /// <param name="languageSetting">The language setting.</param>
        /// <param name="currentCultureName">Name of the current culture.</param>
        /// <returns>The UI language code.</returns>
        public string GetCultureFromLanguageSetting(LanguageSetting languageSetting, string currentCultureName)
        {
            // An explicit choice is cast straight to UserLanguage, so both enums must share values
            // for those entries. SystemDefault is resolved from the caller's culture name.
            return DsaApp.Localization.CultureStringFromLanguage(DsaApp.Settings.GetSupportedLanguageString(languageSetting != LanguageSetting.SystemDefault
                ? (UserLanguage)languageSetting
                : DsaApp.Settings.GetSupportedLanguage(languageSetting, currentCultureName)));
        }

        /// <summary>
        /// Gets the last scan details.
        /// </summary>
        /// <returns>An <see cref="AutoDetectDetails" /> object with the last scans details information.</returns>
        public AutoDetectDetails GetLastScanDetails()
        {
            return DsaApp.AutoCheckScan.GetAutoDetectDetails();
        }

        /// <summary>
        /// Gets the log directory setting.
        /// </summary>
        /// <returns>Log directory setting.</returns>
        public string GetLogDirectorySetting()
        {
            // A read failure is logged and answered with null instead of raising a fault to the
            // WCF caller.
            try
            {
                return DsaApp.Settings.LogDirectory;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "GetLogDirectorySetting");
                return null;
            }
        }

        /// <summary>
        /// Sets the log directory setting.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetLogDirectorySetting(string value)
        {
            // A failing write is logged and not rethrown, so the caller gets a normal reply either
            // way.
            try
            {
                DsaApp.Settings.LogDirectory = value;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "SetLogDirectorySetting");
            }
        }

        /// <summary>
        /// Gets the download directory setting.
        /// </summary>
        /// <returns>Download directory setting.</returns>
        public string GetDownloadDirectorySetting()
        {
            try
            {
                return DsaApp.Settings.DownloadDirectory;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "GetDownloadDirectorySetting");
                return null;
            }
        }

        /// <summary>
        /// Sets the download directory setting.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetDownloadDirectorySetting(string value)
        {
            try
            {
                DsaApp.Settings.DownloadDirectory = value;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "SetDownloadDirectorySetting");
            }
        }

        /// <summary>
        /// Gets the concurrent downloads setting.
        /// </summary>
        /// <returns>Concurrent downloads setting.</returns>
        public int? GetConcurrentDownloadsSetting()
        {
            try
            {
                // Null on failure lets the caller tell a failed read apart from any stored count.
                return DsaApp.Settings.ConcurrentDownloads;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "GetConcurrentDownloadsSetting");
                return null;
            }
        }

        /// <summary>
        /// Sets the concurrent downloads setting.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetConcurrentDownloadsSetting(int value)
        {
            try
            {
                // The value is passed on unchecked. Any range rule lies with the settings store,
                // whose exceptions are only logged here.
                DsaApp.Settings.ConcurrentDownloads = value;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "SetConcurrentDownloadsSetting");
            }
        }

        /// <summary>
        /// Gets the automatic check scan frequency setting.
        /// </summary>
        /// <returns>Automatic check scan frequency setting.</returns>
        public AutoCheckScanFrequency GetAutoCheckScanFrequencySetting()
        {
            try
            {
                return DsaApp.Settings.AutoCheckScanFrequency;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "GetAutoCheckScanFrequencySetting");
                // A failed read reports Daily.
                return AutoCheckScanFrequency.Daily;
            }
        }

        /// <summary>
        /// Sets the automatic check scan frequency setting.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency value)
        {
            try
            {
                DsaApp.Settings.AutoCheckScanFrequency = value;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "SetAutoCheckScanFrequencySetting");
            }
        }

        /// <summary>
        /// Gets the language setting.
        /// </summary>
        /// <returns>Language setting.</returns>
        public LanguageSetting GetLanguageSetting()
        {
            try
            {
                return DsaApp.Settings.LanguageSetting;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "GetLanguageSetting");
                // A failed read reports SystemDefault, which GetCultureFromLanguageSetting
                // resolves from the current culture.
                return LanguageSetting.SystemDefault;
            }
        }

        /// <summary>
        /// Sets the language setting.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetLanguageSetting(LanguageSetting value)
        {
            try
            {
                // As with the other setters, a rejected value is logged and the call still returns
                // normally.
                DsaApp.Settings.LanguageSetting = value;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "SetLanguageSetting");
            }
        }

        /// <summary>
        /// Gets the source environment setting.
        /// </summary>
        /// <returns>Source environment.</returns>
        public SourceEnvironment GetSourceEnvironmentSetting()
        {
            try
            {
                return DsaApp.Settings.SourceEnvironment;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "GetSourceEnvironmentSetting");
                // A failed read reports Production.
                return SourceEnvironment.Production;
            }
        }

        /// <summary>
        /// Sets the source environment setting.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetSourceEnvironmentSetting(SourceEnvironment value)
        {
            try
            {
                DsaApp.Settings.SourceEnvironment = value;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "SetSourceEnvironmentSetting");
            }
        }

        /// <summary>
        /// Gets the override intel detection setting.
        /// </summary>
        /// <returns>Override intel detection.</returns>
        public bool GetOverrideIntelDetectionSetting()
        {
            try
            {
                return DsaApp.Settings.OverrideIntelDetection;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "GetOverrideIntelDetectionSetting");
                // A failed read reports false.
                return false;
            }
        }

        /// <summary>
        /// Sets the override intel detection setting.
        /// </summary>
        /// <param name="value">If set to <c>true</c> [value].</param>
        public void SetOverrideIntelDetectionSetting(bool value)
        {
            try
            {
                DsaApp.Settings.OverrideIntelDetection = value;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "SetOverrideIntelDetectionSetting");
            }
        }
    }

    /// <summary>
    /// Interface IDownload
    /// </summary>
    [ServiceContract]
    public interface IDownload
    {
        /// <summary>
        /// Sets the session download directory.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="downloadDirectory">The download directory.</param>
        [OperationContract]
        void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory);
    }

    /// <summary>
    /// Interface IInstall
    /// </summary>
    /// Communication interface between the background and foreground processes.
    [ServiceContract]
    public interface IInstall
    {
        /// <summary>
        /// Gets the install detail.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="recordId">The record identifier.</param>
        /// <returns>InstallDetail for the given recordId.</returns>
        [OperationContract]
        InstallDetail GetInstallDetail(ulong sessionId, int recordId);

        /// <summary>
        /// Sets the archive extract path.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="recordId">The record identifier.</param>
        /// <param name="extractPath">The extract path.</param>
        [OperationContract]
        void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath);
    }

    /// <summary>
    /// Interface ILocalization
    /// </summary>
    /// Communication interface between the background and foreground processes.
    [ServiceContract]
    public interface ILocalization
    {
        /// <summary>
        /// Gets the culture from language setting.
        /// </summary>
        /// <param name="languageSetting">The language setting.</param>
        /// <param name="currentCultureName">Name of the current culture.</param>
        /// <returns>The UI language code.</returns>
        [OperationContract]
        string GetCultureFromLanguageSetting(LanguageSetting languageSetting, string currentCultureName);
    }

    /// <summary>
    /// Interface INotification
    /// </summary>
    /// Communication interface between the background and foreground processes.
    [ServiceContract]
    public interface INotification
    {
        /// <summary>
        /// Gets the last scan details.
        /// </summary>
        /// <returns>The last auto check details.</returns>
        [OperationContract]
        AutoDetectDetails GetLastScanDetails();
    }

    /// <summary>
    /// Interface ISettings
    /// </summary>
    /// Communication interface between the background and foreground processes.
    [ServiceContract]
    public interface ISettings
    {
        /// <summary>
        /// Gets the log directory setting.
        /// </summary>
        /// <returns>Log directory setting.</returns>
        [OperationContract]
        string GetLogDirectorySetting();

        /// <summary>
        /// Sets the log directory setting.
        /// </summary>
        /// <param name="value">The value.</param>
        [OperationContract]
        void SetLogDirectorySetting(string value);

        /// <summary>
        /// Gets the download directory setting.
        /// </summary>
        /// <returns>Download directory setting.</returns>
        [OperationContract]
        string GetDownloadDirectorySetting();

        /// <summary>
        /// Sets the download directory setting.
        /// </summary>
        /// <param name="value">The value.</param>
        [OperationContract]
        void SetDownloadDirectorySetting(string value);

        /// <summary>
        /// Gets the concurrent downloads setting.
        /// </summary>
        /// <returns>Concurrent downloads.</returns>
        [OperationContract]
        int? GetConcurrentDownloadsSetting();

        /// <summary>
        /// Sets the concurrent downloads setting.
        /// </summary>
        /// <param name="value">The value.</param>
        [OperationContract]
        void SetConcurrentDownloadsSetting(int value);

        /// <summary>
        /// Gets the automatic check scan frequency setting.
        /// </summary>
        /// <returns>Check scan frequency.</returns>
        [OperationContract]
        AutoCheckScanFrequency GetAutoCheckScanFrequencySetting();

        /// <summary>
        /// Sets the automatic check scan frequency setting.
        /// </summary>
        /// <param name="value">The value.</param>
        [OperationContract]
        void SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency value);

        /// <summary>
        /// Gets the language setting.
        /// </summary>
        /// <returns>Language setting.</returns>
        [OperationContract]
        LanguageSetting GetLanguageSetting();

        /// <summary>
        /// Sets the language setting.
        /// </summary>
        /// <param name="value">The value.</param>
        [OperationContract]
        void SetLanguageSetting(LanguageSetting value);

        /// <summary>
        /// Gets the source environment setting.
        /// </summary>
        /// <returns>Source environment setting.</returns>
        [OperationContract]
        SourceEnvironment GetSourceEnvironmentSetting();

        /// <summary>
        /// Sets the source environment setting.
        /// </summary>
        /// <param name="value">The value.</param>
        [OperationContract]
        void SetSourceEnvironmentSetting(SourceEnvironment value);

        /// <summary>
        /// Gets the override intel detection setting.
        /// </summary>
        /// <returns>Override intel detection setting.</returns>
        [OperationContract]
        bool GetOverrideIntelDetectionSetting();

        /// <summary>
        /// Sets the override intel detection setting.
        /// </summary>
        /// <param name="value">The value.</param>
        [OperationContract]
        void SetOverrideIntelDetectionSetting(bool value);
    }
}
