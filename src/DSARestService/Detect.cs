/*
 * Runs product and driver detection for a session and turns its available-software list into the
 * dictionary sent back to the client. GetProductsAndDownloads stores the detection result on the
 * session and marks items already in the session download directory, then hands off to
 * CreateProductsAndDownloadsResponse. That method compares current updates with hashes saved in
 * the registry by a previous scan to report whether this is a restart and whether the update list
 * changed. It also deletes the saved install states and maps each item to a Device entry. On dev
 * and beta builds, a copy of the result without the session id and without variable inventory
 * values is written to a log file.
 */
using DSACore;
using DSACore.Models;
using DSACore.Refactor.Controllers;
using DSACore.Refactor.Controllers.Computer;
using DSADownloadCenter;
using DSARestService.ClientModels;
using DSARestService.Resources;
using DSAUtility;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using AvailableSoftware = DSACore.Refactor.Models.AvailableSoftware;

namespace DSARestService
{
    public class Detect : DSAUtility.LoggingBaseClass
    {
        /// <summary>
        /// Static so that all instances share it, making the read of previous scan data and the
        /// deletion of install states one step across concurrent requests.
        /// </summary>
        private static readonly object _rebootScanLock = new object();

        public Dictionary<string, object> GetProductsAndDownloads(UserLanguage userLanguage, Session session)
        {
            TraceMethodStart($"session: {session}, userLanguage: {userLanguage}");
            // Set first so that localized strings produced on this thread during detection and
            // response building use the client's language.
            DsaApp.Localization.SetThreadCulture(userLanguage);
          
            var deviceController = new DeviceController();
            var driverController = new DriverController();
            var detectionController = new DetectionController(deviceController, driverController);

            session.SessionData.DetectionResult = detectionController.DetectProductsAndDrivers(userLanguage, true);

            // Checked after detection, so even when it throws, the new detection result is already
            // stored on the session.
            if (string.IsNullOrWhiteSpace(session.SessionData.SessionDownloadDirectory))
                throw new ArgumentException("unknown session download directory");

            var availableSoftwareController = new AvailableSoftwareController();
            // Runs before the response is built, because the response reads each item's
            // PreviouslyDownloaded flag.
            availableSoftwareController.SetPreviouslyDownloadedState(session.SessionData.DetectionResult.AvailableSoftware, session.SessionData.SessionDownloadDirectory);

            TraceMethodEnd("");
            return CreateProductsAndDownloadsResponse(session, userLanguage);
        }

