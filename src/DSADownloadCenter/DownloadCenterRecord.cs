/*
 * Holds one download center record: id, version, dates, descriptive text, files, an optional
 * manifest and the language it was requested in.
 */
#region using
using System;
using System.Collections.Generic;
#endregion

namespace DSADownloadCenter
{
    public class DownloadCenterRecord
    {
        public int RecordId;
        public string Version;
        public DateTime? ReleaseDate;
        public DateTime? FileDate;
        public string Details;
        public string ExtendedDetails;
        public string Name;
        /// <summary>
        /// Set by GetDownloads from the requested language, not by the record reader.
        /// </summary>
        public string Language { get; set; }

        public Manifest Manifest { get; set; }

        public List<DownloadCenterFile> Files { get; set; } = new List<DownloadCenterFile>();
    }
}
