using System.Collections.Generic;
using AvailableSoftware = DSACore.Refactor.Models.AvailableSoftware;

namespace DSACore.Models
{
    /// <summary>
    /// The result of a scan: the system's inventory and the software available for it.
    /// </summary>
    public class DetectionResult
    {
        /// <summary>
        /// Starts empty so callers can add entries without a null check.
        /// </summary>
        public List<AvailableSoftware> AvailableSoftware { get; set; } = new List<AvailableSoftware>();

        public SystemInventory SystemInventory { get; set; }

        public IntelMotherboard IntelMotherboard { get; set; }
    }

    public class IntelMotherboard
    {
        public IntelMotherboard(string manufacturer)
        {
            // Case-insensitive substring match, so "Intel Corporation" counts. A null manufacturer
            // counts as not Intel.
            IsIntel = manufacturer != null && manufacturer.IndexOf("Intel", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public bool IsIntel { get; }
    }

    /// <summary>
    /// Where the owners of an OEM system get their support and software.
    /// </summary>
    public class OemSupport
    {
        public string ManufacturerName { get; set; }

        public string SupportLink { get; set; }

        public string SoftwareLink { get; set; }
    }

    public class SystemInventory
    {
        public SystemInventoryNode RootNode { get; set; }
    }
}
