/*
 * Install operations for one client session, resolved through the SessionsContainer singleton and
 * delegated to the session's InstallFlowController. The two query or setter methods
 * (GetInstallDetail, SetArchiveExtractPath) never throw: unknown sessions, unknown records and
 * errors yield null or a silent return. Start, GetProgress and Cancel throw ArgumentException for
 * unknown sessions or ids and rewrap ArgumentException from the controller as a plain Exception.
 * Installs read the session download directory that the download side sets.
 */
using DSACore;
using DSAUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using DSACore.Refactor.Models;
using DSARestService.ClientModels;
using DSACore.WcfModels;

namespace DSARestService
{
    public class Install : DSAUtility.LoggingBaseClass
    {
        SessionsContainer SessionsContainer => SessionsContainer.GetInstance();

        /// <summary>
        /// Returns null for an unknown session, an unknown record, or any exception while building
        /// the result, so callers must check for null. The directory comes from the session and the
        /// file data from the detected record.
        /// </summary>
        public InstallDetail GetInstallDetail(ulong sessionId, int recordId)
        {
            if (!SessionsContainer.Sessions.ContainsKey(sessionId))
            {
                return null;
            }

            var session = SessionsContainer.Sessions[sessionId];
            var record = session.SessionData.DetectionResult.AvailableSoftware.Find(au => au.RecordId == recordId);
            if (record == null)
            {
                return null;
            }

            try
            {
                var installDetail = new InstallDetail()
                {
                    DownloadDirectory = session.SessionData.SessionDownloadDirectory,
                    FileName = record.FileName,
                    FileSize = record.FileSize,
                    FileHash = record.FileHash,
                    CommandParameters = record.CommandParameters,
                    HardwareSignature = record.DeviceHardwareId
                };

                return installDetail;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(GetInstallDetail));
                return null;
            }
        }

        /// <summary>
        /// Sets where a record's archive is extracted. If no record has this id, Find returns null
        /// and the assignment throws NullReferenceException, which is logged and swallowed, so the
        /// caller gets no signal.
        /// </summary>
        public void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath)
        {
            if (!SessionsContainer.Sessions.ContainsKey(sessionId))
            {
                return;
            }

            var session = SessionsContainer.Sessions[sessionId];
            try
            {
                session.SessionData.DetectionResult.AvailableSoftware
                    .Find(au => au.RecordId == recordId).ArchiveExtractPath = extractPath;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(SetArchiveExtractPath));
            }
        }

        /// <summary>
        /// startScanIfRebootNeeded defaults to true and is passed unchanged to InstallDrivers.
        /// </summary>
        public object Start(ulong sessionId, List<int> ids, bool startScanIfRebootNeeded = true)
        {
            if (!SessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionId {sessionId}");
            }

            var session = SessionsContainer.Sessions[sessionId];
            // As in the download Start, one unknown id rejects the request, and an empty list
            // passes and installs nothing.
            if (!ids.All(id => session.SessionData.DetectionResult.AvailableSoftware.Any(au => au.RecordId == id)))
            {
                throw new ArgumentException($"unknown ids " + ids.FlattenList());
            }

            try
            {
                // Duplicate ids collapse because the records are filtered from AvailableSoftware,
                // not looked up per id.
                var selectedDrivers = session.SessionData.DetectionResult.AvailableSoftware.Where(au => ids.Contains(au.RecordId)).ToList();
                session.SessionData.InstallFlowController.InstallDrivers(selectedDrivers, startScanIfRebootNeeded);
                return new object();
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Reports only an integer status per record under the key "Installs". A null progress map
        /// gives an empty list.
        /// </summary>
        internal Dictionary<string, object> GetProgress(ulong sessionId)
        {
            if (!SessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }

            try
            {
                var session = SessionsContainer.Sessions[sessionId];

                List<InstallStatus> installStatuses = new List<InstallStatus>();
                var installProgressById = session.SessionData.InstallFlowController.InstallProgressById;
                if (installProgressById != null)
                {
                    foreach (var recordId in installProgressById.Keys)
                    {
                        var installStatus = new InstallStatus() { Id = recordId };

                        var progress = installProgressById[recordId];
                        installStatus.Status = (int)progress.Status;
                        installStatuses.Add(installStatus);
                    }
                }

                return new Dictionary<string, object>() { { "Installs", installStatuses } };
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        public object Cancel(ulong sessionId, int downloadCenterRecordId)
        {
            if (!SessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }

            var session = SessionsContainer.Sessions[sessionId];
            // -1 bypasses the record check and is passed to CancelInstall as is.
            if (downloadCenterRecordId != -1 && session.SessionData.DetectionResult.AvailableSoftware.All(au => au.RecordId != downloadCenterRecordId))
            {
                throw new ArgumentException($"unknown id {downloadCenterRecordId}");
            }

            try
            {
                session.SessionData.InstallFlowController.CancelInstall(downloadCenterRecordId);
                return new object();
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
