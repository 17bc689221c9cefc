using System.Runtime.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// A device of the system, as the DSA web page shows it, with the update available for it.
    /// </summary>
    [DataContract]
    public class Device
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// Display form, from DisplayInstalledVersion. The next field carries the raw
        /// InstalledVersion.
        /// </summary>
        [DataMember]
        public string CurrentDriverVersion { get; set; }

        [DataMember]
        public string UnmodifiedCurrentDriverVersion { get; set; }

        /// <summary>
        /// Always set by External, one update per device.
        /// </summary>
        [DataMember]
        public AvailableUpdate UpdatedDriver { get; set; }
    }
}
