/*
 * Download operations for one client session: each method looks the session up in the shared
 * SessionsContainer singleton, validates the session id and any record ids against the session's
 * detection result, then delegates to the session's DownloadFlowController or
 * InstallFlowController. A download directory must be set first, through
 * SetSessionDownloadDirectory or ResolveDownloadDirectory, because Start rejects a session without
 * one. Both setters append the flow controller's subfolder and write the same path into the
 * session data and the install flow controller. Validation failures before the try blocks surface
 * as ArgumentException, while ArgumentException raised inside the try blocks is rewrapped as a
 * plain Exception, so the two reach the caller as different types.
 */
using DSACore;
using DSAUtility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DSACore.Refactor.Models;
using DSARestService.ClientModels;
using DSACore.WcfModels;

namespace DSARestService
{
    public class Download : DSAUtility.LoggingBaseClass
    {
        /// <summary>
        /// Re-reads the singleton on every access; the class holds no session state of its own.
        /// </summary>
        SessionsContainer _sessionsContainer => SessionsContainer.GetInstance();
        public void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory)
        {
            TraceMethodStart($"sessionId: {sessionId}, downloadDirectory: {downloadDirectory}");

            // Unlike the other methods, this one logs a warning for an unknown session before
            // throwing.
            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                DsaUtility.Logging.TraceWarning($"Unknown session {sessionId}", GetType(), "", nameof(SetSessionDownloadDirectory));
                throw new ArgumentException($"unknown sessionId {sessionId}");
            }

            try
            {
                var sessionData = _sessionsContainer.Sessions[sessionId].SessionData;
                // For example, a root of "D:\Data" becomes "D:\Data" combined with the
                // controller's subfolder. A null root makes Path.Combine throw
                // ArgumentNullException, which is an ArgumentException and is therefore caught
                // below and rewrapped.
                downloadDirectory = GetFullDownloadPath(downloadDirectory);
                DsaUtility.Logging.TraceInformation($"Setting downloadDirectory to {downloadDirectory} for session {sessionId}", GetType(), "", nameof(SetSessionDownloadDirectory));
                sessionData.SessionDownloadDirectory = downloadDirectory;
                // The install flow controller gets the same path so installs read files from the
                // directory the downloads were written to.
                sessionData.InstallFlowController.DownloadDirectory = downloadDirectory;
            }
            catch (ArgumentException ex)
            {
                DsaUtility.Logging.TraceError($"Failed to set session download directory {ex}", GetType(), "", nameof(SetSessionDownloadDirectory));
                // Rewrapping drops the ArgumentException type, so callers see a plain Exception
                // with the same message and the original as the inner exception.
                throw new Exception(ex.Message, ex);
            }
            catch(Exception ex)
            {
                DsaUtility.Logging.TraceError($"Failed to set session download directory {ex}", GetType(), "", nameof(SetSessionDownloadDirectory));
                // A bare throw keeps the original stack trace.
                throw;
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Starts downloading the chosen records into the session directory and returns an empty
        /// object as the response body. An empty id list passes the check (All is true for no
        /// elements), so DownloadDrivers is called with an empty list.
        /// </summary>
        public object Start(ulong sessionId, List<int> ids)
        {
            TraceMethodStart($"sessionId: {sessionId}, ids: {ids}");
            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionId {sessionId}");
            }

            var session = _sessionsContainer.Sessions[sessionId];
            // Requires one of the two directory setters to have run earlier for this session.
            if (string.IsNullOrWhiteSpace(session.SessionData.SessionDownloadDirectory))
            {
                throw new ArgumentException("unknown session download directory");
            }

            // Every requested id must match a RecordId in AvailableSoftware; one unknown id
            // rejects the whole request before anything is downloaded.
            if (!ids.All(id => session.SessionData.DetectionResult.AvailableSoftware.Any(au => au.RecordId == id)))
            {
                throw new ArgumentException($"unknown ids " + ids.FlattenList());
            }

            try
            {
                // Filtering AvailableSoftware rather than mapping ids means duplicates collapse:
                // ids [3, 3, 7] select records 3 and 7 once each, in AvailableSoftware order.
                var selectedDrivers = session.SessionData.DetectionResult.AvailableSoftware.Where(au => ids.Contains(au.RecordId)).ToList();
                session.SessionData.DownloadFlowController.DownloadDrivers(selectedDrivers, session.SessionData.SessionDownloadDirectory);
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }

            TraceMethodEnd();
            return new object();
        }

        /// <summary>
        /// Uses the configured root download directory when one is set; otherwise hands resolution
        /// to DsaApp.Settings.ResolveSystemDownloadDirectory.
        /// </summary>
        public void ResolveDownloadDirectory(ulong sessionId)
        {
            TraceMethodStart($"sessionId: {sessionId}");
            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }

            try
            {
                var rootDownloadDirectory = DsaApp.Settings.DownloadDirectory;

                if (!string.IsNullOrWhiteSpace(rootDownloadDirectory))
                {
                    var sessionData = _sessionsContainer.Sessions[sessionId].SessionData;
                    // Same subfolder rule as SetSessionDownloadDirectory, so both routes produce
                    // paths of the same shape.
                    rootDownloadDirectory = GetFullDownloadPath(rootDownloadDirectory);
                    DsaUtility.Logging.TraceInformation($"Set session ({sessionId}) download directory to {rootDownloadDirectory}",
                        GetType(), "", nameof(ResolveDownloadDirectory));
                    sessionData.SessionDownloadDirectory = rootDownloadDirectory;
                    sessionData.InstallFlowController.DownloadDirectory = rootDownloadDirectory;
                }
                else
                {
                    // In this branch this method assigns no session directory itself, so Start
                    // keeps rejecting the session until a directory is set by some other route.
                    DsaApp.Settings.ResolveSystemDownloadDirectory(sessionId);
                    DsaUtility.Logging.TraceInformation($"Started DSAServiceHelper to retrieve user's download directory for session {sessionId}",
                                GetType(), "", nameof(ResolveDownloadDirectory));
                }
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }
            
