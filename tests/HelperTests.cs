/*
 * Runs DSAServiceHelper against the shared RunningServices fixture, both through the service's
 * download and install calls and directly from its command line. One test redirects a session's
 * downloads with the resolve command, changing HOME for that single run. Another downloads and
 * installs three records, then checks statuses, installer logs and that a modified file is not
 * run. Malformed command lines must give a nonzero exit code, and each fact test works in its own
 * session from Detect.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// DSAServiceHelper as DSAService starts it, and from its command line, against the running service.
    /// </summary>
    [Collection("Services")]
    public class HelperTests
    {
        private readonly RunningServices _services;

        public HelperTests(RunningServices services)
        {
            _services = services;
        }

        private string Helper => Path.Combine(TestSetup.OutFolder, "DSAServiceHelper.exe");

        /// <summary>
        /// Polls install progress until the list holds count entries and none has status 4 or 5. It
        /// returns the statuses from the poll that ended the wait, in list order.
        /// </summary>
        private int[] WaitForInstalls(ulong sessionId, int count)
        {
            int[] statuses = null;
            RunningServices.WaitUntil(() =>
            {
                var installs = (JArray)_services.Get($"install/progress?sessionid={sessionId}")["Response"]["Installs"];
                statuses = installs.Select(i => i.Value<int>("Status")).ToArray();
                return installs.Count == count && statuses.All(s => s != 4 && s != 5);
            });
            return statuses;
        }

        [Fact]
        public void ResolveSetsTheSessionsDownloadFolder()
        {
            var sessionId = _services.Detect().Value<ulong>("sessionId");
            var otherHome = TestSetup.NewFolder("home");
            // HOME changes only in the environment handed to programs started by Run. It is
            // restored in finally, so later helper runs and other tests see the services' home
            // again.
            _services.Environment["HOME"] = otherHome;
            try
            {
                Assert.Equal(0, _services.Run("mono", $"\"{Helper}\" resolve {sessionId}"));
            }
            finally
            {
                _services.Environment["HOME"] = _services.Home;
            }

            // The download starts after HOME is restored, so the file appearing under otherHome
            // shows that resolve stored the folder for the session.
            _services.Post("download", new { sessionId, ids = new[] { 29006 } });
            var file = Path.Combine(otherHome, "Downloads", "Intel Driver and Support Assistant", "lan_win10_64.exe");
            RunningServices.WaitUntil(() => File.Exists(file));
        }

        [Fact]
        public void InstallRunsCheckedFilesAndReportsTheirExitCodes()
        {
            var sessionId = _services.Detect().Value<ulong>("sessionId");
            var ids = new[] { 29001, 29002, 29006 };
            _services.Post("download", new { sessionId, ids });
            // Install is posted only after every download of the session reports status 5.
            RunningServices.WaitUntil(() => ((JArray)_services.Get($"download/progress?sessionid={sessionId}")["Response"]["Downloads"]).All(d => d.Value<int>("Status") == 5));

            Assert.Equal(200, _services.Post("install", new { sessionId, ids }).Value<int>("StatusCode"));

            // Success, AwaitingReboot (3010), Failed (1603)
            Assert.Equal(new[] { 0, 2, 1 }, WaitForInstalls(sessionId, 3));
            var folder = Path.Combine(_services.Home, "Downloads", "Intel Driver and Support Assistant");
            var installerLog = Path.Combine(folder, "gfx_win10_64.exe.log");
            // The log is expected to contain the arguments the installer ran with, set off by
            // tabs, followed by its exit code 0.
            Assert.Contains("\t-s --exit-code 0\t0", File.ReadAllText(installerLog));
            Assert.Contains("\t-q --exit-code 3010\t", File.ReadAllText(Path.Combine(folder, "wifi_win10_64", "Setup.exe.log")));

            // a file that changed after its download is not run
            var runs = File.ReadAllLines(installerLog).Length;
            // Appending bytes makes the file differ from what was downloaded. The reinstall is
            // expected to end with status 1 and add no line to the log, which the line counts
            // before and after check.
            File.AppendAllText(Path.Combine(folder, "gfx_win10_64.exe"), "changed");
            _services.Post("install", new { sessionId, ids = new[] { 29001 } });
            RunningServices.WaitUntil(() => ((JArray)_services.Get($"install/progress?sessionid={sessionId}")["Response"]["Installs"]).Single(i => i.Value<int>("Id") == 29001).Value<int>("Status") == 1);
            Assert.Equal(runs, File.ReadAllLines(installerLog).Length);
        }

        /// <summary>
        /// Non-numeric ids, missing arguments and an unknown command must each make the helper exit
        /// with a nonzero code.
        /// </summary>
        [Theory]
        [InlineData("resolve abc")]
        [InlineData("resolve")]
        [InlineData("install 1 x")]
        [InlineData("install x 29001")]
        [InlineData("install 1")]
        [InlineData("unknown")]
        public void ArgumentErrorsFail(string arguments)
        {
            Assert.NotEqual(0, _services.Run("mono", $"\"{Helper}\" {arguments}"));
        }
    }
}
