/*
 * Holds one shared instance of each app-wide controller, created once when the class is first
 * used.
 */
namespace DSACore
{
    public static class DsaApp
    {
        /// <summary>
        /// Same object that GetInstance returns to direct callers elsewhere.
        /// </summary>
        public static DsaVersionController DsaVersion { get; } = DsaVersionController.GetInstance();
        public static DSAUtility.RegistryController Registry { get; } = DSAUtility.RegistryController.GetInstance();
        public static SettingsController Settings { get; } = new SettingsController();
        public static LocalizationController Localization { get; } = new LocalizationController();
        public static AutoCheckScanController AutoCheckScan { get; } = new AutoCheckScanController();
    }
}
