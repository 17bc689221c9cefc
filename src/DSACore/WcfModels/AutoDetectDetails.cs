using System.Runtime.Serialization;

namespace DSACore.WcfModels
{
    /// <summary>
    /// Details of the last scan, served to the tray.
    /// </summary>
    [DataContract]
    public class AutoDetectDetails
    {
        [DataMember]
        public int AvailableUpdates { get; set; }

        /// <summary>
        /// Time of the last scan (UTC ticks).
        /// </summary>
        [DataMember]
        public long Ticks { get; set; }

        /// <summary>
        /// False when the scan was started automatically rather than by the user.
        /// </summary>
        [DataMember]
        public bool UserInitiatedScan { get; set; }
    }
}
