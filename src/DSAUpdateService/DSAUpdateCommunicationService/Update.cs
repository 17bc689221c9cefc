/*
 * Implements the self-update operations exposed by the update service. It reads the installed DSA
 * version and asks DsaVersion for the latest server release. When the local copy is out of date,
 * it downloads the installer to a fixed temp path and starts it silently. The parameterless
 * SelfUpdate does the version comparison and hands off to the overload, which the service's daily
 * poll also calls directly. The installer's hash and size are checked twice before launch, and
 * each failure becomes a distinct SelfUpdateResult rather than an exception.
 */
using System;
using System.IO;
using DSACore;
using System.Diagnostics;
using DSAUtility;
using DSAUtility.Interfaces;
using LoggingBaseClass = DSAUtility.LoggingBaseClass;
using Common = DSAUtility.Common;
using static DSACore.DsaApp;
using DSACore.WcfModels;

namespace DSAUpdateCommunicationService
{
    /// <summary>
    /// The class keeps no state of its own, so each call depends only on its arguments and the
    /// shared temp filename.
    /// </summary>
    public class Update : LoggingBaseClass, IUpdate, ISelfUpdate
    {
        #region SelfUpdate

        /// <summary>
        /// Returns one of four results: FailedToGetLocalVersion when the installed version is
        /// missing or cannot be parsed, FailedToGetServerVersion when no release details come back,
        /// NoUpdateNeeded when IsUpToDate says so, and otherwise whatever the download-and-install
        /// overload returns.
        /// </summary>
        public SelfUpdateResult SelfUpdate()
        {
            TraceMethodStart("", nameof(SelfUpdate));
            var localDsaVersion = Common.GetInstalledDsaVersion(out var getLocalVersionExc);
            Version currentDsaVersion;
            if (localDsaVersion != null)
            {
                try
                {
                    // System.Version throws on strings such as a single number or a non-numeric
                    // part; that is caught below and reported the same as a missing version.
                    currentDsaVersion = new Version(localDsaVersion);
                }
                catch (Exception exc)
                {
                    DsaUtility.Logging.TraceError("Failed to get local DSA Version", exc, GetType(), "", nameof(SelfUpdate));
                    return SelfUpdateResult.FailedToGetLocalVersion;
                }
            }
            else
            {
                // A null version string means no installed copy was found; the exception handed
                // back by GetInstalledDsaVersion, if any, is logged with the error.
                DsaUtility.Logging.TraceError("Failed to get local DSA Version", getLocalVersionExc, GetType(), "", nameof(SelfUpdate));
                return SelfUpdateResult.FailedToGetLocalVersion;
            }

            var latestDsaVersionDetails = DsaVersion.GetLatestDsaDetails();
            if (latestDsaVersionDetails == null)
            {
                TraceMethodEnd(string.Format("{0}", SelfUpdateResult.FailedToGetServerVersion), nameof(SelfUpdate));
                return SelfUpdateResult.FailedToGetServerVersion;
            }
            if (!DsaVersion.IsUpToDate(latestDsaVersionDetails.VersionNumber, currentDsaVersion))
            {
                DsaUtility.Logging.TraceInformation(string.Format("IDSA is out-of-date. Current version: {0}, Latest version: {1}",currentDsaVersion, latestDsaVersionDetails.VersionNumber), GetType(), "", nameof(SelfUpdate));
                var result = SelfUpdate(latestDsaVersionDetails);
                TraceMethodEnd(string.Format("{0}", result), nameof(SelfUpdate));
                return result;
            }

            TraceMethodEnd(string.Format("{0}", SelfUpdateResult.NoUpdateNeeded), nameof(SelfUpdate));
            return SelfUpdateResult.NoUpdateNeeded;
        }

