/*
 * Describes one manifest component: type, version, file date, how version and release date are
 * detected, version masks, hardware signatures and OS overrides.
 */
#region using
using System;
using System.Collections.Generic;
#endregion

namespace DSADownloadCenter
{
    public class ManifestComponent
    {
        /// <summary>
        /// The setter is internal, so only code in this assembly can assign Id.
        /// </summary>
        public int Id { get; internal set; }
        public ManifestTypes.ComponentType Type;
        public string Version;
        public DateTime? FileDate;
        public ManifestTypes.DetectionType VersionDetectionType;
        public string VersionDetectionQuery;
        public ManifestTypes.DetectionType ReleaseDateDetectionType;
        public string ReleaseDateDetectionQuery;
        public string VersionDisplayMask;
        public string VersionDetectionMask;
        public bool Overwrite4Id;
        /// <summary>
        /// Both lists start empty and are get-only; fill them with Add rather than replacing them.
        /// </summary>
        public List<string> HardwareSignatures { get; } = new List<string>();
        public List<DownloadCenterTypes.OperatingSystem> OsOverrides { get; } = new List<DownloadCenterTypes.OperatingSystem>();
    }
}