        private Dictionary<string, object> CreateProductsAndDownloadsResponse(Session session, UserLanguage userLanguage)
        {
            TraceMethodStart($"session: {session}, userLanguage: {userLanguage}");
            var availableSoftware = session.SessionData.DetectionResult.AvailableSoftware;

            Dictionary<int, string> previousScanData;
            var isRestart = false;
            bool updateListChanged;

            //delete previous install status entries in the registry.
            lock (_rebootScanLock)
            {
                // Previous data is read before install states are deleted. A non-null result
                // counts as a restart, even an empty dictionary returned when no value name parses
                // as an integer.
                previousScanData = GetPreviousScanData();
                try { RegistryController.GetInstance().DeleteInstallStates(); }
                catch (Exception exception) { DsaUtility.Logging.TraceError("Failed to delete install states", exception, GetType()); }
            }

            if (previousScanData != null)
            {
                isRestart = true;
            }

            if (isRestart)
            {
                // Only updates that are allowed enter the comparison, keyed by RecordId with
                // FileHash as the value; a repeated RecordId makes ToDictionary throw.
                updateListChanged = UpdateListChanged(availableSoftware.Where(u => u.IsUpdate && u.UpdateAllowed)
                                        .ToDictionary(x => x.RecordId, x => x.FileHash), previousScanData);
            }
            else
            {
                updateListChanged = false;
            }

            // Added to result by reference and filled by the loop below.
            var devices = new List<Device>();

            var result = new Dictionary<string, object>
            {
                { "sessionId", session.Id.ToString() },
                { "isRestart", isRestart },
                { "updateListChanged", updateListChanged },
                { "Inventory", session.SessionData.DetectionResult.SystemInventory.RootNode },
                { "Devices", devices },
                // default, null manufacturer Details
                { "ManufacturerName", null },
                { "ManufacturerSupportLink", null },
                { "ManufacturerSoftwareLink", null }
            };

            var localizedLongDatePattern = DsaApp.Localization.CleanLongDatePattern(userLanguage);

            DsaUtility.Logging.TraceInformation("Sending the following data to client:", GetType());
            foreach (var update in availableSoftware)
            {
                // BIOS components are always named "BIOS"; other components fall back to the
                // localized unknown name. Is4Id is true only when the override setting is off, the
                // detection result's IsIntel flag is false and the OEM-customized flag is exactly
                // true; a null flag gives false.
                var device = new Device
                {
                    Name = update.ComponentType != ManifestTypes.ComponentType.BIOS ? (update.DeviceName ?? Resources.Resources.UnknownDeviceName) : "BIOS",
                    CurrentDriverVersion = update.DisplayInstalledVersion,
                    UnmodifiedCurrentDriverVersion = update.InstalledVersion,
                    Category = update.Category.ToString(),
                    Id = update.RecordId,
                    UpdatedDriver = new AvailableUpdate
                    {
                        Id = update.RecordId,
                        Name = update.Name,
                        Description = update.Details,
                        ExtendedDescription = update.ExtendedDetails,
                        Version = update.DisplayVersion,
                        FileSize = update.FileSize,
                        IsUpdate = update.IsUpdate,
                        UpdateAllowed = update.UpdateAllowed,
                        ReleaseDate = update.ReleaseDate.ToString(localizedLongDatePattern),
                        Is4Id = DsaApp.Settings.OverrideIntelDetection || session.SessionData.DetectionResult.IntelMotherboard.IsIntel || update.IsMatchedInstalledGraphicsDriverOemCustomized != true ? false : update.IsMatchedInstalledGraphicsDriverOemCustomized.Value,
                        IsBlockedByDependency = update.IsBlockedByDependency,
                        PreviouslyDownloaded = update.PreviouslyDownloaded
                    }
                };
                // Items flagged RunDism get a pre-install message identifier and require the user
                // to opt in before installing.
                if (update.RunDism)
                {
                    device.UpdatedDriver.ShowMessagePreInstall = true;
                    device.UpdatedDriver.PreInstallMessage = "Optane16";
                    device.UpdatedDriver.RequirePreInstallOptIn = true;
                }

                device.UpdatedDriver.LearnMoreRecordId = update.LearnMoreRecordId;
                device.UpdatedDriver.DownloadUrl = update.DownloadUrl;

                devices.Add(device);

                // The manufacturer lookup repeats for each such device against the same inventory.
                // A null lookup keeps the earlier values or the default nulls.
                if (device.UpdatedDriver.Is4Id){
                    OemSupportController oemSupportController = new OemSupportController();
                    SystemInventoryController systemInventoryController = new SystemInventoryController(new SystemGatherController()) { SystemInventory = session.SessionData.DetectionResult.SystemInventory };
                    OemSupport oem = oemSupportController.GetManufacturer(systemInventoryController.GetManufacturer());
                    if (oem != null)
                    {
                        result["ManufacturerName"] = oem.ManufacturerName;
                        result["ManufacturerSupportLink"] = oem.SupportLink;
                        result["ManufacturerSoftwareLink"] = oem.SoftwareLink;
                    }
                }

                DsaUtility.Logging.TraceInformation($"Record {device.UpdatedDriver.Id} device data: Device Name {device.Name}, Category: {device.Category}, Unmodified Driver Version: {device.UnmodifiedCurrentDriverVersion}, Current Driver Version: {device.CurrentDriverVersion}", GetType());
                DsaUtility.Logging.TraceInformation($"Record {device.UpdatedDriver.Id} update data: Version {device.UpdatedDriver.Version}, Release Date: {device.UpdatedDriver.ReleaseDate}, File Size: {device.UpdatedDriver.FileSize}, File Url: {device.UpdatedDriver.DownloadUrl}, IsUpdate: {device.UpdatedDriver.IsUpdate}, UpdateAllowed: {device.UpdatedDriver.UpdateAllowed}, Description: {device.UpdatedDriver.Description}", GetType());
            }

            // The saved copy goes through CleanDictionary, so the session id is not written and
            // variable inventory values are left out.
            if (DSAUtility.Common.IsDevBuild() || DSAUtility.Common.IsBetaBuild())
            {
                var jsonData = JsonConvert.SerializeObject(CleanDictionary(result), Formatting.Indented);
                DsaUtility.Logging.SaveLogFile(jsonData, "scan-results.json");
            }

            TraceMethodEnd($"{result}");
            return result;
        }

