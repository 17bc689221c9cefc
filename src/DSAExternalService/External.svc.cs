/*
 * Runs driver detection for a client, keeps the result in a new session, and converts the core
 * software records into client models for the service response. The returned session id is the key
 * for every later call. Download, install and progress calls look up that id in the shared
 * SessionsContainer singleton, or pass it to Download and Install objects. Because of this,
 * GetProductsAndDownloads must succeed before any other call can find its session. Each call
 * builds new helper objects, so only the session container keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Runtime.Serialization;
using DSACore;
using DSAUtility;
using DSACore.Refactor.Controllers.Computer;
using DSARestService;
using DSAExternalService.Resources;
using DSADownloadCenter;
using static DSADownloadCenter.ManifestTypes;

namespace DSAExternalService
{
    /// <summary>
    /// Data contract returned by detection; it carries only client-side models and the inventory
    /// tree, not the core available-software objects.
    /// </summary>
    [DataContract]
    public class DetectionResult
    {
        /// <summary>
        /// Id of the session created during detection; clients pass it back to the download,
        /// install and progress operations.
        /// </summary>
        [DataMember]
        public ulong SessionId { get; set; }

        [DataMember]
        public SystemInventoryNode Inventory { get; set; }

        [DataMember]
        public List<DSARestService.ClientModels.Device> Devices { get; set; }
    }

    /// <summary>
    /// Has no fields of its own, so per-client state lives only in the sessions held by
    /// SessionsContainer.
    /// </summary>
    public class External : LoggingBaseClass, IExternal
    {
        /// <summary>
        /// Runs detection.
        /// </summary>
        public DetectionResult GetProductsAndDownloads(string language, string country)
        {
            // Declared outside the try so the catch block can remove a session that was created
            // before a later step failed.
            Session session = null;
            SessionsContainer sessions = SessionsContainer.GetInstance();
            try
            {
                // set the culture to the language and country requested for this session
                var userLanguage = DsaApp.Localization.GetUserLanguageFromUriPath(language, country);
                // The session is created first because the download directory below is resolved
                // from its id.
                session = sessions.AddNewSession(userLanguage);

                // run detection
                Download download = new Download();
                download.ResolveDownloadDirectory(session.Id);
                // The thread culture is set before detection so that culture-dependent work during
                // detection uses the requested language.
                DsaApp.Localization.SetThreadCulture(userLanguage);
                var deviceController = new DeviceController();
                var driverController = new DriverController();
                var detectionController = new DetectionController(deviceController, driverController);
                session.SessionData.DetectionResult = detectionController.DetectProductsAndDrivers(userLanguage, true);
                // A missing download directory aborts detection with an ArgumentException; the
                // catch block then drops the new session.
                if (string.IsNullOrWhiteSpace(session.SessionData.SessionDownloadDirectory)) { throw new ArgumentException("unknown session download directory"); }
                var availableSoftwareController = new DSACore.Refactor.Controllers.AvailableSoftwareController();
                // Reads the session download directory to set PreviouslyDownloaded on each record,
                // which is copied into the client model below.
                availableSoftwareController.SetPreviouslyDownloadedState(session.SessionData.DetectionResult.AvailableSoftware, session.SessionData.SessionDownloadDirectory); // mark any that have already been downloaded

                // transform the available software objects from Session.DetectionResult to those used by DSARestService to maintain separation between DSACore and WCF objects
                DetectionResult wcfDetectionResult = new DetectionResult();
                wcfDetectionResult.SessionId = session.Id;
                // Only the root node is sent; the rest of the inventory is reached through it.
                wcfDetectionResult.Inventory = session.SessionData.DetectionResult.SystemInventory.RootNode;
                wcfDetectionResult.Devices = new List<DSARestService.ClientModels.Device>();

                // format string based on the one used by LocaleHelper
                var observedFormat = DsaApp.Localization.CleanLongDatePattern(userLanguage);

                // One client Device is built per available-software record, and both use the same
                // RecordId, so the device Id and its update Id always match.
                foreach (var availableSoftware in session.SessionData.DetectionResult.AvailableSoftware)
                {
                    // For BIOS records the name is always "BIOS". For other records a null
                    // DeviceName falls back to the localized unknown-device text.
                    var device = new DSARestService.ClientModels.Device()
                                 {
                                     CurrentDriverVersion = availableSoftware.DisplayInstalledVersion,
                                     UnmodifiedCurrentDriverVersion = availableSoftware.InstalledVersion,
                                     Category = availableSoftware.Category.ToString(),
                                     Id = availableSoftware.RecordId,
                                     Name = (availableSoftware.ComponentType != ComponentType.BIOS) ? (availableSoftware.DeviceName ?? Resources.Resources.UnknownDeviceName) : "BIOS",
                                     UpdatedDriver = new DSARestService.ClientModels.AvailableUpdate()
                                                     {
                                                         Id = availableSoftware.RecordId,
                                                         Name = availableSoftware.Name,
                                                         Description = availableSoftware.Details,
                                                         ExtendedDescription = availableSoftware.ExtendedDetails,
                                                         Version = availableSoftware.DisplayVersion,
                                                         UnmodifiedVersion = availableSoftware.Version,
                                                         FileSize = availableSoftware.FileSize,
                                                         IsUpdate = availableSoftware.IsUpdate,
                                                         UpdateAllowed = availableSoftware.UpdateAllowed,
                                                         ReleaseDate = availableSoftware.ReleaseDate.ToString(observedFormat),
                                                         Is4Id = (!DsaApp.Settings.OverrideIntelDetection && !session.SessionData.DetectionResult.IntelMotherboard.IsIntel && availableSoftware.IsMatchedInstalledGraphicsDriverOemCustomized.HasValue) ? availableSoftware.IsMatchedInstalledGraphicsDriverOemCustomized.Value : false,
                                                         IsBlockedByDependency = availableSoftware.IsBlockedByDependency,
                                                         PreviouslyDownloaded = availableSoftware.PreviouslyDownloaded,
                                                         DownloadUrl = availableSoftware.DownloadUrl,
                                                         DcRecordUrl = availableSoftware.DcRecordUrl
                                                     }
                                 };

                    // Records with RunDism set are flagged to show a pre-install message and to
                    // require the user to opt in before installing.
                    if (availableSoftware.RunDism)
                    {
                        device.UpdatedDriver.ShowMessagePreInstall = true;
                        device.UpdatedDriver.PreInstallMessage = "Optane16";
                        device.UpdatedDriver.RequirePreInstallOptIn = true;
                    }

                    wcfDetectionResult.Devices.Add(device);
                    // This header line is written again for every device, before that device's two
                    // detail lines.
                    DsaUtility.Logging.TraceInformation($"Sending the following data to WCF client:", this.GetType(), "", "GetProductsAndDownloads");
                    DsaUtility.Logging.TraceInformation($"Record {device.UpdatedDriver.Id} device data: Device Name {device.Name}, Category: {device.Category}, Unmodified Current Driver Version: {device.UnmodifiedCurrentDriverVersion}, Current Driver Version: {device.CurrentDriverVersion}", this.GetType(), "", "GetProductsAndDownloads");
                    DsaUtility.Logging.TraceInformation($"Record {device.UpdatedDriver.Id} update data: Version {device.UpdatedDriver.Version}, UnmodifiedVersion {device.UpdatedDriver.UnmodifiedVersion}, Release Date: {device.UpdatedDriver.ReleaseDate}, File Size: {device.UpdatedDriver.FileSize}, File Url: { device.UpdatedDriver.DownloadUrl} IsUpdate: {device.UpdatedDriver.IsUpdate}, UpdateAllowed: {device.UpdatedDriver.UpdateAllowed}, Description: {device.UpdatedDriver.Description}", this.GetType(), "", "GetProductsAndDownloads");
                }

                return wcfDetectionResult;
            }
            catch
            {
                // Session is still null if the failure happened before or inside AddNewSession, so
                // there is nothing to remove.
                if (session != null)
                {
                    // Removing the session here keeps a half-built session out of the container,
                    // so no later call can find its id.
                    sessions.RemoveSession(session.Id);
                }

                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Starts the download process.
        /// </summary>
        public void StartDownload(ulong sessionId, List<int> downloadIds)
        {
            // The session id is passed to Download.Start, which starts the download of the given
            // ids for that session.
            Download download = new Download();
            download.Start(sessionId, downloadIds);
        }

        /// <summary>
        /// Gets the download progress.
        /// </summary>
        public List<DSARestService.ClientModels.DownloadStatus> DownloadProgress(ulong sessionId)
        {
            // An unknown session id fails with an ArgumentException before the try block, so that
            // exception reaches the caller unwrapped.
            TraceMethodStart($"sessionId: {sessionId}", "DownloadProgress");
            SessionsContainer sessions = SessionsContainer.GetInstance();
            if (!sessions.Sessions.ContainsKey(sessionId)) { throw new ArgumentException($"unknown sessionid {sessionId}"); }
            List<DSARestService.ClientModels.DownloadStatus> statusList;
            try
            {
                Session session = sessions.Sessions[sessionId];
                statusList = new List<DSARestService.ClientModels.DownloadStatus>();
                // Progress is keyed by record id, the same ids that detection returned as
                // Device.Id.
                var statuses = session.SessionData.DownloadFlowController.DownloadProgressByRecordId;
                // A null progress map gives an empty list, for example when no download has been
                // started for the session.
                if (statuses != null)
                {
                    foreach (int downloadId in statuses.Keys)
                    {
                        var wcfStatus = new DSARestService.ClientModels.DownloadStatus();
                        wcfStatus.Id = downloadId;
                        var coreStatus = statuses[downloadId];
                        wcfStatus.Size = coreStatus.Size;
                        wcfStatus.BytesDownloaded = coreStatus.BytesDownloaded;
                        // The core status enum is sent as its integer value, so clients must map
                        // the numbers back to states.
                        wcfStatus.Status = (int)coreStatus.Status;
                        statusList.Add(wcfStatus);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // Any ArgumentException raised while reading progress is rewrapped as a plain
                // Exception, keeping the message and the inner exception.
                throw new Exception(ex.Message, ex);
            }
            TraceMethodEnd($"{statusList}", "DownloadProgress");
            return statusList;
        }

        public void CancelDownload(ulong sessionId, int downloadId)
        {
            Download download = new Download();
            download.Cancel(sessionId, downloadId);
        }

        public DSARestService.ClientModels.IsLatestResult IsLatest()
        {
            SelfUpdate selfUpdate = new SelfUpdate();
            return selfUpdate.IsLatest();
        }

        public void StartInstall(ulong sessionId, List<int> downloadIds)
        {
            // Install.Start receives the session id, the requested ids and a false flag.
            Install install = new Install();
            install.Start(sessionId, downloadIds, false);
        }

        public List<DSARestService.ClientModels.InstallStatus> InstallProgress(ulong sessionId)
        {
            SessionsContainer sessions = SessionsContainer.GetInstance();
            // An unknown session id fails here with an ArgumentException, outside the rewrapping
            // catch below.
            if (!sessions.Sessions.ContainsKey(sessionId)) { throw new ArgumentException($"unknown sessionid {sessionId}"); }
            try
            {
                Session session = sessions.Sessions[sessionId];
                List<DSARestService.ClientModels.InstallStatus> statusList = new List<DSARestService.ClientModels.InstallStatus>();
                // Install progress reports only id and status, with no byte counts, unlike
                // download progress.
                var installStatuses = session.SessionData.InstallFlowController.InstallProgressById;
                // A null progress map returns an empty list instead of failing.
                if (installStatuses != null)
                {
                    foreach (int downloadId in installStatuses.Keys)
                    {
                        var wcfStatus = new DSARestService.ClientModels.InstallStatus();
                        wcfStatus.Id = downloadId;
                        var coreStatus = installStatuses[downloadId];
                        wcfStatus.Status = (int)coreStatus.Status;
                        statusList.Add(wcfStatus);
                    }
                }
                return statusList;
            }
            catch (ArgumentException ex)
            {
                // Same rewrapping as DownloadProgress: an ArgumentException from inside the lookup
                // reaches the caller as a plain Exception.
                throw new Exception(ex.Message, ex);
            }
        }

        public void CancelInstall(ulong sessionId, int downloadId)
        {
            // Cancelling an install goes through a new Install object keyed by session id and
            // download id.
            Install install = new Install();
            install.Cancel(sessionId, downloadId);
        }
    }
}