            TraceMethodEnd();
        }

        /// <summary>
        /// Builds a snapshot of per-record download progress under the key "Downloads". When the
        /// controller has no progress map yet, the list is empty rather than an error.
        /// </summary>
        internal Dictionary<string, object> GetProgress(ulong sessionId)
        {
            TraceMethodStart($"sessionId: {sessionId}");

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }

            Dictionary<string, object> results;

            try
            {
                var session = _sessionsContainer.Sessions[sessionId];
                List<DownloadStatus> downloadStatuses = new List<DownloadStatus>();
                var downloadProgressByRecordId = session.SessionData.DownloadFlowController.DownloadProgressByRecordId;
                if (downloadProgressByRecordId != null)
                {
                    foreach (var recordId in downloadProgressByRecordId.Keys)
                    {
                        var downloadStatus = new DownloadStatus()
                        {
                            Id = recordId
                        };

                        var progress = downloadProgressByRecordId[recordId];
                        downloadStatus.Size = progress.Size;
                        downloadStatus.BytesDownloaded = progress.BytesDownloaded;
                        // The status enum is sent as its integer value, so clients depend on the
                        // enum's numeric order.
                        downloadStatus.Status = (int)progress.Status;
                        downloadStatuses.Add(downloadStatus);
                    }
                }

                // The "Downloads" key is the name clients read the list under.
                results = new Dictionary<string, object>() { { "Downloads", downloadStatuses } };
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }

            TraceMethodEnd($"{results}");
            return results;
        }

        /// <summary>
        /// Pause, Resume and Cancel share one rule: -1 skips the record check and is passed to the
        /// controller unchanged, where its handling is decided; any other id must exist in
        /// AvailableSoftware.
        /// </summary>
        internal object Pause(ulong sessionId, int downloadCenterRecordId)
        {
            TraceMethodStart($"sessionId: {sessionId}, downloadCenterRecordId: {downloadCenterRecordId}");

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }

            var session = _sessionsContainer.Sessions[sessionId];
            if (downloadCenterRecordId != -1 && session.SessionData.DetectionResult.AvailableSoftware.All(au => au.RecordId != downloadCenterRecordId))
            {
                throw new ArgumentException($"unknown id {downloadCenterRecordId}");
            }

            try
            {
                session.SessionData.DownloadFlowController.PauseDownload(downloadCenterRecordId);
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }

            TraceMethodEnd();
            return new object();
        }

        internal object Resume(ulong sessionId, int downloadCenterRecordId)
        {
            TraceMethodStart($"sessionId: {sessionId}, downloadCenterRecordId: {downloadCenterRecordId}");

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }

            var session = _sessionsContainer.Sessions[sessionId];
            if (downloadCenterRecordId != -1 && session.SessionData.DetectionResult.AvailableSoftware.All(au => au.RecordId != downloadCenterRecordId))
            {
                throw new ArgumentException($"unknown id {downloadCenterRecordId}");
            }

            try
            {
                session.SessionData.DownloadFlowController.ResumeDownload(downloadCenterRecordId);
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }

            TraceMethodEnd();
            return new object();
        }

        /// <summary>
        /// Unlike its siblings, this method traces its start without arguments.
        /// </summary>
        public object Cancel(ulong sessionId, int downloadCenterRecordId)
        {
            TraceMethodStart();

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }

            var session = _sessionsContainer.Sessions[sessionId];
            if (downloadCenterRecordId != -1 && session.SessionData.DetectionResult.AvailableSoftware.All(au => au.RecordId != downloadCenterRecordId))
            {
                throw new ArgumentException($"unknown id {downloadCenterRecordId}");
            }

            try
            {
                session.SessionData.DownloadFlowController.CancelDownload(downloadCenterRecordId);
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }

            TraceMethodEnd();
            return new object();
        }

        /// <summary>
        /// Unlike Pause, Resume and Cancel, there is no -1 exemption here, so -1 is rejected unless
        /// a record actually has that id.
        /// </summary>
        internal object Retry(ulong sessionId, int downloadCenterRecordId)
        {
            TraceMethodStart($"sessionId: {sessionId}, downloadCenterRecordId: {downloadCenterRecordId}");

            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }

            var session = _sessionsContainer.Sessions[sessionId];
            if (session.SessionData.DetectionResult.AvailableSoftware.All(au => au.RecordId != downloadCenterRecordId))
            {
                throw new ArgumentException($"unknown id {downloadCenterRecordId}");
            }

            try
            {
                session.SessionData.DownloadFlowController.RetryDownload(downloadCenterRecordId);
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }

            TraceMethodEnd();
            return new object();
        }

        /// <summary>
        /// Path.Combine inserts a separator only when the root lacks one, and returns the subfolder
        /// alone if the subfolder is an absolute path.
        /// </summary>
        string GetFullDownloadPath(string rootDownloadDirectory)
        {
            var subfolder = DownloadFlowController.DownloadDirectorySubfolder;
            return Path.Combine(rootDownloadDirectory, subfolder);
        }
    }
}
