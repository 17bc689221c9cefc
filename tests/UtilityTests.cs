/*
 * Exercises DSAUtility's logger, link checks, XML fetch retry and download-URL rules against real
 * files and loopback sockets. xUnit builds a fresh class instance per test, so each test gets its
 * own folder under the test root. Links are made with ln -s, so these tests need a system that has
 * that command. Several tests move the shared DsaUtility.Logging to their own folder and leave it
 * there. One test switches the build kind briefly and restores it in finally, so later tests keep
 * the build TestSetup chose.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DSAUtility;
using Xunit;

namespace DSA.Tests
{
    public class UtilityTests
    {
        private readonly string _folder;

        public UtilityTests()
        {
            _folder = TestSetup.NewFolder("utility");
        }

        /// <summary>
        /// TestSetup.Run asserts a zero exit code, so a failed link fails the test during setup
        /// instead of at the later checks.
        /// </summary>
        private static void Link(string target, string link)
        {
            TestSetup.Run("ln", $"-s \"{target}\" \"{link}\"");
        }

        [Fact]
        public void LoggerWritesItsFileAndBacksItUpOnRestart()
        {
            var logging = DsaUtility.Logging;
            // Initializing again with the same file name is expected to move the previous file to
            // a .bak copy.
            logging.Initialize(_folder, "Test.log", false, true);
            logging.TraceInformation("first run", GetType(), "some\tdata");
            logging.Initialize(_folder, "Test.log", false, true);
            logging.TraceWarning("second run", GetType());
            // Moving the logger to another file stops it from writing to Test.log before both
            // files are read.
            logging.Initialize(_folder, "Other.log", false, true);

            var backup = File.ReadAllLines(Path.Combine(_folder, "Test.log.bak"));
            Assert.Equal("Date/Time\tSeverity\tClass\tMethod\tData\tMessage", backup[0]);
            var fields = backup[1].Split('\t');
            // The tab inside the data argument is turned into | and wrapped in parentheses, so
            // "some\tdata" appears as "(some|data)" and the row still splits into six fields. The
            // Method column holds the calling test's name.
            Assert.Equal(new[] { "Information", GetType().FullName, nameof(LoggerWritesItsFileAndBacksItUpOnRestart), "(some|data)", "first run" }, new ArraySegment<string>(fields, 1, fields.Length - 1));
            Assert.True(DateTime.TryParse(fields[0], out _));
            var current = File.ReadAllText(Path.Combine(_folder, "Test.log"));
            Assert.Contains("Warning\t" + GetType().FullName, current);
            // The second run started a new file, so the first run's entry survives only in the
            // backup.
            Assert.DoesNotContain("first run", current);
        }

        [Fact]
        public void LoggerRefusesALinkedFolderAndSavesFilesInItsOwn()
        {
            var linked = Path.Combine(_folder, "linked");
            Link(TestSetup.NewFolder("target"), linked);

            DsaUtility.Logging.Initialize(linked, "Test.log", false, true);
            // A symbolic link is not accepted as the log directory, so the logger ends up
            // somewhere other than the path it was given.
            Assert.NotEqual(linked, DsaUtility.Logging.LogDirectory);

            DsaUtility.Logging.Initialize(_folder, "Test.log", false, true);
            DsaUtility.Logging.SaveLogFile("one", "saved.json");
            // A second save under the same name keeps the earlier content as saved.json.bak.
            DsaUtility.Logging.SaveLogFile("two", "saved.json");
            Assert.Equal("two", File.ReadAllText(Path.Combine(_folder, "saved.json")));
            Assert.Equal("one", File.ReadAllText(Path.Combine(_folder, "saved.json.bak")));
        }

        [Fact]
        public void FileSafetyRefusesLinks()
        {
            var helper = new FileHelper();
            var file = Path.Combine(_folder, "plain.txt");
            File.WriteAllText(file, "x");
            var fileLink = Path.Combine(_folder, "file-link.txt");
            Link(file, fileLink);
            var folderLink = Path.Combine(_folder, "folder-link");
            Link(TestSetup.NewFolder("target"), folderLink);

            Assert.Equal(FileHelper.PathSafetyEnum.SafeDirectory, helper.IsDirectorySafe(_folder));
            Assert.Equal(FileHelper.PathSafetyEnum.SafeFile, helper.IsFileSafe(file));
            // A file that doesn't exist yet still counts as safe when its folder is a real
            // directory.
            Assert.Equal(FileHelper.PathSafetyEnum.SafeFile, helper.IsFileSafe(Path.Combine(_folder, "absent.txt")));
            Assert.Equal(FileHelper.PathSafetyEnum.Unsafe, helper.IsFileSafe(fileLink));
            Assert.Equal(FileHelper.PathSafetyEnum.Unsafe, helper.IsDirectorySafe(folderLink));
            // A missing file is refused when the folder above it is a link.
            Assert.Equal(FileHelper.PathSafetyEnum.Unsafe, helper.IsFileSafe(Path.Combine(folderLink, "absent.txt")));
            // Each check expects the right kind of entry: a directory given as a file is refused,
            // and so is a directory that doesn't exist.
            Assert.Equal(FileHelper.PathSafetyEnum.Unsafe, helper.IsFileSafe(_folder));
            Assert.Equal(FileHelper.PathSafetyEnum.Unsafe, helper.IsDirectorySafe(Path.Combine(_folder, "absent")));
            // Nested folders are created in one call.
            Assert.True(helper.CreateSafeDirectory(Path.Combine(_folder, "new", "sub")));
            Assert.False(helper.CreateSafeDirectory(folderLink));
        }

        [Fact]
        public void AFetchThatSucceedsOnItsRetryReportsNoError()
        {
            TestSetup.UseRunLog();
            // An empty proxy sends the requests straight to the loopback listener instead of
            // through any configured proxy.
            WebRequest.DefaultWebProxy = new WebProxy();
            // Binding to port 0 gets a free port from the system. The port is released and then
            // reused for HttpListener, which needs an explicit port in its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Answers the first request with 503 and the second with 200, both with the same XML
            // body. A result with no error therefore shows that the fetch retried after the
            // failure.
            var server = Task.Run(() =>
            {
                foreach (var status in new[] { 503, 200 })
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = status;
                    using (var writer = new StreamWriter(context.Response.OutputStream))
                    {
                        writer.Write("<Records />");
                    }
                }
            });

            var document = DsaUtility.Web.GetXmlDocument(new Uri($"http://127.0.0.1:{port}/retried.xml"), "test", out var error);
            // The wait is bounded so a fetch that gave up early doesn't hang the test.
            server.Wait(5000);
            listener.Stop();

            Assert.Equal("Records", document?.DocumentElement.Name);
            Assert.Null(error);
        }

        [Fact]
        public void DownloadUrlsFollowTheBuildKind()
        {
            // Under the build TestSetup set, plain http to the mirror host and the staging host
            // both pass. Another host on the same domain, a host that only begins with the
            // mirror's name, and text that isn't a URL all fail.
            Assert.True(SecurityController.VerifyDownloadUrl("http://downloadmirror.vendor.example/29001/gfx.exe"));
            Assert.True(SecurityController.ValidateUrl("http://staging.partner.example/x.json"));
            Assert.False(SecurityController.VerifyDownloadUrl("http://www.vendor.example/29001/gfx.exe"));
            Assert.False(SecurityController.VerifyDownloadUrl("https://downloadmirror.vendor.example.evil.example/gfx.exe"));
            Assert.False(SecurityController.VerifyDownloadUrl("not a url"));

            // Pointing the build kind at the runtime's own assembly makes the build read as a
            // production build.
            Common.BuildKind.SetAssembly(typeof(object).Assembly);
            try
            {
                Assert.True(Common.IsProdBuild());
                // In a production build, only https to the mirror is accepted and the staging host
                // is refused.
                Assert.True(SecurityController.VerifyDownloadUrl("https://downloadmirror.vendor.example/29001/gfx.exe"));
                Assert.False(SecurityController.VerifyDownloadUrl("http://downloadmirror.vendor.example/29001/gfx.exe"));
                Assert.False(SecurityController.ValidateUrl("https://staging.partner.example/x.json"));
            }
            finally
            {
                // Restores the assembly TestSetup set, so later tests run under the same build
                // kind.
                Common.BuildKind.SetAssembly(typeof(Common).Assembly);
            }
        }
    }
}
