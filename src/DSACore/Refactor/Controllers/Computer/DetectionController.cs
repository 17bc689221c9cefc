/*
 * Runs a full scan. It reads the baseboard over WMI, builds the system inventory, and asks the
 * Download Center for the product and for the download records for this operating system. Each
 * record then becomes at most one AvailableSoftware, found by reading the record's DSA manifest
 * and matching a component against the PnP devices and installed versions.
 * DetectProductsAndDrivers drives these steps in order, and Match, ReadManifest and
 * CompareVersions do the work for each record. DriverController supplies installed versions and
 * MaskController shapes versions for comparison and display. After matching, ME entries are held
 * back while a BIOS update is pending, the count of allowed updates is recorded and the system
 * report is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using DSACore.Models;
using DSACore.Refactor.Models;
using DSADownloadCenter;
using DSAServiceCore.Models;
using DSASharedCore.Controllers.Computer;
using DSASharedCore.Models;
using DSAUtility;
using OperatingSystem = DSADownloadCenter.DownloadCenterTypes.OperatingSystem;

namespace DSACore.Refactor.Controllers.Computer
{
    /// <summary>
    /// Scans the system: its inventory, its devices and their drivers, matched against the Download Center's
    /// records for this operating system and product and the DSA manifests of those records.
    /// </summary>
    public class DetectionController : LoggingBaseClass
    {
        private readonly DeviceController _deviceController;
        private readonly DriverController _driverController;
        private readonly WmiSearchController _wmiSearchController = new WmiSearchController();
        /// <summary>
        /// Shared by CompareVersions, which uses comparison masks, and Match, which uses display
        /// masks.
        /// </summary>
        private readonly MaskController _maskController = new MaskController();

        public DetectionController(DeviceController deviceController, DriverController driverController)
        {
            _deviceController = deviceController;
            _driverController = driverController;
        }

        /// <summary>
        /// Runs the whole scan and returns its result, and throws when the download records cannot
        /// be fetched. userInitiated is only passed on to the scan record.
        /// </summary>
        public DetectionResult DetectProductsAndDrivers(UserLanguage userLanguage, bool userInitiated)
        {
            TraceMethodStart($"userLanguage: {userLanguage}, userInitiated: {userInitiated}");

            // The first baseboard instance, or null. Its Manufacturer feeds the Intel check and
            // its Product feeds the product lookup, both read through null-conditionals.
            var board = _wmiSearchController.SearchClass("Win32_BaseBoard").Instances.Values.FirstOrDefault();
            var result = new DetectionResult
            {
                SystemInventory = new SystemInventoryController(new SystemGatherController()).CreateSystemInventory(),
                IntelMotherboard = new IntelMotherboard(board?.Property("Manufacturer")?.Value?.ToString()),
            };

            // Language and environment are resolved once and used for every Download Center call
            // and link in this scan.
            var language = DsaApp.Settings.GetSupportedLanguageString(userLanguage);
            var environment = GetEnvironment(DsaApp.Settings.SourceEnvironment);
            var operatingSystem = GetOperatingSystem();
            var downloadCenter = new DownloadCenterController();

            // A model that matches no product leaves product null, and its id is then passed on to
            // GetDownloads as null.
            var product = downloadCenter.GetProductFromModel(board?.Property("Product")?.Value?.ToString(), language, out var messages, environment);
            DsaUtility.Logging.TraceWarnings("Product: {0}", messages, GetType());

            var records = downloadCenter.GetDownloads((int)operatingSystem, product?.ProductId, language, out messages, environment);
            DsaUtility.Logging.TraceWarnings("Downloads: {0}", messages, GetType());
            // Null is raised as an exception with the collected messages. An empty list is not an
            // error and simply gives no software.
            if (records == null)
            {
                throw new Exception("Failed to get the Download Center records: " + messages.FlattenList());
            }

            var devices = _deviceController.GetDevices();
            // OverrideIntelDetection lets a non-Intel board count as Intel, which affects both
            // Intel-only manifests and OEM graphics drivers.
            var isIntelSystem = result.IntelMotherboard.IsIntel || DsaApp.Settings.OverrideIntelDetection;
            foreach (var record in records)
            {
                var software = Match(record, operatingSystem, devices, isIntelSystem, environment, language, downloadCenter);
                if (software != null)
                {
                    result.AvailableSoftware.Add(software);
                }
            }

            // A firmware (ME) update waits for a BIOS update of the same scan.
            var biosUpdatePending = result.AvailableSoftware.Any(s => s.ComponentType == ManifestTypes.ComponentType.BIOS && s.IsUpdate);
            // This runs only after every record is matched, since a BIOS entry may come after its
            // ME entry. ME entries are blocked whether or not they are updates themselves, but
            // only while some BIOS entry is an update.
            foreach (var software in result.AvailableSoftware.Where(s => s.ComponentType == ManifestTypes.ComponentType.ME && biosUpdatePending))
            {
                software.IsBlockedByDependency = true;
                software.UpdateAllowed = false;
            }

            // Counts entries that are both updates and allowed, after the ME block, so ME updates
            // held back are not counted.
            DsaApp.AutoCheckScan.RecordScan(result.AvailableSoftware.Count(s => s.IsUpdate && s.UpdateAllowed), userInitiated);
            SystemReportController.GetInstance().WriteReport(result);

            TraceMethodEnd($"{result.AvailableSoftware.Count} available");
            return result;
        }

        /// <summary>
        /// Turns one record into at most one entry, or returns null. The record needs a download
        /// file listing this operating system and a DSA manifest, and Intel-only manifests are
        /// skipped on other systems. It returns on the first component that applies to this OS and
        /// either matches a device or has no hardware signatures.
        /// </summary>
        private AvailableSoftware Match(DownloadCenterRecord record, OperatingSystem operatingSystem, List<PnpDevice> devices, bool isIntelSystem,
            DownloadCenterTypes.Environment environment, string language, DownloadCenterController downloadCenter)
        {
            var file = record.Files.FirstOrDefault(f => f.FileType == DownloadCenterTypes.FileType.Download && f.OSes.Contains(operatingSystem));
            var manifestFile = record.Files.FirstOrDefault(f => f.FileType == DownloadCenterTypes.FileType.DSAManifest);
            if (file == null || manifestFile == null)
            {
                DsaUtility.Logging.TraceInformation($"Record {record.RecordId} has no download for {operatingSystem} or no DSA manifest", GetType());
                return null;
            }

            var manifest = ReadManifest(record, manifestFile);
            if (manifest == null || (manifest.OnlyForIntelSystems && !isIntelSystem))
            {
                return null;
            }

            // A component with no OS overrides applies to every operating system.
            foreach (var component in manifest.Components.Where(c => c.OsOverrides.Count == 0 || c.OsOverrides.Contains(operatingSystem)))
            {
                PnpDevice device = null;
                // Components without signatures need no device and go on with device null.
                if (component.HardwareSignatures.Count > 0)
                {
                    // A signature matches when it is a case-insensitive prefix of a device's
                    // hardware id, and the first such device in WMI order is used.
                    device = devices.FirstOrDefault(d => component.HardwareSignatures.Any(s => d.HardwareId.StartsWith(s, StringComparison.OrdinalIgnoreCase)));
                    if (device == null)
                    {
                        continue;
                    }
                }

                // The component's own version takes precedence over the record's version.
                var version = component.Version ?? record.Version;
                var installedVersion = _driverController.GetInstalledVersion(component, device);
                bool? oemCustomized = null;
                // oemCustomized stays null unless a graphics component matched a device. It is
                // true when the driver provider is known and does not contain "Intel", and false
                // when the provider is unknown.
                if (component.Type == ManifestTypes.ComponentType.Graphics && device != null)
                {
                    var provider = _driverController.GetDriverProperty(device, WmiDriverProperty.DriverProviderName);
                    oemCustomized = provider != null && provider.IndexOf("Intel", StringComparison.OrdinalIgnoreCase) < 0;
                }

                // No installed version means an update. Otherwise, for example, available 1.2.10
                // against installed 1.2.9 compares to 1, so it is an update, while equal versions
                // compare to 0 and are not.
                var isUpdate = installedVersion == null || CompareVersions(version, installedVersion, component.VersionDetectionMask) > 0;
                // RAID components whose command parameters mention dism, in any letter case, are
                // flagged RunDism and get the CustomOptaneRst category.
                var runDism = component.Type == ManifestTypes.ComponentType.RAID && (manifest.CommandParameters ?? "").IndexOf("dism", StringComparison.OrdinalIgnoreCase) >= 0;
                // Release date falls back from the record to the component's file date and then to
                // DateTime.MinValue. Display versions fall back to the raw versions when the mask
                // gives null, and a missing file size becomes 0.
                return new AvailableSoftware
                {
                    RecordId = record.RecordId,
                    Name = record.Name,
                    Details = record.Details,
                    ExtendedDetails = record.ExtendedDetails,
                    ReleaseDate = record.ReleaseDate ?? component.FileDate ?? DateTime.MinValue,
                    LearnMoreRecordId = record.RecordId,
                    DcRecordUrl = downloadCenter.ConstructDownloadCenterUri(environment, language, "/downloads/" + record.RecordId).ToString(),
                    Version = version,
                    DisplayVersion = _maskController.ApplyMaskForDisplay(version, component.VersionDisplayMask) ?? version,
                    InstalledVersion = installedVersion,
                    DisplayInstalledVersion = installedVersion == null ? null : _maskController.ApplyMaskForDisplay(installedVersion, component.VersionDisplayMask) ?? installedVersion,
                    IsUpdate = isUpdate,
                    // An OEM's customized graphics driver on a non-Intel system is only replaced when the component allows it.
                    UpdateAllowed = isUpdate && (oemCustomized != true || isIntelSystem || component.Overwrite4Id),
                    IsMatchedInstalledGraphicsDriverOemCustomized = oemCustomized,
                    ComponentType = component.Type,
                    Category = GetCategory(component.Type, runDism),
                    CommandParameters = manifest.CommandParameters,
                    RunDism = runDism,
                    DeviceName = device?.Name,
                    DeviceHardwareId = device?.HardwareId,
                    FileName = file.Name,
                    FileSize = file.Size ?? 0,
                    FileHash = file.Hash,
                    DownloadUrl = file.Url,
                };
            }

            // Reached when no component applied or matched, so the record is dropped.
            DsaUtility.Logging.TraceInformation($"Record {record.RecordId} matches no device of this system", GetType());
            return null;
        }

        /// <summary>
        /// Fetches and parses the manifest XML from its URL. On a fetch or parse failure it logs
        /// errors and returns null; otherwise it logs any parser warnings.
        /// </summary>
        private Manifest ReadManifest(DownloadCenterRecord record, DownloadCenterFile manifestFile)
        {
            var document = DsaUtility.Web.GetXmlDocument(manifestFile.Url, out var error);
            var messages = new List<string>();
            // A root named Manifests wraps the manifest, so its first Manifest child is read, and
            // any other root is taken as the manifest itself. A null document gives a null node.
            var manifestNode = document?.DocumentElement?.Name == "Manifests" ? document.DocumentElement["Manifest"] : document?.DocumentElement;
            var manifest = manifestNode == null ? null : new ManifestController().ReadDSAManifestFromXml(manifestNode, messages);
            if (manifest == null)
            {
                // The fetch error is used as the message when there is one; otherwise a generic
                // invalid-manifest message is logged.
                messages.Add(error ?? $"{record.RecordId}: invalid DSA manifest");
                DsaUtility.Logging.TraceErrors($"Manifest of record {record.RecordId} left out: {{0}}", messages, GetType());
            }
            else
            {
                DsaUtility.Logging.TraceWarnings($"Manifest of record {record.RecordId}: {{0}}", messages, GetType());
            }

            return manifest;
        }

        /// <summary>
        /// Compares two versions on the parts the detection mask leaves, or on all their numbers without a mask.
        /// </summary>
        private int CompareVersions(string available, string installed, string detectionMask)
        {
            int[] availableParts, installedParts;
            // With a mask, MaskController reduces both versions to the parts it keeps. Without
            // one, every run of digits counts, so "1.2.10" becomes [1, 2, 10].
            if (!string.IsNullOrWhiteSpace(detectionMask))
            {
                availableParts = _maskController.ApplyMaskForComparison(available, detectionMask);
                installedParts = _maskController.ApplyMaskForComparison(installed, detectionMask);
            }
            else
            {
                availableParts = Regex.Matches(available ?? "", @"\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
                installedParts = Regex.Matches(installed, @"\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
            }

            // When either side cannot be reduced, the versions count as equal, so the component is
            // not offered as an update.
            if (availableParts == null || installedParts == null)
            {
                DsaUtility.Logging.TraceWarning($"Cannot compare {available} with {installed} ({detectionMask})", GetType());
                return 0;
            }

            for (var i = 0; i < Math.Max(availableParts.Length, installedParts.Length); i++)
            {
                var difference = (i < availableParts.Length ? availableParts[i] : 0).CompareTo(i < installedParts.Length ? installedParts[i] : 0);
                if (difference != 0)
                {
                    return difference;
                }
            }

            return 0;
        }

        /// <summary>
        /// BIOS and ME both count as BIOS software and OtherDownloads as software. Any other type
        /// is a driver unless runDism holds.
        /// </summary>
        private static AvailableSoftwareType GetCategory(ManifestTypes.ComponentType componentType, bool runDism)
        {
            switch (componentType)
            {
                case ManifestTypes.ComponentType.BIOS:
                case ManifestTypes.ComponentType.ME:
                    return AvailableSoftwareType.Bios;
                case ManifestTypes.ComponentType.OtherDownloads:
                    return AvailableSoftwareType.Software;
                default:
                    return runDism ? AvailableSoftwareType.CustomOptaneRst : AvailableSoftwareType.Driver;
            }
        }

        /// <summary>
        /// Any value other than Test or Dev, including unknown ones, maps to Production.
        /// </summary>
        private static DownloadCenterTypes.Environment GetEnvironment(SourceEnvironment sourceEnvironment)
        {
            switch (sourceEnvironment)
            {
                case SourceEnvironment.Test:
                    return DownloadCenterTypes.Environment.Test;
                case SourceEnvironment.Dev:
                    return DownloadCenterTypes.Environment.Development;
                default:
                    return DownloadCenterTypes.Environment.Production;
            }
        }

        /// <summary>
        /// The Download Center's id of this operating system (WMI Win32_OperatingSystem).
        /// </summary>
        private OperatingSystem GetOperatingSystem()
        {
            // Only the first operating-system instance is used. Missing properties leave a 32-bit,
            // non-server reading, and an empty version ends as Unknown.
            var os = _wmiSearchController.SearchClass("Win32_OperatingSystem").Instances.Values.FirstOrDefault();
            var version = os?.Property("Version")?.Value?.ToString() ?? "";
            var is64Bit = (os?.Property("OSArchitecture")?.Value?.ToString() ?? "").Contains("64");
            // ProductType 1 is a workstation, and any other value picks the server entry.
            var isServer = (os?.Property("ProductType")?.Value?.ToString() ?? "1") != "1";
            var parts = version.Split('.');
            // Only major.minor decides, so "10.0.19041" gives "10.0". A version with no dot stays
            // whole and falls to Unknown.
            var majorMinor = parts.Length >= 2 ? parts[0] + "." + parts[1] : version;
            // Version 6.0 ignores the server flag, and every 10.0 server maps to Server 2016.
            switch (majorMinor)
            {
                case "6.0":
                    return is64Bit ? OperatingSystem.WindowsVista_64bit : OperatingSystem.WindowsVista_32bit;
                case "6.1":
                    return isServer ? OperatingSystem.WindowsServer2008R2 : is64Bit ? OperatingSystem.Windows7_64bit : OperatingSystem.Windows7_32bit;
                case "6.2":
                    return isServer ? OperatingSystem.WindowsServer2012 : is64Bit ? OperatingSystem.Windows8_64bit : OperatingSystem.Windows8_32bit;
                case "6.3":
                    return isServer ? OperatingSystem.WindowsServer2012R2 : is64Bit ? OperatingSystem.Windows81_64bit : OperatingSystem.Windows81_32bit;
                case "10.0":
                    return isServer ? OperatingSystem.WindowsServer2016 : is64Bit ? OperatingSystem.Windows10_64bit : OperatingSystem.Windows10_32bit;
                default:
                    DsaUtility.Logging.TraceWarning($"Unknown operating system version {version}", GetType());
                    return OperatingSystem.Unknown;
            }
        }
    }
}
