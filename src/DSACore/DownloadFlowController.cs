/*
 * Runs each selected record's download as a thread-pool task, up to a number at once read from the
 * settings, and keeps one DownloadProgress per record ID for callers to poll. Pause, resume and
 * cancel act on that progress through its Gate event and cancellation token, which the running
 * download checks before it starts and on each progress callback. A new download of a record
 * replaces its progress entry but is chained after the previous task, so two downloads of one
 * record do not write its file at the same time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DSAUtility;
using AvailableSoftware = DSACore.Refactor.Models.AvailableSoftware;

namespace DSACore
{
    /// <summary>
    /// Downloads a session's selected software in the background, a few files at a time, and checks each file's size and MD5 hash.
    /// </summary>
    public class DownloadFlowController : LoggingBaseClass
    {
        /// <summary>
        /// The folder, within the download directory, that DSA downloads to.
        /// </summary>
        public const string DownloadDirectorySubfolder = "Intel Driver and Support Assistant";

        private const int ALL_RECORDS = -1;

        private readonly FileHelper _fileHelper = new FileHelper();
        private readonly object _lock = new object();
        /// <summary>
        /// Created on the first DownloadDrivers call, so its size is the ConcurrentDownloads
        /// setting at that moment.
        /// </summary>
        private SemaphoreSlim _downloadSlots;

        public ConcurrentDictionary<int, DownloadProgress> DownloadProgressByRecordId { get; } = new ConcurrentDictionary<int, DownloadProgress>();

        public void DownloadDrivers(List<AvailableSoftware> availableSoftware, string downloadDirectory)
        {
            TraceMethodStart($"downloadDirectory: {downloadDirectory}, records: {availableSoftware.Select(s => s.RecordId).FlattenList()}");
            if (!_fileHelper.CreateSafeDirectory(downloadDirectory))
            {
                throw new ArgumentException($"{downloadDirectory} is not a safe directory");
            }

            lock (_lock)
            {
                if (_downloadSlots == null)
                {
                    _downloadSlots = new SemaphoreSlim(DsaApp.Settings.ConcurrentDownloads);
                }

                foreach (var software in availableSoftware)
                {
                    // A queued, downloading or paused record is left alone; a finished, failed or
                    // cancelled one gets a fresh DownloadProgress.
                    if (DownloadProgressByRecordId.TryGetValue(software.RecordId, out var current) && current.IsActive)
                    {
                        continue;
                    }

                    Start(new DownloadProgress(software, downloadDirectory));
                }
            }

            TraceMethodEnd();
        }

        public void PauseDownload(int recordId)
        {
            foreach (var progress in Select(recordId).Where(p => p.Status == DownloadState.Queued || p.Status == DownloadState.Downloading))
            {
                // Resetting the gate blocks the task at its next Gate.Wait: before it starts, or
                // in its next progress callback.
                progress.Gate.Reset();
                progress.Status = DownloadState.Paused;
            }
        }

        public void ResumeDownload(int recordId)
        {
            foreach (var progress in Select(recordId).Where(p => p.Status == DownloadState.Paused))
            {
                // Started tells whether the task got past the gate before, so a paused download
                // returns to Downloading and one that never began returns to Queued.
                progress.Status = progress.Started ? DownloadState.Downloading : DownloadState.Queued;
                progress.Gate.Set();
            }
        }

        public void CancelDownload(int recordId)
        {
            foreach (var progress in Select(recordId).Where(p => p.IsActive))
            {
                // The token ends any wait for a slot or the gate, and makes the progress
                // callback's Gate.Wait throw OperationCanceledException.
                progress.Cancellation.Cancel();
                progress.Status = DownloadState.Cancelled;
            }
        }

        /// <summary>
        /// Downloads again what failed or was cancelled.
        /// </summary>
        public void RetryDownload(int recordId)
        {
            lock (_lock)
            {
                // Any record that is neither active nor Downloaded starts over with a new progress
                // and a new token.
                foreach (var progress in Select(recordId).Where(p => !p.IsActive && p.Status != DownloadState.Downloaded).ToList())
                {
                    Start(new DownloadProgress(progress.Software, progress.DownloadDirectory));
                }
            }
        }

        private IEnumerable<DownloadProgress> Select(int recordId)
        {
            // ALL_RECORDS selects every entry; ToList takes a snapshot, so the dictionary can
            // change while callers loop.
            return DownloadProgressByRecordId.Where(p => recordId == ALL_RECORDS || p.Key == recordId).Select(p => p.Value).ToList();
        }

        private void Start(DownloadProgress progress)
        {
            // A download started again waits until the record's previous download has stopped writing its file
            DownloadProgressByRecordId.TryGetValue(progress.Software.RecordId, out var previous);
            DownloadProgressByRecordId[progress.Software.RecordId] = progress;
            // ContinueWith runs Download however the previous task ended, on the thread pool
            // through TaskScheduler.Default.
            progress.Task = (previous?.Task ?? Task.CompletedTask).ContinueWith(_ => Download(progress), TaskScheduler.Default);
        }

        private void Download(DownloadProgress progress)
        {
            var software = progress.Software;
            var token = progress.Cancellation.Token;
            var path = Path.Combine(progress.DownloadDirectory, software.FileName);
            var slotTaken = false;
            try
            {
                // Order matters: a slot is taken first, then the gate is passed, and only then is
                // the download marked Started.
                _downloadSlots.Wait(token);
                slotTaken = true;
                progress.Gate.Wait(token);
                progress.Started = true;
                progress.Status = DownloadState.Downloading;

                // A file left from an earlier download that already matches the size and hash is
                // kept without a request.
                if (!IsValidFile(path, software))
                {
                    if (!SecurityController.VerifyDownloadUrl(software.DownloadUrl))
                    {
                        throw new Exception($"{software.DownloadUrl} is not a download URL");
                    }

                    DownloadController.GetInstance().DownloadFileToFilename(new Uri(software.DownloadUrl), path, (downloaded, size) =>
                    {
                        progress.BytesDownloaded = downloaded;
                        progress.Gate.Wait(token);
                        return true;
                    });

                    // A file that fails the check is deleted, and the record ends Failed through
                    // the general catch below.
                    if (!IsValidFile(path, software))
                    {
                        File.Delete(path);
                        throw new Exception($"{path} does not have size {software.FileSize} and MD5 hash {software.FileHash}");
                    }
                }

                // Set to the full size so that a kept file also reports complete.
                progress.BytesDownloaded = software.FileSize;
                progress.Status = DownloadState.Downloaded;
            }
            catch (OperationCanceledException)
            {
                progress.Status = DownloadState.Cancelled;
            }
            catch (WebException ex)
            {
                DsaUtility.Logging.TraceError($"Failed to download {software.DownloadUrl}", ex, GetType());
                // A timeout maps to Timeout; any other WebException status maps to Unavailable.
                progress.Status = ex.Status == WebExceptionStatus.Timeout ? DownloadState.Timeout : DownloadState.Unavailable;
            }
            catch (IOException ex)
            {
                DsaUtility.Logging.TraceError($"Failed to write {path}", ex, GetType());
                progress.Status = DownloadState.WriteError;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError($"Failed to download record {software.RecordId}", ex, GetType());
                progress.Status = DownloadState.Failed;
            }
            finally
            {
                // Only a successful Wait took a slot; releasing after a cancelled Wait would raise
                // the count above the limit.
                if (slotTaken)
                {
                    _downloadSlots.Release();
                }

                // A cancelled download's partial file is removed, but a complete, valid one stays.
                if (progress.Status == DownloadState.Cancelled && File.Exists(path) && !IsValidFile(path, software))
                {
                    File.Delete(path);
                }
            }
        }

        private bool IsValidFile(string path, AvailableSoftware software)
        {
            // Checks existence, path safety and exact length before the hash, so the hash is
            // computed only when the cheaper checks pass; the hash comparison ignores case.
            return File.Exists(path)
                   && _fileHelper.IsFileSafe(path) == FileHelper.PathSafetyEnum.SafeFile
                   && new FileInfo(path).Length == software.FileSize
                   && string.Equals(SecurityController.CalculateFileHash(path), software.FileHash, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The progress of one record's download.
    /// </summary>
    public class DownloadProgress
    {
        internal DownloadProgress(AvailableSoftware software, string downloadDirectory)
        {
            Software = software;
            DownloadDirectory = downloadDirectory;
            Size = software.FileSize;
        }

        public long Size { get; }

        public long BytesDownloaded { get; internal set; }

        public DownloadState Status { get; internal set; } = DownloadState.Queued;

        internal AvailableSoftware Software { get; }

        internal string DownloadDirectory { get; }

        internal bool Started { get; set; }

        internal bool IsActive => Status == DownloadState.Queued || Status == DownloadState.Downloading || Status == DownloadState.Paused;

        /// <summary>
        /// Starts set, so a new download is not paused; PauseDownload resets it and ResumeDownload
        /// sets it.
        /// </summary>
        internal ManualResetEventSlim Gate { get; } = new ManualResetEventSlim(true);

        internal CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();

        internal Task Task { get; set; }
    }
}
