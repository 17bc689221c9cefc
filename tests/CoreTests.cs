/*
 * Runs DSACore's detection, download-check, settings and localization code against the sample
 * machine, catalog and download mirror that TestSetup provides. The tests check the results, the
 * logs and the stored state these leave behind. Each test scans afresh through Scan, and the
 * settings test restores every value it changes.
 */
using System;
using System.IO;
using System.Linq;
using DSACore;
using DSACore.Refactor.Controllers;
using DSACore.Refactor.Controllers.Computer;
using DSADownloadCenter;
using DSAUtility;
using DSASharedCore.Controllers.Computer;
using Xunit;

namespace DSA.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the run log is set up before every test.
        /// </summary>
        public CoreTests()
        {
            TestSetup.UseRunLog();
        }

        /// <summary>
        /// Uses English and fresh device and driver controllers, and passes userInitiated through
        /// to the stored scan details.
        /// </summary>
        private static DSACore.Models.DetectionResult Scan(bool userInitiated = true)
        {
            return new DetectionController(new DeviceController(), new DriverController()).DetectProductsAndDrivers(UserLanguage.En, userInitiated);
        }

        [Fact]
        public void ScanMatchesTheCatalogToTheSampleMachine()
        {
            var result = Scan();

            Assert.True(result.IntelMotherboard.IsIntel);
            // Record 29004 is left out, as the log check below confirms, so three records remain
            // in this order.
            Assert.Equal(new[] { 29001, 29002, 29006 }, result.AvailableSoftware.Select(s => s.RecordId));

            var graphics = result.AvailableSoftware[0];
            Assert.True(graphics.IsUpdate);
            Assert.True(graphics.UpdateAllowed);
            Assert.Equal("Intel(R) Iris(R) Plus Graphics 655", graphics.DeviceName);
            Assert.Equal("26.20.100.7000", graphics.InstalledVersion);
            Assert.Equal("x.x.100.7262", graphics.DisplayVersion);
            Assert.Equal(ManifestTypes.ComponentType.Graphics, graphics.ComponentType);
            Assert.Equal(false, graphics.IsMatchedInstalledGraphicsDriverOemCustomized);
            Assert.Equal("-s --exit-code 0", graphics.CommandParameters);
            Assert.Equal(new FileInfo(Path.Combine(TestSetup.RunWeb, "downloadmirror.vendor.example", "29001", "gfx_win10_64.exe")).Length, graphics.FileSize);
            Assert.Equal(new DateTime(2020, 3, 2), graphics.ReleaseDate);

            var wifi = result.AvailableSoftware[1];
            Assert.False(wifi.IsUpdate);
            Assert.Equal("21.40.0.7", wifi.InstalledVersion);

            Assert.True(result.AvailableSoftware[2].IsUpdate);

            var log = File.ReadAllText(Path.Combine(TestSetup.RunLog, "Service.log"));
            Assert.Contains("Manifest of record 29004 left out", log);

            var details = DsaApp.AutoCheckScan.GetAutoDetectDetails();
            // Two of the three records are updates (graphics and 29006) and wifi is not, so the
            // stored count is 2.
            Assert.Equal(2, details.AvailableUpdates);
            Assert.True(details.UserInitiatedScan);
            // The stored ticks are UTC and must fall within the last minute, which shows that this
            // scan wrote them.
            Assert.True(DateTime.UtcNow.Ticks - details.Ticks < TimeSpan.FromMinutes(1).Ticks);

            Assert.Contains("Intel Graphics Driver", File.ReadAllText(SystemReportController.GetInstance().ReportFilePath));
            var inventory = new SystemInventoryController(new SystemGatherController()) { SystemInventory = result.SystemInventory };
            Assert.Equal("Intel(R) Client Systems", inventory.GetManufacturer());
        }

        [Fact]
        public void AFilteredWmiSearchLeavesTheClassWhole()
        {
            var wmi = new WmiSearchController();
            // The unfiltered count is taken first so it can be compared later. The filtered search
            // must return only the one display device, and a later unfiltered search must return
            // the same count as before.
            var devices = wmi.SearchClass("Win32_PnPSignedDriver").Instances.Count;

            var display = wmi.SearchClass(WmiSearchController.DEFAULT_NAMESPACE, "Win32_PnPSignedDriver", "DeviceClass", "DISPLAY");

            Assert.Single(display.Instances);
            Assert.True(devices > 1);
            Assert.Equal(devices, wmi.SearchClass("Win32_PnPSignedDriver").Instances.Count);
        }

        [Fact]
        public void AnAutomaticScanIsRecordedAsSuch()
        {
            Scan(userInitiated: false);

            Assert.False(DsaApp.AutoCheckScan.GetAutoDetectDetails().UserInitiatedScan);
            // A scan has just run, so no automatic scan is due yet.
            Assert.False(DsaApp.AutoCheckScan.IsScanDue());
        }

        [Fact]
        public void PreviouslyDownloadedFilesNeedTheRightSizeAndHash()
        {
            var software = Scan().AvailableSoftware;
            var folder = TestSetup.NewFolder("downloads");
            File.Copy(Path.Combine(TestSetup.RunWeb, "downloadmirror.vendor.example", "29002", "wifi_win10_64.zip"), Path.Combine(folder, "wifi_win10_64.zip"));
            // The wifi file is a real copy and passes. The graphics file has the right name but
            // the wrong content and size, and the third record has no file, giving false, true,
            // false in scan order.
            File.WriteAllText(Path.Combine(folder, "gfx_win10_64.exe"), "too short");

            new AvailableSoftwareController().SetPreviouslyDownloadedState(software, folder);

            Assert.Equal(new[] { false, true, false }, software.Select(s => s.PreviouslyDownloaded));
        }

        [Fact]
        public void SettingsHaveDefaultsAndRefuseInvalidValues()
        {
            var settings = DsaApp.Settings;
            var registry = RegistryController.GetInstance();
            // Out-of-range values are written straight into the registry, and reading them back
            // yields the defaults 3, Weekly and SystemDefault.
            registry.SetSettingValue("ConcurrentDownloads", "9");
            registry.SetSettingValue("AutoCheckScanFrequency", "");
            registry.SetSettingValue("LanguageSetting", "42");

            Assert.Equal(3, settings.ConcurrentDownloads);
            Assert.Equal(AutoCheckScanFrequency.Weekly, settings.AutoCheckScanFrequency);
            Assert.Equal(LanguageSetting.SystemDefault, settings.LanguageSetting);
            Assert.Throws<ArgumentOutOfRangeException>(() => settings.ConcurrentDownloads = 6);
            Assert.Throws<ArgumentOutOfRangeException>(() => settings.AutoCheckScanFrequency = (AutoCheckScanFrequency)7);
            Assert.Throws<ArgumentException>(() => settings.DownloadDirectory = Path.Combine(TestSetup.Root, "absent"));

            settings.SourceEnvironment = SourceEnvironment.Test;
            settings.OverrideIntelDetection = true;
            Assert.Equal(TestSetup.RunLog, settings.LogDirectory);

            // With another assembly as the build kind, the Test environment and detection override
            // set above read as Production and false.
            Common.BuildKind.SetAssembly(typeof(object).Assembly);
            try
            {
                Assert.Equal(SourceEnvironment.Production, settings.SourceEnvironment);
                Assert.False(settings.OverrideIntelDetection);
            }
            finally
            {
                // Restores the assembly and every setting changed here, so the tests that follow
                // start from the defaults.
                Common.BuildKind.SetAssembly(typeof(Common).Assembly);
                settings.ConcurrentDownloads = 3;
                settings.AutoCheckScanFrequency = AutoCheckScanFrequency.Weekly;
                settings.LanguageSetting = LanguageSetting.SystemDefault;
                settings.SourceEnvironment = SourceEnvironment.Production;
                settings.OverrideIntelDetection = false;
            }
        }

        /// <summary>
        /// Covers a three-letter code (deu), upper-case input, and Hong Kong mapping to traditional
        /// Chinese.
        /// </summary>
        [Theory]
        [InlineData("en", "us", UserLanguage.En)]
        [InlineData("deu", "at", UserLanguage.De)]
        [InlineData("pt", "br", UserLanguage.PtBr)]
        [InlineData("zh", "cn", UserLanguage.ZhCn)]
        [InlineData("zh", "tw", UserLanguage.ZhTw)]
        [InlineData("ZH", "HK", UserLanguage.ZhTw)]
        public void LanguagesFromTheUriPath(string language, string country, UserLanguage expected)
        {
            Assert.Equal(expected, DsaApp.Localization.GetUserLanguageFromUriPath(language, country));
        }

        [Theory]
        [InlineData("xx")]
        [InlineData("")]
        [InlineData(null)]
        public void UnknownLanguagesAreRefused(string language)
        {
            Assert.Throws<ArgumentException>(() => DsaApp.Localization.GetUserLanguageFromUriPath(language, "us"));
        }

        [Fact]
        public void CulturesOfTheSupportedLanguages()
        {
            // The English long date pattern has no weekday, and the German one drops dddd as well.
            Assert.Equal("MMMM d, yyyy", DsaApp.Localization.CleanLongDatePattern(UserLanguage.En));
            Assert.DoesNotContain("dddd", DsaApp.Localization.CleanLongDatePattern(UserLanguage.De));
            // pt-PT falls to Brazilian Portuguese, zh-Hant to traditional Chinese and unsupported
            // nl-NL to English, while an explicit Ja setting wins over the system culture.
            Assert.Equal(UserLanguage.PtBr, DsaApp.Settings.GetSupportedLanguage(LanguageSetting.SystemDefault, "pt-PT"));
            Assert.Equal(UserLanguage.ZhTw, DsaApp.Settings.GetSupportedLanguage(LanguageSetting.SystemDefault, "zh-Hant"));
            Assert.Equal(UserLanguage.En, DsaApp.Settings.GetSupportedLanguage(LanguageSetting.SystemDefault, "nl-NL"));
            Assert.Equal(UserLanguage.Ja, DsaApp.Settings.GetSupportedLanguage(LanguageSetting.Ja, "fr-FR"));
            Assert.Equal("pt-BR", DsaApp.Localization.CultureStringFromLanguage(DsaApp.Settings.GetSupportedLanguageString(UserLanguage.PtBr)));
        }
    }
}
