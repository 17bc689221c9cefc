using System.Runtime.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// A record's download progress; Status is a DSACore.DownloadState.
    /// </summary>
    [DataContract]
    public class DownloadStatus
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public long BytesDownloaded { get; set; }

        /// <summary>
        /// Holds the DSACore.DownloadState value as its number, so the client must use the same
        /// numbering.
        /// </summary>
        [DataMember]
        public int Status { get; set; }
    }

    /// <summary>
    /// A record's install progress; Status is a DSACore.InstallationStatus.
    /// </summary>
    [DataContract]
    public class InstallStatus
    {
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Holds the DSACore.InstallationStatus value as its number.
        /// </summary>
        [DataMember]
        public int Status { get; set; }
    }

    /// <summary>
    /// Whether this DSA is the latest version.
    /// </summary>
    [DataContract]
    public class IsLatestResult
    {
        [DataMember]
        public bool IsLatest { get; set; }

        [DataMember]
        public string CurrentVersion { get; set; }

        [DataMember]
        public string LatestVersion { get; set; }
    }
}
