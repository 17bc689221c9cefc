using System;
using System.ComponentModel;
using OperatingSystem = DSADownloadCenter.DownloadCenterTypes.OperatingSystem;

namespace DSADownloadCenter
{
    public class ManifestTypes
    {
        /// <summary>
        /// Members are written to manifest XML by name through ToString(), so renaming one changes
        /// the output. Description attributes supply alternative text where the member name is not
        /// readable as is, such as "RAID/Storage" for RAID.
        /// </summary>
        public enum ComponentType
        {
            /// <summary>Defines an Unknown component type.</summary>
            Unknown = 0,

            /// <summary>Defines an Audio component type.</summary>
            Audio = 1,

            /// <summary>Defines a BIOS component type.</summary>
            BIOS = 2,

            /// <summary>Defines a Bluetooth component type.</summary>
            Bluetooth = 3,

            /// <summary>Defines a Chipset component type.</summary>
            Chipset = 4,

            /// <summary>Defines a Graphics component type.</summary>
            Graphics = 5,

            /// <summary>Defines an Infrared component type.</summary>
            Infrared = 6,

            /// <summary>Defines a LAN component type.</summary>
            LAN = 7,

            /// <summary>Defines a ME component type.</summary>
            ME = 8,

            /// <summary>Defines a RAID/Storage component type.</summary>
            [Description("RAID/Storage")]
            RAID = 9,

            /// <summary>Defines a USB component type.</summary>
            USB = 10,

            /// <summary>Defines a Wireless component type.</summary>
            Wireless = 11,

            /// <summary>Defines a Other Drivers component type.</summary>
            [Description("Other Drivers")]
            OtherDrivers = 12,

            /// <summary>Defines a Other Downloads component type.</summary>
            [Description("Other Downloads")]
            OtherDownloads = 13
        }

        /// <summary>
        /// Default is the value the manifest reader falls back to when a detection type cannot be
        /// read.
        /// </summary>
        public enum DetectionType
        {
            Unknown = 0,
            [Description("Default - By Hardware Id")]
            Default = 1,
            Registry = 2,
            [Description("WMI Query")]
            Wmi = 3,
            [Description("File System")]
            FileSystem = 4,
            [Description("Installer GUID")]
            Guid = 5,
            Custom = 6
        }

        /// <summary>
        /// Also written to manifest XML by name.
        /// </summary>
        public enum RebootType
        {
            None = 0,
            Deferred = 1,
            Immediate = 2
        }
    }
}
