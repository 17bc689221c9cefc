/*
 * Holds one downloadable file read from a record's XML: name, type, URL, hash, size, language and
 * the operating systems it applies to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DSADownloadCenter
{
    public class DownloadCenterFile
    {
        public string Name;
        public DownloadCenterTypes.FileType FileType;
        public string Url;
        public string Hash;
        public long? Size;
        public DownloadCenterTypes.LanguageCode LanguageCode;
        /// <summary>
        /// Starts empty and is filled by the record controller's file reader; it is get-only, so
        /// callers add to it rather than replace it.
        /// </summary>
        public List<DownloadCenterTypes.OperatingSystem> OSes { get; } = new List<DownloadCenterTypes.OperatingSystem>();

        public enum FileExtensionType
        {
            Unsupported,
            Exe,
            Zip,
            Msi
        }
        /// <summary>
        /// Classifies by the ending of Name, ignoring case under invariant culture, so "SETUP.EXE"
        /// is Exe; any other ending is Unsupported. Name must not be null when this is read.
        /// </summary>
        public FileExtensionType FileExtension
        {
            get
            {
                if (Name.EndsWith(".exe", true, CultureInfo.InvariantCulture))
                {
                    return FileExtensionType.Exe;
                }
                else if (Name.EndsWith(".msi", true, CultureInfo.InvariantCulture))
                {
                    return FileExtensionType.Msi;
                }
                else if (Name.EndsWith(".zip", true, CultureInfo.InvariantCulture))
                {
                    return FileExtensionType.Zip;
                }
                else
                {
                    return FileExtensionType.Unsupported;
                }
            }
        }
    }
}
