using System;
using System.Diagnostics;
using System.IO;
using DSAUtility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSA.Tests
{
    /// <summary>
    /// Puts the test process where the programs run: a beta build, with Mono's registry in a folder of its own,
    /// the sample machine (WMI stand-in) and a run folder prepared by stubs/prepare-run.sh.
    /// </summary>
    public static class TestSetup
    {
        /// <summary>
        /// Runs once per process on first use of Root; tests run one at a time under the assembly's
        /// CollectionBehavior. The environment variables must be set before anything reads the
        /// registry or the sample machine.
        /// </summary>
        private static readonly Lazy<string> _root = new Lazy<string>(() =>
        {
            var root = Path.Combine(Path.GetTempPath(), "dsa-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            Environment.SetEnvironmentVariable("WMI_MACHINE_FILE", Path.Combine(RepositoryRoot, "stubs", "data", "machine.json"));
            Common.BuildKind.SetAssembly(typeof(Common).Assembly);
            Run("bash", $"\"{Path.Combine(RepositoryRoot, "stubs", "prepare-run.sh")}\" \"{Path.Combine(root, "run")}\"");
            return root;
        });

        public static string Root => _root.Value;

        public static string RepositoryRoot
        {
            get
            {
                // Walks up from the test assembly until DSA.sln is found. At the file system root,
                // GetDirectoryName returns null and Path.Combine throws.
                var folder = Path.GetDirectoryName(new Uri(typeof(TestSetup).Assembly.CodeBase).LocalPath);
                while (!File.Exists(Path.Combine(folder, "DSA.sln")))
                {
                    folder = Path.GetDirectoryName(folder);
                }

                return folder;
            }
        }

        public static string OutFolder => Path.Combine(RepositoryRoot, "out");

        /// <summary>
        /// The prepared run's log directory: it holds the sample catalog in "Test Data".
        /// </summary>
        public static string RunLog => Path.Combine(Root, "run", "log");

        /// <summary>
        /// What the web stand-in serves.
        /// </summary>
        public static string RunWeb => Path.Combine(Root, "run", "web");

        /// <summary>
        /// Logs to the prepared run's log directory, where the beta build finds its test data.
        /// </summary>
        public static void UseRunLog()
        {
            // Initialize runs only when logging points elsewhere, so each fixture can call this
            // again.
            if (DsaUtility.Logging.LogDirectory != RunLog)
            {
                DsaUtility.Logging.Initialize(RunLog);
            }
        }

        public static string NewFolder(string name)
        {
            // The first 8 hex digits of a GUID keep folder names short and distinct per call.
            var folder = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Run(string fileName, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                // Unlike RunningServices.Run, a nonzero exit fails the test here, with the command
                // in the message.
                Assert.True(process.ExitCode == 0, $"{fileName} {arguments} exited with {process.ExitCode}");
            }
        }
    }
}
