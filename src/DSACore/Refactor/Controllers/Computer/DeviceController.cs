/*
 * Lists the system's devices from the WMI signed-driver class as PnpDevice objects, which
 * DetectionController then matches against manifest hardware signatures.
 */
using System.Collections.Generic;
using System.Linq;
using DSACore.Refactor.Models;
using DSASharedCore.Controllers.Computer;
using DSAUtility;

namespace DSACore.Refactor.Controllers.Computer
{
    /// <summary>
    /// Finds the system's Plug and Play devices (WMI Win32_PnPSignedDriver).
    /// </summary>
    public class DeviceController : LoggingBaseClass
    {
        private readonly WmiSearchController _wmiSearchController = new WmiSearchController();

        public List<PnpDevice> GetDevices()
        {
            TraceMethodStart();
            var wmiClass = _wmiSearchController.SearchClass(WmiSearchController.DEFAULT_NAMESPACE, "Win32_PnPSignedDriver", "DeviceID");
            // Instances with a blank DeviceID or hardware id are dropped. Matching calls
            // StartsWith on HardwareId, and the device id is used to look up driver properties.
            var devices = wmiClass.Instances.Values
                .Select(instance => new PnpDevice
                {
                    DeviceId = instance.Property("DeviceID")?.Value?.ToString(),
                    Name = instance.Property("DeviceName")?.Value?.ToString(),
                    HardwareId = instance.Property("HardWareID")?.Value?.ToString(),
                    DeviceClass = instance.Property("DeviceClass")?.Value?.ToString(),
                })
                .Where(device => !string.IsNullOrWhiteSpace(device.DeviceId) && !string.IsNullOrWhiteSpace(device.HardwareId))
                .ToList();
            // The count traced here is taken after that filter.
            TraceMethodEnd($"{devices.Count} devices");
            return devices;
        }
    }
}
