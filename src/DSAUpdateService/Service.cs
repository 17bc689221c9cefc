/*
 * Runs the DSAUpdateService Windows service, which hosts Update as a WCF endpoint and polls for
 * new DSA releases in the background. On start, it reads the installed DSA version and asks the
 * running DSA for its log directory, falling back to a default. It then starts logging there,
 * opens the WCF host, and schedules the first poll ten minutes later. Each poll re-reads the
 * installed version, runs Update.SelfUpdate when the server reports something newer, deletes the
 * temp installer otherwise, and queues the next poll a day later.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using DownloadController = DSAUtility.DownloadController;
using DSAUtility;
using LoggingBaseClass = DSAUtility.LoggingBaseClass;
using Common = DSAUtility.Common;
using DSACore;
using static DSACore.DsaApp;
using System.IO;

namespace DSAUpdateService
{
    public class Service : ServiceBase
    {
        private EventLog _eventLog;
        private ServiceHost _updateCommunicationHost;

        /// <summary>
        /// These exceptions are kept because they can occur before logging is initialized; OnStart
        /// writes them out once the log file exists.
        /// </summary>
        private Exception _getDsaVersionException;
        private Exception _getSettingsException;
        /// <summary>
        /// This is true only when the log directory came from the running DSA; otherwise
        /// LogSettings appends a default marker.
        /// </summary>
        private bool _logDirFromSettings;
        private string _installedDsaVersion;

        private string _logDirectory;

        /// <summary>
        /// 10 × 60 × 1000 = 600,000 ms, a ten-minute wait after startup before the first check.
        /// </summary>
        const int UPDATE_CHECK_POLL_START_DELAY_MS = 10 * 60 * 1000;
        /// <summary>
        /// 1 × 24 × 60 × 60 × 1000 = 86,400,000 ms, one day, which still fits in an int for
        /// Task.Delay.
        /// </summary>
        const int UPDATE_CHECK_POLL_INTERVAL_MS = 1 * 24 * 60 * 60 * 1000;

        public static void Main()
        {
            Run(new Service());
        }

        public Service()
        {
            InitializeComponent();
            InitializeEventLog();
        }

        private void InitializeComponent()
        {
            CanHandleSessionChangeEvent = true;
            CanPauseAndContinue = true;
            CanShutdown = true;
            ServiceName = "DSAUpdateService";
        }

        /// <summary>
        /// Checking for or creating an event source can throw without administrative rights; a
        /// failure is only traced, leaving _eventLog without a source. A null log name registers
        /// the source under the Application log.
        /// </summary>
        private void InitializeEventLog()
        {
            try
            {
                _eventLog = new EventLog();

                if (!EventLog.SourceExists("DSAUpdateService"))
                {
                    EventLog.CreateEventSource("DSAUpdateService", null);
                }

                _eventLog.Source = "DSAUpdateService";
            }
            catch (Exception exc)
            {
                DsaUtility.Logging.TraceError("InitializeEventLog failed", exc, GetType(), "", nameof(InitializeEventLog));
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Must initialize _logDirectory before any exceptions can occur
                // so that the logging event is recorded to log file.
                _installedDsaVersion = Common.GetInstalledDsaVersion(out _getDsaVersionException);
                // GetSettings reads _installedDsaVersion through IsDsaInstalled, so it must run
                // after the version lookup above.
                GetSettings();
                // Logging starts only once the directory is known; errors from earlier steps are
                // held in fields and written out just below.
                DsaUtility.Logging.Initialize(_logDirectory, "UpdateService.log", false, true);
                // The user agent is set before any download, so requests from the poll or the WCF
                // service carry this service's version.
                DownloadController.DsaUserAgent = SelfVersion.DsaUpdateServiceVersionString;
                DsaUtility.Logging.TraceInformation(string.Format("Starting version {0}", SelfVersion.DsaUpdateServiceVersion), GetType(), "", nameof(OnStart));

                if (_getDsaVersionException != null)
                {
                    DsaUtility.Logging.TraceError("Exception determining if DSA is installed", _getDsaVersionException, GetType(), "", nameof(OnStart));
                }
                if (IsDsaInstalled())
                {
                    DsaUtility.Logging.TraceInformation("DSA is installed", GetType(), "", nameof(OnStart));
                }
                else
                {
                    DsaUtility.Logging.TraceInformation("DSA is not installed", GetType(), "", nameof(OnStart));
                }

                if (_getSettingsException != null)
                {
                    DsaUtility.Logging.TraceError("Exception getting settings", _getSettingsException, GetType(), "", nameof(OnStart));
                }

                LogSettings();

                // Intitialize WCF services
                try
                {
                    // ServiceHost takes its endpoints from the application configuration. A
                    // failure here is traced and startup goes on, so the update poll still runs
                    // without the listener.
                    _updateCommunicationHost = new ServiceHost(typeof(DSAUpdateCommunicationService.Update));
                    _updateCommunicationHost.Open();
                    
                    DsaUtility.Logging.TraceInformation("Update communication WCF service started", GetType(), "", nameof(OnStart));
                }
                catch (Exception exc)
                {
                    DsaUtility.Logging.TraceError("Failed to start update communication WCF service listener", exc, GetType(), "", nameof(OnStart));
                }

                InitializeUpdateCheck();

                DsaUtility.Logging.TraceInformation("Successful startup", GetType(), "", nameof(OnStart));
            }
            catch (Exception exc)
            {
                // Any other startup exception is swallowed, so the service still reports as
                // started even if later steps did not run.
                DsaUtility.Logging.TraceError("OnStart exception", exc, GetType(), "", nameof(OnStart));
            }
        }

        protected override void OnPause()
        {
            DsaUtility.Logging.TraceInformation("Service paused", GetType(), "", nameof(OnPause));
        }

        protected override void OnContinue()
        {
            DsaUtility.Logging.TraceInformation("Service continued", GetType(), "", nameof(OnContinue));
        }

        /// <summary>
        /// Close is tried unless the host is faulted, and the finally block aborts it whenever it
        /// did not reach Closed. That covers both a faulted host and a Close that threw.
        /// </summary>
        protected override void OnStop()
        {
            LoggingBaseClass.TraceMethodStart(GetType(), "", nameof(OnStop));

            // WCF service
            if (_updateCommunicationHost != null)
            {
                try
                {
                    if (_updateCommunicationHost.State != CommunicationState.Faulted)
                    {
                        _updateCommunicationHost.Close();
                    }
                }
                finally
                {
                    if (_updateCommunicationHost.State != CommunicationState.Closed)
                    {
                        _updateCommunicationHost.Abort();
                    }
                }
            }

            LoggingBaseClass.TraceMethodEnd(GetType(), "", nameof(OnStop));
        }

        protected override void OnShutdown()
        {

        }

        /// <summary>
        /// Start a separate long-running task that keeps checking for updates to DSA.
        /// If no update is started, a previously downloaded installer file is deleted.
        /// </summary>
        private void InitializeUpdateCheck()
        {
            // The task is not awaited; exceptions from the update check itself are caught inside
            // UpdateCheckPoll.
            Task.Run(async () =>
            {
                await Task.Delay(UPDATE_CHECK_POLL_START_DELAY_MS);

                UpdateCheckPoll();
            });

            DsaUtility.Logging.TraceInformation("Update Check poll started", GetType(), "", nameof(InitializeUpdateCheck));
        }

        /// <summary>
        /// Check for updates every day and kickoff the installer if a new version is found.
        /// </summary>
        private void UpdateCheckPoll()
        {
            LoggingBaseClass.TraceMethodStart(GetType(), "", nameof(UpdateCheckPoll));

            try
            {
                // The version is re-read on every poll, so an install or uninstall between polls
                // is seen.
                _installedDsaVersion = Common.GetInstalledDsaVersion(out _getDsaVersionException);
                Version currentDsaVersion = IsDsaInstalled() ? new Version(_installedDsaVersion) : new Version(0, 0, 0, 0);
                var latestDsaVersionDetails = DsaVersion.GetLatestDsaDetails();
                // Null details skip the update and fall through to the cleanup below.
                if (latestDsaVersionDetails != null && !DsaVersion.IsUpToDate(latestDsaVersionDetails.VersionNumber, currentDsaVersion))
                {
                    DsaUtility.Logging.TraceInformation(string.Format("IDSA is out-of-date. Current version: {0}, Latest version: {1}",currentDsaVersion, latestDsaVersionDetails.VersionNumber), GetType(), "", nameof(UpdateCheckPoll));
                    var update = new DSAUpdateCommunicationService.Update();
                    var result = update.SelfUpdate(latestDsaVersionDetails);
                    // On Success the method returns before queuing another poll, so no further
                    // check runs in this process. Any other result falls through and deletes the
                    // installer.
                    if (result == SelfUpdateResult.Success)
                    {
                        LoggingBaseClass.TraceMethodEnd(GetType(), $"{result}", nameof(UpdateCheckPoll));
                        return;
                    }
                }

                // In case the installer was manually started, delete the downloaded file since it is no longer needed.
                DeleteDownloadedInstaller();
            }
            catch (Exception exc)
            {
                DsaUtility.Logging.TraceError("Exception in UpdateCheckPoll", exc, GetType(), "", nameof(UpdateCheckPoll));
            }

            // Each poll queues the next one on a fresh task and returns, so repeated polling does
            // not deepen the call stack. This runs after both a normal check and an exception.
            Task.Run(async () =>
            {
                await Task.Delay(UPDATE_CHECK_POLL_INTERVAL_MS);

                UpdateCheckPoll();
            });

            LoggingBaseClass.TraceMethodEnd(GetType(), "", nameof(UpdateCheckPoll));
        }

        /// <summary>
        /// This only checks for a non-null string; an installed version that fails to parse still
        /// counts as installed.
        /// </summary>
        private bool IsDsaInstalled()
        {
            return _installedDsaVersion != null;
        }

        /// <summary>
        /// Called at startup to get any settings needed at this time.
        /// </summary>
        private void GetSettings()
        {
            // The directory is reset first so that a value from an earlier call never survives.
            _logDirectory = null;
            if (IsDsaInstalled())
            {
                try
                {
                    // Ask DSA for values that are needed

                    using (var dsaClient = new DSACommunicationServiceProxy.DsaClient())
                    {
                        // These calls close the WCF channel when finished passing values that are needed.

                        _logDirectory = dsaClient.GetLogDirectorySetting();
                        // The flag is set only after the call to the running DSA returns without
                        // throwing.
                        _logDirFromSettings = true;
                    }
                }
                catch (Exception exc)
                {
                    // Failing to get settings from DSA is OK.
                    _getSettingsException = exc;
                    _logDirectory = null;
                    _logDirFromSettings = false;
                }
            }

            // Set default if needed
            if (_logDirectory == null)
            {
                // The default is used when DSA is not installed, the settings call failed, or it
                // returned null.
                _logDirectory = DsaUtility.Logging.GetDefaultLoggingDirectory();
            }
        }

        private void LogSettings()
        {
            DsaUtility.Logging.TraceInformation(string.Format("IsDevBuild: {0}", Common.IsDevBuild()), GetType(), "", nameof(LogSettings));
            DsaUtility.Logging.TraceInformation(string.Format("IsBetaBuild: {0}", Common.IsBetaBuild()), GetType(), "", nameof(LogSettings));

            DsaUtility.Logging.TraceInformation("LogDirectory: " + _logDirectory + (!_logDirFromSettings ? " (default)" : ""), GetType(), "", nameof(LogSettings));
        }

        /// <summary>
        /// In case the DSA installer is run mannually, the downloaded file is no longer needed
        /// and should be deleted.
        /// </summary>
        private void DeleteDownloadedInstaller()
        {
            // The path comes from Update, so the file deleted here is the same one SelfUpdate
            // downloads.
            var updateService = new DSAUpdateCommunicationService.Update();
            var installerFilename = updateService.GetDownloadedInstallerFilename();

            try
            {
                // Any result other than SafeFile throws into the catch, so the file is left in
                // place and only a warning is logged.
                if (new FileHelper().IsFileSafe(installerFilename) != FileHelper.PathSafetyEnum.SafeFile)
                {
                    throw new Exception(installerFilename + " is not safe");
                }

                if (File.Exists(installerFilename))
                {
                    File.Delete(installerFilename);
                    DsaUtility.Logging.TraceInformation("Deleted " + installerFilename, GetType(), "", nameof(DeleteDownloadedInstaller));
                }
            }
            catch (Exception exc)
            {
                DsaUtility.Logging.TraceWarning("Failed to delete " + installerFilename, exc, GetType(), "", nameof(DeleteDownloadedInstaller));
            }
        }
    }
}
