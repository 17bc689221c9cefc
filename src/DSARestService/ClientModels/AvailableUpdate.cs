/*
 * A flat data contract with no logic. Each DataMember property becomes one field of the serialized
 * object, named after the property, so renaming a property changes what the web page receives.
 */
using System.Runtime.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// A driver or software update, as the DSA web page shows it.
    /// </summary>
    [DataContract]
    public class AvailableUpdate
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ExtendedDescription { get; set; }

        /// <summary>
        /// Version and UnmodifiedVersion are separate strings, and both are sent.
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string UnmodifiedVersion { get; set; }

        /// <summary>
        /// A long, so sizes over 2 GB fit.
        /// </summary>
        [DataMember]
        public long FileSize { get; set; }

        /// <summary>
        /// Kept as text; nothing here parses or checks the date format.
        /// </summary>
        [DataMember]
        public string ReleaseDate { get; set; }

        [DataMember]
        public bool IsUpdate { get; set; }

        [DataMember]
        public bool UpdateAllowed { get; set; }

        [DataMember]
        public bool Is4Id { get; set; }

        [DataMember]
        public bool IsBlockedByDependency { get; set; }

        [DataMember]
        public bool PreviouslyDownloaded { get; set; }

        [DataMember]
        public bool ShowMessagePreInstall { get; set; }

        [DataMember]
        public string PreInstallMessage { get; set; }

        [DataMember]
        public bool RequirePreInstallOptIn { get; set; }

        [DataMember]
        public int LearnMoreRecordId { get; set; }

        [DataMember]
        public string DownloadUrl { get; set; }

        [DataMember]
        public string DcRecordUrl { get; set; }
    }
}
