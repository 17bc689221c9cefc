/*
 * Installs a package that an earlier step downloaded for a session. Start asks the service client
 * for the record's install detail, checks the file on disk against the expected length and hash,
 * and only then passes it to InstallFile, which chooses an installer by file extension. Archives
 * are extracted, and their extract path is reported back to the service before one installer
 * inside is chosen. A failed check leaves the result at Program.ERROR_EXIT_CODE, while a missing
 * installer or an unknown file type throws to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DSACommunicationServiceProxy;
using DSAUtility;

namespace DSAServiceHelper {
    internal class Install : LoggingBaseClass {
        internal int Start(ulong sessionId, int downloadCenterRecordId) {
            TraceMethodStart(string.Format("sessionId: {0}, downloadCenterRecordId: {1}", sessionId, downloadCenterRecordId), "Start");
            // Stays at the error code unless every check below passes and an installer is
            // launched.
            int exitCode = Program.ERROR_EXIT_CODE;
            InstallDetail installDetail;
            // The client is disposed before any file work, so no service connection stays open
            // while the installer runs.
            using (DsaClient client = new DsaClient()) {
                installDetail = client.GetInstallDetail(sessionId, downloadCenterRecordId);
            }
            if (installDetail != null) {
                string filePath = Path.Combine(installDetail.DownloadDirectory, installDetail.FileName);
                // FileInfo.Length throws if the file is absent; that exception is not caught here
                // and reaches the caller.
                FileInfo fileInfo = new FileInfo(filePath);
                // The size check runs before hashing, so a download of the wrong length is
                // rejected without reading its contents.
                if (fileInfo.Length == installDetail.FileSize) {
                    string fileHash = SecurityController.CalculateFileHash(filePath);
                    // An empty expected hash is rejected even when the sizes match. The comparison
                    // is ordinal and case-sensitive, so both sides must format the hash the same
                    // way.
                    if (!string.IsNullOrEmpty(installDetail.FileHash) && string.Equals(fileHash, installDetail.FileHash)) {
                        exitCode = InstallFile(installDetail, fileInfo.Extension, sessionId, downloadCenterRecordId);
                    } else {
                        DsaUtility.Logging.TraceError(string.Format("Wrong file hash for {0}", downloadCenterRecordId), GetType(), "", "Start");
                    }
                } else {
                    DsaUtility.Logging.TraceError(string.Format("Wrong file size for {0}", downloadCenterRecordId), GetType(), "", "Start");
                }
            } else {
                DsaUtility.Logging.TraceError(string.Format("Failed to get install detail for {0}, {1}", sessionId, downloadCenterRecordId), GetType(), "", "Start");
            }
            TraceMethodEnd(string.Format("{0}", exitCode), "Start");
            return exitCode;
        }

        private int InstallFile(InstallDetail installDetail, string extension, ulong sessionId, int downloadCenterRecordId) {
            TraceMethodStart(string.Format("extension: {0}, recordId: {1}", extension, downloadCenterRecordId), "InstallFile");
            InstallationHelper installationHelper = new InstallationHelper();
            int exitCode;
            string filePath = Path.Combine(installDetail.DownloadDirectory, installDetail.FileName);
            string workingDirectory = installDetail.DownloadDirectory;
            Process process;
            // The extension comes from FileInfo with its leading dot and is lowercased, so ".ZIP"
            // and ".zip" take the same branch.
            switch (extension.ToLower()) {
                case ".zip":
                    string extractPath = installationHelper.ExtractArchive(filePath);
                    using (DsaClient client = new DsaClient()) {
                        // The extract path is reported before the search, so the service learns it
                        // even when no installer is found and an exception follows.
                        client.SetArchiveExtractPath(sessionId, downloadCenterRecordId, extractPath);
                    }
                    // Inside an archive, an executable wins over an MSI, and an MSI wins over an
                    // INF. Each file found runs with its own folder as the working directory.
                    string exePath = installationHelper.FindExesInDirectory(extractPath);
                    if (!string.IsNullOrWhiteSpace(exePath)) {
                        exitCode = installationHelper.StartExecutable(exePath, Path.GetDirectoryName(exePath), installDetail.CommandParameters, out process);
                        break;
                    }
                    string msiPath = installationHelper.FindMsisInDirectory(extractPath);
                    if (!string.IsNullOrWhiteSpace(msiPath)) {
                        exitCode = installationHelper.StartMsi(msiPath, Path.GetDirectoryName(msiPath), out process);
                        break;
                    }
                    // Only INF files that match the record's hardware signature are considered.
                    // When several match, a warning is logged and the first one is installed.
                    string[] infPaths = installationHelper.FindInfsInDirectory(extractPath, installDetail.HardwareSignature);
                    if (infPaths.Any()) {
                        if (infPaths.Length > 1) {
                            DsaUtility.Logging.TraceWarning("Multiple .INF files found in " + filePath + " matching " + installDetail.HardwareSignature, GetType(), "", "InstallFile");
                        }
                        exitCode = installationHelper.InstallInf(infPaths.First(), out process);
                        break;
                    }
                    // Reached only when the archive holds none of the three installer kinds.
                    throw new Exception("No files to install found in " + filePath);
                case ".exe":
                    exitCode = installationHelper.StartExecutable(filePath, workingDirectory, installDetail.CommandParameters, out process);
                    break;
                case ".msi":
                    // Unlike executables, MSI packages get no command parameters from the install
                    // detail.
                    exitCode = installationHelper.StartMsi(filePath, workingDirectory, out process);
                    break;
                default:
                    throw new Exception("File type " + extension + " is unknown.");
            }
            TraceMethodEnd(string.Format("{0}", exitCode), "InstallFile");
            return exitCode;
        }
    }
}
