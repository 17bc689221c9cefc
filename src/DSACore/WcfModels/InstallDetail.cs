/*
 * A WCF data contract of six plain properties. Only the DataMember-marked properties are
 * serialized, and none of them is validated here.
 */
using System.Runtime.Serialization;

namespace DSACore.WcfModels
{
    /// <summary>
    /// What DSAServiceHelper needs to check and install a downloaded file.
    /// </summary>
    [DataContract]
    public class InstallDetail
    {
        [DataMember]
        public string CommandParameters { get; set; }

        [DataMember]
        public string DownloadDirectory { get; set; }

        [DataMember]
        public string FileHash { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public string HardwareSignature { get; set; }
    }
}
