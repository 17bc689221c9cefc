using DsaSharedCore;
using DSASharedCore.Interfaces;
using DSASharedCore.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Helpers = DSASharedCore.Helpers;

namespace DSASharedCore.Controllers.Telemetry
{
    /// <summary>
    /// Singleton class to manage telemetry.
    /// This class will accept all incoming calls even if telemetry is not initialized. If not initialized, data is simply dropped.
    /// </summary>
    public class TelemetryController
    {
        /// <summary>
        /// If a sessionId is not known, use this value.
        /// </summary>
        public const UInt32 NO_SESSION_ID = 0;

        /// <summary>
        /// Singleton instance of the TelemetryController class
        /// </summary>
        private static readonly TelemetryController _instance;

        /// <summary>
        /// Was this class initialized?
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Lock used for setting up initialization in a thread-safe manner
        /// </summary>
        private readonly object _initializeLock = new object();

        /// <summary>
        /// Telemetry implementation. No telemetry if null.
        /// </summary>
        private ITelemetry _telemetry;

        /// <summary>
        /// Telemetry upload frequency, in milliseconds.
        /// </summary>
        private int _uploadFrequencyMilliseconds;

        /// <summary>
        /// Location of telemetry files
        /// </summary>
        private string _telemetryDirectory;

        /// <summary>
        /// Build kind.
        /// </summary>
        private IBuildKind _buildKind;

        /// <summary>
        /// Event details common to all telemetry events.
        /// </summary>
        private Dictionary<TelemetryEventDetail, BaseDetailValue> _commonEventDetails;

        /// <summary>
        /// Static constructor
        /// </summary>
        static TelemetryController()
        {
            _instance = new TelemetryController();
        }


        /// <summary>
        /// Return then singleton instance of the TelemetryController
        /// </summary>
        /// <returns></returns>
        public static TelemetryController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Milliseconds to wait before retrying to upload telemetry after a prior attempt found open sessions that it should not upload.
        /// </summary>
        private const int OPEN_SESSIONS_DELAY = 1000;

        /// <summary>
        /// Create the telemetry object to use
        /// </summary>
        /// <param name="readOnlySettings">Settings</param>
        /// <param name="buildKind">Build kind</param>
        /// <returns>Telemetry object to use</returns>
        public async Task<ITelemetry> CreateTelemetry(ISettingsRead readOnlySettings, IBuildKind buildKind)
        {
            // The lock guards only the flag, so a second call throws even if the first call's
            // setup later falls back to no telemetry. The rest of the setup runs outside the lock.
            lock (_initializeLock)
            {
                if (_initialized == false)
                {
                    _initialized = true;
                }
                else
                {
                    throw new Exception("Only one telemetry instance allowed");
                }
            }

            _telemetryDirectory = readOnlySettings.GetTelemetryDirectory();
            _buildKind = buildKind;
            // The setting is in minutes; for example, 60 becomes 60 * 60 * 1000 = 3,600,000 ms
            // between flush rounds.
            _uploadFrequencyMilliseconds = readOnlySettings.GetTelemetryUploadFrequency() * 60 * 1000;

            // Gathered before the telemetry object is chosen so the same details can be loaded
            // again when the flush cycle re-initializes telemetry.
            _commonEventDetails = GetCommonEventDetails();

            if (readOnlySettings.GetTelemetryOptIn())
            {
                _telemetry = await GetTelemetry();
                // GetTelemetry never returns null; on any failure it returns NoTelemetry, so the
                // type check tells success from fallback.
                if (_telemetry.GetType() != typeof(NoTelemetry))
                {
                    Logging.TraceInformation("Initialized Lantern Rock telemetry: " + GetTelemetryGuid(_buildKind), GetType());
                }
            }
            else
            {
                _telemetry = new NoTelemetry();
                Logging.TraceInformation("No telemetry enabled", GetType());
            }

            // Runs for NoTelemetry as well, so every path leaves the returned object loaded with
            // the common details.
            _telemetry.LoadCommonEventDetails(_commonEventDetails);

            // Fire-and-forget: the flush cycle runs for the life of the process even without
            // opt-in, so a later opt-in can still start telemetry.
            _ = Task.Run(FlushTask);

            return _telemetry;
        }

