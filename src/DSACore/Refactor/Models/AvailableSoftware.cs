/*
 * Carries one matched record from DetectionController to the rest of the app. It holds record
 * metadata, the available and installed versions with their masked display forms, and whether the
 * update is allowed. It also holds the component's type and install parameters, the matched device
 * and the download file details.
 */
using System;
using DSADownloadCenter;
using DSAServiceCore.Models;

namespace DSACore.Refactor.Models
{
    /// <summary>
    /// A Download Center record that applies to this system: its file for this OS, the manifest component
    /// that matched, and the device and installed version it matched.
    /// </summary>
    public class AvailableSoftware
    {
        public int RecordId { get; set; }
        public string Name { get; set; }
        public string Details { get; set; }
        public string ExtendedDetails { get; set; }
        /// <summary>
        /// DetectionController falls back to the component's file date and then to
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ReleaseDate { get; set; }
        /// <summary>
        /// DetectionController sets this to the same value as RecordId.
        /// </summary>
        public int LearnMoreRecordId { get; set; }
        public string DcRecordUrl { get; set; }

        public string Version { get; set; }
        public string DisplayVersion { get; set; }
        public string InstalledVersion { get; set; }
        public string DisplayInstalledVersion { get; set; }
        public bool IsUpdate { get; set; }
        /// <summary>
        /// False when the entry is not an update, when an OEM-customized graphics driver is kept,
        /// or when an ME entry waits on a BIOS update.
        /// </summary>
        public bool UpdateAllowed { get; set; }
        public bool IsBlockedByDependency { get; set; }
        public bool? IsMatchedInstalledGraphicsDriverOemCustomized { get; set; }

        public ManifestTypes.ComponentType ComponentType { get; set; }
        public AvailableSoftwareType Category { get; set; }
        public string CommandParameters { get; set; }
        public bool RunDism { get; set; }

        public string DeviceName { get; set; }
        public string DeviceHardwareId { get; set; }

        public string FileName { get; set; }
        /// <summary>
        /// 0 when the Download Center gave no size.
        /// </summary>
        public long FileSize { get; set; }
        public string FileHash { get; set; }
        public string DownloadUrl { get; set; }
        /// <summary>
        /// Set by AvailableSoftwareController after the existence, safety, size and hash checks
        /// pass.
        /// </summary>
        public bool PreviouslyDownloaded { get; set; }
        public string ArchiveExtractPath { get; set; }
    }
}
