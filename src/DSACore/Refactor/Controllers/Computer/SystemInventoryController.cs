using System.Linq;
using DSACore.Models;
using DSAServiceCore.Models;
using DSAUtility;

namespace DSACore.Refactor.Controllers.Computer
{
    /// <summary>
    /// Creates the system inventory and reads values out of it.
    /// </summary>
    public class SystemInventoryController : LoggingBaseClass
    {
        private readonly SystemGatherController _systemGatherController;

        public SystemInventoryController(SystemGatherController systemGatherController)
        {
            _systemGatherController = systemGatherController;
        }

        /// <summary>
        /// Stays null until CreateSystemInventory runs or a caller sets it.
        /// </summary>
        public SystemInventory SystemInventory { get; set; }

        public SystemInventory CreateSystemInventory()
        {
            // Each call replaces the previous inventory with a fresh WMI gather.
            SystemInventory = _systemGatherController.Gather();
            return SystemInventory;
        }

        /// <summary>
        /// The computer's manufacturer, or null when the inventory does not know it.
        /// </summary>
        public string GetManufacturer()
        {
            // Depends on SystemGatherController filing the entry as "Manufacturer" under the
            // Computer category. Renaming either makes this return null. Returns null when no
            // inventory exists.
            return SystemInventory?.RootNode?.Children
                .FirstOrDefault(node => node.Category == SystemReportCategory.Computer)?.Children
                .FirstOrDefault(node => node.Name == "Manufacturer")?.Value;
        }
    }
}