        /// <summary>
        /// Returns record id to stored value pairs from a fixed HKLM key. Returns null when the key
        /// is missing, has no values, or reading fails, and a failure is logged. Value names that
        /// do not parse as integers are skipped.
        /// </summary>
        private Dictionary<int, string> GetPreviousScanData()
        {
            try
            {
                var key = RegistryController.GetInstance().GetRegistryKey(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant\\Available Updates", false, false);
                if (key != null && key.ValueCount > 0)
                {
                    var valueNames = key.GetValueNames();
                    var resultList = new Dictionary<int, string>();

                    foreach (var name in valueNames)
                    {
                        var value = key.GetValue(name).ToString();
                        if (int.TryParse(name, out int recordId))
                        {
                            resultList.Add(recordId, value);
                        }
                    }

                    return resultList;
                }
                return null;
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError("Failed to get previous scan data", exception, GetType());
                return null;
            }
        }

        /// <summary>
        /// Returns true as soon as any current update is missing from the previous data or has a
        /// different hash; entries found only in the previous data are ignored. Example: current
        /// {5:"a"} against previous {5:"a", 7:"b"} gives false, while current {5:"c"} gives true.
        /// </summary>
        private static bool UpdateListChanged(Dictionary<int, string> currentScanData, Dictionary<int, string> previousScanData)
        {
            var status = false;
            foreach (var updateId in currentScanData.Keys)
            {
                if (!previousScanData.ContainsKey(updateId))
                {
                    status = true;
                    break;
                }

                if (previousScanData[updateId] != currentScanData[updateId])
                {
                    status = true;
                    break;
                }
            }
            return status;
        }

        /// <summary>
        /// Makes a shallow copy of the response, except that sessionId is dropped and Inventory is
        /// replaced by a stripped deep copy. Other values, such as the Devices list, are the same
        /// objects, and the cast expects Inventory to hold a SystemInventoryNode.
        /// </summary>
        private Dictionary<string, object> CleanDictionary(Dictionary<string, object> source)
        {
            var retval = new Dictionary<string, object>(source.Count);
            foreach (var item in source)
            {
                if (item.Key.Equals("sessionId"))
                    continue;
                else if (item.Key.Equals("Inventory"))
                {
                    retval.Add(item.Key, CopySystemInventoryNodeWithoutVariableValues((DSACore.SystemInventoryNode) item.Value));
                }
                else
                    retval.Add(item.Key, item.Value);
            }
            return retval;
        }

        /// <summary>
        /// Recursively copies the node tree, keeping Value only where IsValueVariable is false, so
        /// nodes marked variable are copied with their default value.
        /// </summary>
        private DSACore.SystemInventoryNode CopySystemInventoryNodeWithoutVariableValues(DSACore.SystemInventoryNode node)
        {
            DSACore.SystemInventoryNode copy = new DSACore.SystemInventoryNode();
            copy.IsValueVariable = node.IsValueVariable;
            copy.Category = node.Category;
            copy.Name = node.Name;
            copy.NameOnly = node.NameOnly;
            if (!node.IsValueVariable)
            {
                copy.Value = node.Value;
            }
            foreach(var child in node.Children)
            {
                copy.Children.Add(CopySystemInventoryNodeWithoutVariableValues(child));
            }
        return copy;
        }
    }
}
