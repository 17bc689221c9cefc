/*
 * Checks each matched software entry against the download folder and sets its PreviouslyDownloaded
 * flag, so entries already fetched intact need no new download.
 */
using System.Collections.Generic;
using System.IO;
using DSAUtility;
using AvailableSoftware = DSACore.Refactor.Models.AvailableSoftware;

namespace DSACore.Refactor.Controllers
{
    public class AvailableSoftwareController : LoggingBaseClass
    {
        /// <summary>
        /// Marks the software whose file is already in the folder, with the right size and MD5 hash.
        /// </summary>
        public void SetPreviouslyDownloadedState(List<AvailableSoftware> availableSoftware, string downloadDirectory)
        {
            TraceMethodStart($"downloadDirectory: {downloadDirectory}");
            var fileHelper = new FileHelper();
            foreach (var software in availableSoftware)
            {
                // A null file name becomes empty, so the path is the folder itself, and
                // File.Exists returns false for a folder.
                var path = Path.Combine(downloadDirectory, software.FileName ?? "");
                // The checks run cheapest first, so the hash is only computed for an existing file
                // of the expected size.
                software.PreviouslyDownloaded = File.Exists(path)
                                                && fileHelper.IsFileSafe(path) == FileHelper.PathSafetyEnum.SafeFile
                                                && new FileInfo(path).Length == software.FileSize
                                                && string.Equals(SecurityController.CalculateFileHash(path), software.FileHash, System.StringComparison.OrdinalIgnoreCase);
            }

            TraceMethodEnd();
        }
    }
}