        /// <summary>
        /// Returns FailedToDownloadFile for a failed download, a failed second check, or any
        /// exception while opening or hashing the file; otherwise returns what Install reports.
        /// </summary>
        public SelfUpdateResult SelfUpdate(DsaVersionDetails latestDsaVersionDetails)
        {
            TraceMethodStart("", nameof(SelfUpdate));
            var downloadFilename = GetDownloadedInstallerFilename();
            if (!DownloadInstaller(latestDsaVersionDetails, downloadFilename))
            {
                TraceMethodEnd(string.Format("{0}", SelfUpdateResult.FailedToDownloadFile), nameof(SelfUpdate));
                return SelfUpdateResult.FailedToDownloadFile;
            }

            SelfUpdateResult result;
            try
            {
                // Keep the installer open without write or delete sharing so that the
                // verified file is the one that is started.
                using (var installerStream = new FileStream(downloadFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The hash is recomputed while installerStream holds the file, so a file
                    // replaced after DownloadInstaller finished is rejected; the hashes are
                    // compared with ordinal, case-sensitive string equality.
                    var localFileHash = SecurityController.CalculateFileHash(downloadFilename);
                    if (localFileHash != latestDsaVersionDetails.DownloadHash || installerStream.Length != latestDsaVersionDetails.DownloadSize)
                    {
                        DsaUtility.Logging.TraceError("Failed to verify installer before start: " + downloadFilename, GetType(), "", nameof(SelfUpdate));
                        TraceMethodEnd(string.Format("{0}", SelfUpdateResult.FailedToDownloadFile), nameof(SelfUpdate));
                        return SelfUpdateResult.FailedToDownloadFile;
                    }

                    // Install runs inside the using block, so the share lock is still held when
                    // the process is launched.
                    result = Install(downloadFilename);
                }
            }
            catch (Exception exc)
            {
                DsaUtility.Logging.TraceError("Failed to open installer " + downloadFilename, exc, GetType(), "", nameof(SelfUpdate));
                TraceMethodEnd(string.Format("{0}", SelfUpdateResult.FailedToDownloadFile), nameof(SelfUpdate));
                return SelfUpdateResult.FailedToDownloadFile;
            }

            TraceMethodEnd(string.Format("{0}", result), nameof(SelfUpdate));
            return result;
        }

        /// <summary>
        /// This is a fixed name under the temp directory of the running account;
        /// Service.DeleteDownloadedInstaller calls this same method to find the leftover file.
        /// </summary>
        public string GetDownloadedInstallerFilename()
        {
            return Path.Combine(Path.GetTempPath(), "IDSAUpdate.exe");
        }

        /// <summary>
        /// Starts the installer with silent, no-restart arguments and does not wait for it, so
        /// Success means only that a process was launched. A null process or any thrown exception
        /// gives FailedToStartInstaller.
        /// </summary>
        private SelfUpdateResult Install(string installerFilename)
        {
            try
            {
                var process = Process.Start(installerFilename, "-install -q -norestart");
                if (process == null)
                {
                    DsaUtility.Logging.TraceError("Process.Start returned null for " + installerFilename, GetType(), "", nameof(Install));
                    return SelfUpdateResult.FailedToStartInstaller;
                }
                else
                {
                    // Only the local handle is released; the installer keeps running.
                    process.Dispose();
                    DsaUtility.Logging.TraceInformation("Started " + installerFilename, GetType(), "", nameof(Install));
                    return SelfUpdateResult.Success;
                }
            }
            catch (Exception exc)
            {
                DsaUtility.Logging.TraceError("Failed to start " + installerFilename, exc, GetType(), "", nameof(Install));
                return SelfUpdateResult.FailedToStartInstaller;
            }
        }

        /// <summary>
        /// Returns true only when the file has the expected hash and exact byte size; a bad URL, a
        /// download error or any mismatch returns false, with the reason logged.
        /// </summary>
        private bool DownloadInstaller(DsaVersionDetails latestDsaVersionDetails, string downloadFilename)
        {
            try
            {
                // The Uri constructor throws for a null or malformed URL, which ends in the catch
                // below.
                var downloadUrl = new Uri(latestDsaVersionDetails.DownloadUrl);

                var downloadController = DownloadController.GetInstance();

                // Even if the file is already there, download a new copy.
                // The file will be overwritten if it already exists locally.
                downloadController.DownloadFileToFilename(downloadUrl, downloadFilename);
                var localFileHash = SecurityController.CalculateFileHash(downloadFilename);
                if (localFileHash != latestDsaVersionDetails.DownloadHash)
                {
                    DsaUtility.Logging.TraceError("Failed to verify hash: " + latestDsaVersionDetails.DownloadHash + ", local file hash: " + localFileHash, GetType(), "", nameof(DownloadInstaller));
                    return false;
                }

                var fileInfo = new FileInfo(downloadFilename);
                if (fileInfo.Length != latestDsaVersionDetails.DownloadSize)
                {
                    DsaUtility.Logging.TraceError(string.Format("Failed to verify file size: {0}, local file size: {1}", latestDsaVersionDetails.DownloadSize, fileInfo.Length), GetType(), "", nameof(DownloadInstaller));
                    return false;
                }

                DsaUtility.Logging.TraceInformation("Downloaded installer to " + downloadFilename, GetType(), "", nameof(DownloadInstaller));
                return true;
            }
            catch (Exception exc)
            {
                DsaUtility.Logging.TraceError("Failed to download file at url: " + latestDsaVersionDetails.DownloadUrl, exc, GetType(), "", nameof(DownloadInstaller));
            }

            return false;
        }

        #endregion
    }
}
