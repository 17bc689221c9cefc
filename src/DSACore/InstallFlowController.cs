/*
 * Queues each selected record's install as a step in one task chain, so installs run one after
 * another in the order requested. Each step starts DSAServiceHelper.exe with the session and
 * record ID and waits for it to exit. The helper's exit code decides the record's InstallProgress
 * status, and a reboot code also records the install state and may ask for a scan after the
 * reboot. A shared lock keeps CancelInstall and the start of an install from racing: an install
 * still Unstarted when its turn comes runs, and a Canceled one is skipped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DSAUtility;
using AvailableSoftware = DSACore.Refactor.Models.AvailableSoftware;

namespace DSACore
{
    /// <summary>
    /// Installs a session's downloaded software in the background, one at a time, through DSAServiceHelper.
    /// </summary>
    public class InstallFlowController : LoggingBaseClass
    {
        private const int ALL_RECORDS = -1;
        private const int ERROR_SUCCESS = 0;
        /// <summary>
        /// The Windows Installer codes for success with a reboot started (1641) and with a reboot
        /// still required (3010).
        /// </summary>
        private const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        private const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

        private readonly ulong _sessionId;
        private readonly object _lock = new object();
        private Task _installs = Task.CompletedTask;

        public InstallFlowController(ulong sessionId)
        {
            _sessionId = sessionId;
        }

        public string DownloadDirectory { get; set; }

        public ConcurrentDictionary<int, InstallProgress> InstallProgressById { get; } = new ConcurrentDictionary<int, InstallProgress>();

        public void InstallDrivers(List<AvailableSoftware> availableSoftware, bool startScanIfRebootNeeded)
        {
            TraceMethodStart($"records: {availableSoftware.Select(s => s.RecordId).FlattenList()}, startScanIfRebootNeeded: {startScanIfRebootNeeded}");
            lock (_lock)
            {
                foreach (var software in availableSoftware)
                {
                    // A record already waiting or installing is not queued twice; one that
                    // finished, failed or was canceled gets a new InstallProgress that replaces
                    // the old one.
                    if (InstallProgressById.TryGetValue(software.RecordId, out var current)
                        && (current.Status == InstallationStatus.Unstarted || current.Status == InstallationStatus.Installing))
                    {
                        continue;
                    }

                    var progress = new InstallProgress();
                    InstallProgressById[software.RecordId] = progress;
                    // Each install continues the previous one however it ended; Install catches
                    // its own exceptions, so the chain keeps going after a failure.
                    _installs = _installs.ContinueWith(_ => Install(software, progress, startScanIfRebootNeeded), TaskScheduler.Default);
                }
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Cancels the installs that have not started yet.
        /// </summary>
        public void CancelInstall(int recordId)
        {
            lock (_lock)
            {
                foreach (var progress in InstallProgressById.Where(p => recordId == ALL_RECORDS || p.Key == recordId).Select(p => p.Value))
                {
                    if (progress.Status == InstallationStatus.Unstarted)
                    {
                        progress.Status = InstallationStatus.Canceled;
                    }
                }
            }
        }

        /// <summary>
        /// A process's exit status keeps only the low 8 bits of its exit code on Unix: there the installers'
        /// reboot codes arrive as 194 (3010) and 105 (1641).
        /// </summary>
        private static int ToWindowsExitCode(int exitCode)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                if (exitCode == (ERROR_SUCCESS_REBOOT_REQUIRED & 0xFF))
                {
                    return ERROR_SUCCESS_REBOOT_REQUIRED;
                }

                if (exitCode == (ERROR_SUCCESS_REBOOT_INITIATED & 0xFF))
                {
                    return ERROR_SUCCESS_REBOOT_INITIATED;
                }
            }

            // On other platforms, and for any other code, the exit code is returned unchanged.
            return exitCode;
        }

        private void Install(AvailableSoftware software, InstallProgress progress, bool startScanIfRebootNeeded)
        {
            lock (_lock)
            {
                // Checked under the lock shared with CancelInstall, so a record canceled before
                // its turn returns here and keeps its Canceled status.
                if (progress.Status != InstallationStatus.Unstarted)
                {
                    return;
                }

                progress.Status = InstallationStatus.Installing;
            }

            try
            {
                // The helper is looked up next to this assembly and gets the session and record ID
                // as arguments, e.g. "install 5 42".
                var helper = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "DSAServiceHelper.exe");
                int exitCode;
                using (var process = Process.Start(new ProcessStartInfo(helper, $"install {_sessionId} {software.RecordId}") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    // Blocks this chain step until the helper exits, which holds back the next
                    // queued install.
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }

                DsaUtility.Logging.TraceInformation($"Install of record {software.RecordId} exited with {exitCode}", GetType());
                exitCode = ToWindowsExitCode(exitCode);
                switch (exitCode)
                {
                    case ERROR_SUCCESS:
                        progress.Status = InstallationStatus.Success;
                        break;
                    case ERROR_SUCCESS_REBOOT_INITIATED:
                    case ERROR_SUCCESS_REBOOT_REQUIRED:
                        // On a reboot code the record's file hash is stored, and the
                        // start-on-reboot flag is set only when the caller asked for a scan after
                        // a reboot.
                        RegistryController.GetInstance().SetInstallState(software.RecordId, software.FileHash);
                        if (startScanIfRebootNeeded)
                        {
                            RegistryController.GetInstance().SetStartOnRebootFlag(true);
                        }

                        // 1641 means the reboot has already been started, hence ImmediateReboot;
                        // 3010 means one is still required, hence AwaitingReboot.
                        progress.Status = exitCode == ERROR_SUCCESS_REBOOT_INITIATED ? InstallationStatus.ImmediateReboot : InstallationStatus.AwaitingReboot;
                        break;
                    default:
                        progress.Status = InstallationStatus.Failed;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Also covers a helper that cannot be started, e.g. a missing
                // DSAServiceHelper.exe.
                DsaUtility.Logging.TraceError($"Failed to install record {software.RecordId}", ex, GetType());
                progress.Status = InstallationStatus.Failed;
            }
        }
    }

    /// <summary>
    /// The progress of one record's install.
    /// </summary>
    public class InstallProgress
    {
        public InstallationStatus Status { get; internal set; } = InstallationStatus.Unstarted;
    }
}
