/*
 * Reads installed versions and driver properties for DetectionController. GetDriverProperty looks
 * a property up over WMI by the device's id. GetInstalledVersion picks its source from the
 * component's detection type: the device's driver, a WMI query, a registry value or a file's
 * version resource.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DSACore.Refactor.Models;
using DSADownloadCenter;
using DSASharedCore.Controllers.Computer;
using DSASharedCore.Models;
using DSAUtility;

namespace DSACore.Refactor.Controllers.Computer
{
    /// <summary>
    /// Finds the installed version of what a manifest component updates.
    /// </summary>
    public class DriverController : LoggingBaseClass
    {
        private readonly WmiSearchController _wmiSearchController = new WmiSearchController();

        public string GetDriverProperty(PnpDevice device, WmiDriverProperty property)
        {
            var value = _wmiSearchController.GetDriverProperty(device?.DeviceId, property);
            // Blank values become null, so callers only need to test for null.
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        /// <summary>
        /// The installed version, found the way the component's version detection type says; null when none is found.
        /// </summary>
        public string GetInstalledVersion(ManifestComponent component, PnpDevice device)
        {
            TraceMethodStart($"type: {component.VersionDetectionType}, query: {component.VersionDetectionQuery}, device: {device?.DeviceId}");
            string version = null;
            // Any exception from a source is caught and logged, leaving the version null.
            // DetectionController then treats the component as not installed and offers it as an
            // update.
            try
            {
                switch (component.VersionDetectionType)
                {
                    case ManifestTypes.DetectionType.Default:
                        version = GetDriverProperty(device, WmiDriverProperty.DriverVersion);
                        break;
                    case ManifestTypes.DetectionType.Wmi:
                        // Only the first property value of the first returned row is read.
                        version = _wmiSearchController.ExecuteWmiQuery(WmiSearchController.DEFAULT_NAMESPACE, component.VersionDetectionQuery)?
                            .FirstOrDefault()?.Properties.Values.FirstOrDefault()?.Value?.ToString();
                        break;
                    case ManifestTypes.DetectionType.Registry:
                        // A path that cannot be split gives null instead of a registry lookup.
                        var query = RegistryController.GetInstance().SplitRegistryPath(component.VersionDetectionQuery);
                        version = query == null ? null : RegistryController.GetInstance().GetStringValue(query.Hive, query.Key, query.ValueName);
                        break;
                    case ManifestTypes.DetectionType.FileSystem:
                        // FileVersion is null for a file without a version resource, and that ends
                        // as null below.
                        version = FileVersionInfo.GetVersionInfo(component.VersionDetectionQuery).FileVersion;
                        break;
                    default:
                        DsaUtility.Logging.TraceWarning($"Version detection type {component.VersionDetectionType} is not supported", GetType());
                        break;
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceWarning($"Failed to detect the installed version with {component.VersionDetectionQuery}", ex, GetType());
            }

            // Surrounding whitespace is trimmed and a blank result becomes null, so " 1.2.3 "
            // returns "1.2.3".
            version = string.IsNullOrWhiteSpace(version) ? null : version.Trim();
            TraceMethodEnd(version ?? "");
            return version;
        }
    }
}
