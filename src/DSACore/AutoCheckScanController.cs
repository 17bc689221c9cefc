/*
 * Persists the outcome of each scan as three setting strings and reads them back for the automatic
 * check. RecordScan writes the UTC scan time, the update count and whether the user started the
 * scan. GetAutoDetectDetails and IsScanDue read these values back, treating a missing or
 * unparseable value as no scan, zero updates or false.
 */
using System;
using System.Globalization;
using DSACore.WcfModels;
using DSAUtility;

namespace DSACore
{
    /// <summary>
    /// Keeps the details of the last scan (in the settings) and decides when the automatic check is due.
    /// </summary>
    public class AutoCheckScanController : LoggingBaseClass
    {
        private const string AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME = "AutoCheckScanLastScan";
        private const string NUMBER_UPDATES_AVAILABLE_SETTING_NAME = "NumberUpdatesAvailable";
        private const string USER_INITIATED_SCAN_SETTING_NAME = "UserInitiatedScan";

        public AutoDetectDetails GetAutoDetectDetails()
        {
            // A negative count reads as 0; with no recorded scan, Ticks is
            // DateTime.MinValue.Ticks, which is 0.
            return new AutoDetectDetails
            {
                AvailableUpdates = int.TryParse(DsaApp.Registry.GetSettingValue(NUMBER_UPDATES_AVAILABLE_SETTING_NAME), out var updates) && updates >= 0 ? updates : 0,
                Ticks = GetLastScan().Ticks,
                UserInitiatedScan = bool.TryParse(DsaApp.Registry.GetSettingValue(USER_INITIATED_SCAN_SETTING_NAME), out var userInitiated) && userInitiated,
            };
        }

        public void RecordScan(int availableUpdates, bool userInitiatedScan)
        {
            // The round-trip "o" format keeps the UTC kind, which GetLastScan restores by parsing
            // with RoundtripKind.
            DsaApp.Registry.SetSettingValue(AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            DsaApp.Registry.SetSettingValue(NUMBER_UPDATES_AVAILABLE_SETTING_NAME, availableUpdates.ToString(CultureInfo.InvariantCulture));
            DsaApp.Registry.SetSettingValue(USER_INITIATED_SCAN_SETTING_NAME, userInitiatedScan.ToString());
        }

        /// <summary>
        /// True when the automatic check frequency's interval has passed since the last scan.
        /// </summary>
        public bool IsScanDue()
        {
            TimeSpan interval;
            switch (DsaApp.Settings.AutoCheckScanFrequency)
            {
                case AutoCheckScanFrequency.Daily:
                    interval = TimeSpan.FromDays(1);
                    break;
                case AutoCheckScanFrequency.Weekly:
                    interval = TimeSpan.FromDays(7);
                    break;
                case AutoCheckScanFrequency.Monthly:
                    interval = TimeSpan.FromDays(30);
                    break;
                default:
                    // Any other frequency value means no automatic check.
                    return false;
            }

            // E.g. Weekly with a last scan at 10:00 on the 1st is due from 10:00 on the 8th; a
            // machine never scanned reads DateTime.MinValue and is due at once.
            return DateTime.UtcNow - GetLastScan() >= interval;
        }

        private DateTime GetLastScan()
        {
            return DateTime.TryParse(DsaApp.Registry.GetSettingValue(AUTO_CHECK_SCAN_LAST_SCAN_SETTING_NAME), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var lastScan)
                ? lastScan.ToUniversalTime()
                : DateTime.MinValue;
        }
    }
}
