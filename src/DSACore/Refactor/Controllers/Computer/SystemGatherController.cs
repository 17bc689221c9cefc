/*
 * Builds the inventory tree that SystemInventoryController stores. The tree is a root named System
 * with category nodes for computer, operating system, processor and memory, followed by one node
 * per device category, each holding name/value leaves. Data of which there is one comes from the
 * first instance of each WMI class. Devices come from the signed-driver class and are grouped by
 * their device class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DSACore.Models;
using DSAServiceCore.Models;
using DSASharedCore.Controllers.Computer;
using DSASharedCore.Models;
using DSAUtility;

namespace DSACore.Refactor.Controllers.Computer
{
    /// <summary>
    /// Gathers the system inventory from WMI: computer, operating system, processor, memory and devices by category.
    /// </summary>
    public class SystemGatherController : LoggingBaseClass
    {
        private readonly WmiSearchController _wmiSearchController = new WmiSearchController();

        public SystemInventory Gather()
        {
            TraceMethodStart();
            var computer = First("Win32_ComputerSystem");
            var board = First("Win32_BaseBoard");
            var bios = First("Win32_BIOS");
            var os = First("Win32_OperatingSystem");
            var processor = First("Win32_Processor");

            var root = new SystemInventoryNode { Name = "System", NameOnly = true };
            // Manufacturer and model pass through FixComputerSystemValue, and Computer Name is the
            // one leaf flagged IsValueVariable.
            root.Children.Add(Category(SystemReportCategory.Computer,
                Value("Manufacturer", _wmiSearchController.FixComputerSystemValue(Text(computer, "Manufacturer"))),
                Value("Model", _wmiSearchController.FixComputerSystemValue(Text(computer, "Model"))),
                Value("Computer Name", Text(computer, "Name"), true),
                Value("Baseboard Manufacturer", Text(board, "Manufacturer")),
                Value("Baseboard Product", Text(board, "Product")),
                Value("BIOS Version", Text(bios, "SMBIOSBIOSVersion"))));
            root.Children.Add(Category(SystemReportCategory.OperatingSystem,
                Value("Name", Text(os, "Caption")),
                Value("Version", Text(os, "Version")),
                Value("Architecture", Text(os, "OSArchitecture"))));
            root.Children.Add(Category(SystemReportCategory.Processor, Value("Name", Text(processor, "Name"))));
            // Bytes are shown in GiB with one decimal in the current culture, so 17179869184
            // becomes "16.0 GB", or "16,0 GB" where the comma is the decimal sign. A missing or
            // unparsable value gives null, yet the leaf stays because its name is set.
            root.Children.Add(Category(SystemReportCategory.Memory,
                Value("Total Physical Memory", long.TryParse(Text(computer, "TotalPhysicalMemory"), out var bytes)
                    ? (bytes / (1024.0 * 1024 * 1024)).ToString("0.0", CultureInfo.CurrentCulture) + " GB"
                    : null)));

            var devices = _wmiSearchController.SearchClass(WmiSearchController.DEFAULT_NAMESPACE, "Win32_PnPSignedDriver", "DeviceID").Instances.Values;
            // Groups are ordered by the enum value of their category, not by name. Every device
            // lands in some group, with unknown classes going to Other.
            foreach (var group in devices.GroupBy(device => GetCategory(Text(device, "DeviceClass"))).OrderBy(group => group.Key))
            {
                // Each device leaf holds its name and driver version, and Category drops a leaf
                // that has neither.
                root.Children.Add(Category(group.Key, group
                    .Select(device => Value(Text(device, "DeviceName"), Text(device, "DriverVersion")))
                    .ToArray()));
            }

            TraceMethodEnd();
            return new SystemInventory { RootNode = root };
        }

        /// <summary>
        /// Upper-cases the class so that matching ignores case. A null or unlisted class falls to
        /// Other.
        /// </summary>
        private static SystemReportCategory GetCategory(string deviceClass)
        {
            switch ((deviceClass ?? "").ToUpperInvariant())
            {
                case "DISPLAY":
                    return SystemReportCategory.Graphics;
                case "MEDIA":
                    return SystemReportCategory.Audio;
                case "NET":
                case "BLUETOOTH":
                case "USB":
                    return SystemReportCategory.NetworkingAndIo;
                case "DISKDRIVE":
                case "HDC":
                case "SCSIADAPTER":
                    return SystemReportCategory.Storage;
                case "SYSTEM":
                    return SystemReportCategory.Chipset;
                default:
                    return SystemReportCategory.Other;
            }
        }

        /// <summary>
        /// Returns null when the class has no instances, and Text then gives null for each
        /// property.
        /// </summary>
        private WmiSearchController.WmiInstance First(string className)
        {
            return _wmiSearchController.SearchClass(className).Instances.Values.FirstOrDefault();
        }

        /// <summary>
        /// Trims values and turns blank or missing ones into null, which Category relies on to drop
        /// empty leaves.
        /// </summary>
        private static string Text(WmiSearchController.WmiInstance instance, string propertyName)
        {
            var value = instance?.Property(propertyName)?.Value?.ToString();
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>
        /// Keeps a child when it has a name or a value and stamps it with the category, so a fixed
        /// leaf such as Model stays even with a null value.
        /// </summary>
        private static SystemInventoryNode Category(SystemReportCategory category, params SystemInventoryNode[] children)
        {
            var node = new SystemInventoryNode { Name = category.ToString(), NameOnly = true, Category = category };
            foreach (var child in children.Where(child => child.Value != null || child.Name != null))
            {
                child.Category = category;
                node.Children.Add(child);
            }

            return node;
        }

        private static SystemInventoryNode Value(string name, string value, bool isValueVariable = false)
        {
            return new SystemInventoryNode { Name = name, Value = value, IsValueVariable = isValueVariable };
        }
    }
}