        /// <summary>
        /// Create telemetry using Lantern Rock implementation
        /// </summary>
        /// <returns>Lantern Rock ITelemetry object</returns>
        private async Task<ITelemetry> GetTelemetry()
        {
            ITelemetry returnValue;

            try
            {
                returnValue = new LanternRockTelemetry();
                // A false result and an exception both end in NoTelemetry, so initialization
                // failure never reaches the caller.
                if (!await returnValue.Initialize(GetTelemetryGuid(_buildKind), _telemetryDirectory, "IDSA", Helpers.Common.DsaVersionString))
                {
                    Logging.TraceError("Failed to initialize Lantern Rock telemetry. No telemetry enabled", GetType());
                    returnValue = new NoTelemetry();
                }
            }
            catch (Exception e)
            {
                Logging.TraceError("Failed to initialize Lantern Rock telemetry. No telemetry enabled", e, GetType());
                returnValue = new NoTelemetry();
            }

            return returnValue;
        }

        /// <summary>
        /// Return telemetry GUID to use
        /// </summary>
        /// <param name="buildKind">Build kind</param>
        /// <returns>GUID to use. Use beta GUID for all builds that are not release builds</returns>
        private static Guid GetTelemetryGuid(IBuildKind buildKind)
        {
            // Dev and beta builds share one GUID; every other build uses the second.
            if (buildKind.IsDevBuild() || buildKind.IsBetaBuild())
            {
                return new Guid("00000000-0000-0000-0000-000000000001");
            }

            return new Guid("00000000-0000-0000-0000-000000000002");
        }

        /// <summary>
        /// Task that flushes the telemetry stream at regular intervals
        /// </summary>
        private void FlushTask()
        {
            // Each round schedules the next one with Task.Run instead of looping. An exception
            // thrown before the last line of a round ends the cycle, because no further round is
            // scheduled.
            _ = Task.Run(async () =>
            {
                // Re-initialization is only tried while no telemetry is active and opt-in is now
                // reported. On success the next round starts without waiting.
                if (_telemetry.GetType() == typeof(NoTelemetry) && LanternRockTelemetry.GetOptIn())
                {
                    _telemetry = await GetTelemetry();
                    if (_telemetry.GetType() != typeof(NoTelemetry))
                    {
                        Logging.TraceInformation("Re-initialized Lantern Rock telemetry: " + GetTelemetryGuid(_buildKind), GetType());
                        _telemetry.LoadCommonEventDetails(_commonEventDetails);
                    }
                    else
                    {
                        // Re-initialization failed, so wait a full upload interval before trying
                        // again.
                        await Task.Delay(_uploadFrequencyMilliseconds);
                    }
                }
                else
                {
                    var result = await _telemetry.Flush();
                    if (result == TelemetryFlushResult.OptedOut)
                    {
                        // Close before swapping in NoTelemetry. A later round can re-enable
                        // telemetry through the opt-in check above.
                        await _telemetry.Close();
                        Logging.TraceInformation("Telemetry opted-out", GetType());
                        _telemetry = new NoTelemetry();
                    }
                    else if (result == TelemetryFlushResult.FailureOpenSessions)
                    {
                        // Open sessions are retried after 1 s rather than after the full upload
                        // interval.
                        await Task.Delay(OPEN_SESSIONS_DELAY);
                    }
                    else
                    {
                        await Task.Delay(_uploadFrequencyMilliseconds);
                    }
                }

                _ = Task.Run(FlushTask);
            });
        }

