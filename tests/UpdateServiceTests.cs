/*
 * Checks the update service's self-update against the running services shared through the
 * "Services" collection. One test drives the update over DSAService's REST routes. Others call the
 * update service's net.tcp endpoint after editing version-beta.json in the services' test data.
 * SelfUpdateWith changes that file, makes one SelfUpdate call and writes the original text back in
 * a finally block, so each test starts from the unedited file. The remaining tests call
 * DsaApp.DsaVersion's comparison and JSON parsing directly, without the services.
 */
using System;
using System.IO;
using System.ServiceModel;
using DSACore;
using DSAUpdateCommunicationServiceProxy;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// DSAUpdateService's self-update, through its WCF endpoint and through DSAService's REST API.
    /// </summary>
    [Collection("Services")]
    public class UpdateServiceTests
    {
        /// <summary>
        /// xUnit supplies this through the collection, so every test class in "Services" shares one
        /// instance.
        /// </summary>
        private readonly RunningServices _services;

        public UpdateServiceTests(RunningServices services)
        {
            _services = services;
        }

        private string VersionFile => Path.Combine(_services.Log, "Test Data", "version-beta.json");

        /// <summary>
        /// Replaces every occurrence of from with to before the call. The restore in finally runs
        /// even when SelfUpdate throws, so later tests read the original file.
        /// </summary>
        private DSAUpdateCommunicationServiceProxy.SelfUpdateResult SelfUpdateWith(string from, string to)
        {
            var original = File.ReadAllText(VersionFile);
            File.WriteAllText(VersionFile, original.Replace(from, to));
            var factory = new ChannelFactory<IUpdate>(new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:28386/DSAUpdateCommunicationService/Update");
            try
            {
                return factory.CreateChannel().SelfUpdate();
            }
            finally
            {
                factory.Close();
                File.WriteAllText(VersionFile, original);
            }
        }

        [Fact]
        public void ANewerVersionIsDownloadedCheckedAndStarted()
        {
            var isLatest = _services.Get("selfupdate/islatest")["Response"];
            Assert.False(isLatest.Value<bool>("IsLatest"));
            Assert.Equal("19.9.0.5", isLatest.Value<string>("LatestVersion"));

            var response = _services.Post("selfupdate/update", null);

            Assert.Equal((int)DSACore.SelfUpdateResult.Success, response.Value<int>("Response"));
            // The installer's log is expected in the services' temp folder. Waiting for non-empty
            // content avoids reading it before anything is written.
            var installerLog = Path.Combine(_services.Temp, "IDSAUpdate.exe.log");
            RunningServices.WaitUntil(() => File.Exists(installerLog) && new FileInfo(installerLog).Length > 0);
            // The log line is expected to carry the installer's arguments and exit code 0,
            // separated by tabs.
            Assert.Contains("\t-install -q -norestart\t0", File.ReadAllText(installerLog));
        }

        [Fact]
        public void NoUpdateIsNeededAtTheLatestVersion()
        {
            Assert.Equal(DSAUpdateCommunicationServiceProxy.SelfUpdateResult.NoUpdateNeeded, SelfUpdateWith("19.9.0.5", "19.8.34.2"));
        }

        [Fact]
        public void AnInstallerWithTheWrongHashIsNotStarted()
        {
            var original = File.ReadAllText(VersionFile);
            // Skips the 17 characters of the "DownloadHash": " prefix and takes the next 32
            // characters as the listed hash.
            var hash = original.Substring(original.IndexOf("\"DownloadHash\": \"", StringComparison.Ordinal) + 17, 32);

            // With the listed hash swapped for another 32-character value, the downloaded file
            // fails its check and is reported as a failed download.
            Assert.Equal(DSAUpdateCommunicationServiceProxy.SelfUpdateResult.FailedToDownloadFile, SelfUpdateWith(hash, new string('0', 32)));
        }

        [Theory]
        [InlineData("19.9.0.5", "19.8.34.2", false)]
        [InlineData("19.8.34.2", "19.8.34.2", true)]
        [InlineData("19.8.34.2", "19.9.0.0", true)]
        [InlineData(null, "19.9.0.0", true)]
        public void VersionsAreUpToDateUnlessALaterOneIsOut(string latest, string current, bool upToDate)
        {
            Assert.Equal(upToDate, DsaApp.DsaVersion.IsUpToDate(latest == null ? null : new Version(latest), new Version(current)));
        }

        [Theory]
        [InlineData("{\"DownloadUrl\": \"u\", \"DownloadSize\": 1, \"DownloadHash\": \"h\", \"ReleaseDate\": \"2020-03-10\"}")]
        [InlineData("{\"LatestVersion\": \"1.2\", \"DownloadUrl\": \"u\", \"DownloadSize\": \"big\", \"DownloadHash\": \"h\", \"ReleaseDate\": \"2020-03-10\"}")]
        [InlineData("{\"LatestVersion\": \"1.2\", \"DownloadUrl\": \"u\", \"DownloadSize\": 1, \"DownloadHash\": \"h\", \"ReleaseDate\": \"soon\"}")]
        [InlineData("not json")]
        public void VersionJsonMissingAValueIsRefused(string json)
        {
            // Each row breaks one rule: no LatestVersion, a non-numeric DownloadSize, a
            // ReleaseDate that can't be parsed, or text that isn't JSON.
            Assert.ThrowsAny<Exception>(() => DsaApp.DsaVersion.ParseVersionDetails(json));
        }

        [Fact]
        public void VersionJsonIsParsed()
        {
            // LatestVersion becomes VersionNumber, and the date-only ReleaseDate parses to a
            // DateTime at midnight.
            var details = DsaApp.DsaVersion.ParseVersionDetails("{\"LatestVersion\": \"19.9.0.5\", \"DownloadUrl\": \"http://x.vendor.example/i.exe\", \"DownloadSize\": 5632, \"DownloadHash\": \"abc\", \"ReleaseDate\": \"2020-03-10\"}");

            Assert.Equal(new Version(19, 9, 0, 5), details.VersionNumber);
            Assert.Equal(5632, details.DownloadSize);
            Assert.Equal(new DateTime(2020, 3, 10), details.ReleaseDate);
        }
    }
}
