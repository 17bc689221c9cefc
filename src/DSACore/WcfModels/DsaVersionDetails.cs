using System;
using System.Runtime.Serialization;

namespace DSACore.WcfModels
{
    /// <summary>
    /// Holds the version details data model served as a WCF response.
    /// </summary>
    [DataContract]
    public class DsaVersionDetails
    {
        /// <summary>
        /// The version number.
        /// </summary>
        [DataMember]
        public Version VersionNumber
        {
            get;
            set;
        }

        /// <summary>
        /// The url for the DSA installer.
        /// </summary>
        [DataMember]
        public string DownloadUrl
        {
            get;
            set;
        }

        /// <summary>
        /// The size of the DSA installer.
        /// </summary>
        [DataMember]
        public int DownloadSize
        {
            // Being an int, the size cannot exceed int.MaxValue; a larger type would change the
            // contract for every client.
            get;
            set;
        }

        /// <summary>
        /// The hashcode for the DSA installer.
        /// </summary>
        [DataMember]
        public string DownloadHash
        {
            get;
            set;
        }

        /// <summary>
        /// The release date for this version.
        /// </summary>
        [DataMember]
        public DateTime ReleaseDate
        {
            // When never set, this stays DateTime.MinValue and is still sent, since the default
            // member settings emit default values.
            get;
            set;
        }
    }
}