        /// <summary>
        /// Get common event details
        /// </summary>
        /// <returns>Dictionary of common event details</returns>
        private Dictionary<TelemetryEventDetail, BaseDetailValue> GetCommonEventDetails()
        {
            var returnValue = new Dictionary<TelemetryEventDetail, BaseDetailValue>(6);

            // Every detail starts as an empty string, so each key is always added even when its
            // lookup fails.
            string icipGuid = string.Empty;
            try
            {
                icipGuid = DsaSharedCore.Registry.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Intel\SUR", @"GUID");
            }
            catch { }
            returnValue.Add(TelemetryEventDetail.CommonIcipGuid, new TelemetryStringValue(icipGuid));

            bool getComputerSystem = true;
            Computer.WmiSearchController wmiSearchController = new Computer.WmiSearchController();
            wmiSearchController.SuppressLogging = true;
            Computer.WmiSearchController.WmiInstance computerSystemInstance = null;
            string computerManufacturer = string.Empty;
            string computerModel = string.Empty;
            try
            {
                var computerSystemClass = wmiSearchController.SearchClass("Win32_ComputerSystem");
                // Takes the first instance found. An empty result makes First throw, which is
                // caught, and both values stay empty.
                computerSystemInstance = computerSystemClass.Instances[computerSystemClass.Instances.Keys.First()];
            }
            catch
            {
                getComputerSystem = false;
            }
            if (getComputerSystem)
            {
                try
                {
                    // Manufacturer and Model share one try, so a failure on Manufacturer also
                    // leaves Model empty.
                    computerManufacturer = computerSystemInstance.Properties["Manufacturer"].Value.ToString();
                    Logging.TraceInformation("Manufacturer: " + computerManufacturer, GetType());
                    computerModel = computerSystemInstance.Properties["Model"].Value.ToString();
                    Logging.TraceInformation("Model: " + computerModel, GetType());
                }
                catch { }
            }
            returnValue.Add(TelemetryEventDetail.CommonComputerManufacturer, new TelemetryStringValue(computerManufacturer));
            returnValue.Add(TelemetryEventDetail.CommonComputerModel, new TelemetryStringValue(computerModel));

            bool getOperatingSystem = true;
            Computer.WmiSearchController.WmiInstance operatingSystemInstance = null;
            string osName = string.Empty;
            string osBuild = string.Empty;
            string osLanguage = string.Empty;
            try
            {
                var operatingSystemClass = wmiSearchController.SearchClass("Win32_OperatingSystem");
                operatingSystemInstance = operatingSystemClass.Instances[operatingSystemClass.Instances.Keys.First()];
            }
            catch
            {
                getOperatingSystem = false;
            }
            if (getOperatingSystem)
            {
                try
                {
                    // All three OS values share one try; a failure leaves this value and the ones
                    // after it empty.
                    osName = operatingSystemInstance.Properties["Caption"].Value.ToString();
                    Logging.TraceInformation("OS Name: " + osName, GetType());
                    osBuild = operatingSystemInstance.Properties["Version"].Value.ToString();
                    Logging.TraceInformation("OS Build: " + osBuild, GetType());
                    osLanguage = operatingSystemInstance.Properties["OSLanguage"].Value.ToString();
                    Logging.TraceInformation("OS Language: " + osLanguage, GetType());
                }
                catch { }
            }
            returnValue.Add(TelemetryEventDetail.CommonOsName, new TelemetryStringValue(osName));
            returnValue.Add(TelemetryEventDetail.CommonOsBuild, new TelemetryStringValue(osBuild));
            returnValue.Add(TelemetryEventDetail.CommonOsLanguage, new TelemetryStringValue(osLanguage));

            string osVersion = string.Empty;
            try
            {
                osVersion = DsaSharedCore.Registry.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", @"ReleaseId");
                Logging.TraceInformation("OS Version: " + osVersion, GetType());
            }
            catch { }
            returnValue.Add(TelemetryEventDetail.CommonOsVersion, new TelemetryStringValue(osVersion));

            return returnValue;
        }

        /// <summary>
        /// Private constructor for singleton instance
        /// </summary>
        private TelemetryController()
        {
        }
    }
}
