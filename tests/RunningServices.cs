/*
 * Gives the Services collection one pair of running services plus helpers to call the REST API and
 * to run programs. The constructor creates home and temp folders, runs the preparation script,
 * starts DSAService and waits until hello answers 200, then starts the update service. Every
 * program started through Run, services included, gets the Environment dictionary as it stands at
 * that moment, so an entry changed by a test affects only programs started afterwards. Dispose
 * stops each service through the process id in its lock file, then disposes the web fixture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// DSAService and DSAUpdateService running under mono-service over a run folder of their own (prepared by
    /// stubs/prepare-run.sh, with its own Mono registry), with the web stand-in as their HTTP proxy.
    /// </summary>
    public sealed class RunningServices : IDisposable
    {
        public const string RestUrl = "http://127.0.0.1:28384/v1/";

        private readonly WebStandIn _web;
        /// <summary>
        /// Lock files of the services started, in start order; Dispose reads a process id from each
        /// one that still exists.
        /// </summary>
        private readonly List<string> _lockFiles = new List<string>();

        public RunningServices()
        {
            Folder = TestSetup.NewFolder("services");
            _web = new WebStandIn(Path.Combine(Folder, "run", "web"));
            Directory.CreateDirectory(Home);
            Directory.CreateDirectory(Temp);
            Environment = new Dictionary<string, string>
            {
                { "MONO_REGISTRY_PATH", Path.Combine(Folder, "registry") },
                { "WMI_MACHINE_FILE", Path.Combine(TestSetup.RepositoryRoot, "stubs", "data", "machine.json") },
                { "http_proxy", _web.ProxyUrl },
                { "HOME", Home },
                { "TMPDIR", Temp },
            };
            // The script runs with the Environment built above, so it sees the same registry path,
            // proxy, HOME and TMPDIR as the services.
            Run("bash", $"\"{Path.Combine(TestSetup.RepositoryRoot, "stubs", "prepare-run.sh")}\" \"{Path.Combine(Folder, "run")}\"");

            Start("DSAService");
            // While DSAService is still starting, its connection failures arrive as WebException,
            // which WaitUntil treats as not ready yet.
            WaitUntil(() => Get("hello").Value<int>("StatusCode") == 200);
            Start("DSAUpdateService");
            // The update service gets no readiness call; the fixed three-second pause gives it
            // time to start.
            Thread.Sleep(3000);
        }

        public string Folder { get; }

        public string Home => Path.Combine(Folder, "home");

        public string Temp => Path.Combine(Folder, "tmp");

        public string Log => Path.Combine(Folder, "run", "log");

        public string Web => Path.Combine(Folder, "run", "web", "downloadmirror.vendor.example");

        public Dictionary<string, string> Environment { get; }

        /// <summary>
        /// Runs a program with the services' environment; returns its exit code.
        /// </summary>
        public int Run(string fileName, string arguments)
        {
            // UseShellExecute must be false for EnvironmentVariables to apply to the started
            // process.
            var startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false };
            foreach (var variable in Environment)
            {
                startInfo.EnvironmentVariables[variable.Key] = variable.Value;
            }

            using (var process = Process.Start(startInfo))
            {
                // Waits with no timeout until the program exits.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public JObject Get(string method)
        {
            return Call("GET", method, null);
        }

        public JObject Post(string method, object body)
        {
            // A null body is sent as an empty string, so a POST still writes a body. Call skips
            // writing only when body itself is null, which is what Get passes.
            return Call("POST", method, body == null ? "" : JObject.FromObject(body).ToString());
        }

        public JObject Detect()
        {
            var response = Get("detect/getproductsanddownloads?language=en&country=us");
            Assert.Equal(200, response.Value<int>("StatusCode"));
            return (JObject)response["Response"];
        }

        /// <summary>
        /// Checks the condition every 100 ms for attempts 0 through 300, about 30 seconds. A
        /// WebException counts as not yet, except on the last attempt, where the filter lets it
        /// propagate. A false result on that attempt throws TimeoutException, and any other
        /// exception propagates at once.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (WebException) when (attempt < 300)
                {
                }

                if (attempt >= 300)
                {
                    throw new TimeoutException();
                }

                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            foreach (var lockFile in _lockFiles)
            {
                if (File.Exists(lockFile))
                {
                    var pid = File.ReadAllText(lockFile).Trim();
                    // kill with no signal sends TERM, and kill -0 only tests whether the process
                    // still exists, returning 0 while it does. The loop waits up to ten seconds
                    // per service.
                    Run("kill", pid);
                    for (var i = 0; i < 100 && Run("kill", "-0 " + pid) == 0; i++)
                    {
                        Thread.Sleep(100);
                    }
                }
            }

            _web.Dispose();
        }

        private static JObject Call(string verb, string method, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(RestUrl + method);
            request.Method = verb;
            // With no proxy, REST calls go straight to the local service instead of through the
            // process default proxy that DownloadFlowTests sets.
            request.Proxy = null;
            if (body != null)
            {
                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(body);
                }
            }

            HttpWebResponse response;
            // Error status codes raise WebException. When a response is attached it is read like a
            // success, so tests can inspect 400, 404, 405 and 500 bodies; without one the
            // exception propagates, which WaitUntil relies on.
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var json = JObject.Parse(reader.ReadToEnd());
                // Every reply body must repeat its HTTP status in a StatusCode field, so each call
                // also checks that the two agree.
                Assert.Equal((int)response.StatusCode, json.Value<int>("StatusCode"));
                return json;
            }
        }

        private void Start(string service)
        {
            // The lock file named by -l is where mono-service keeps the process id that Dispose
            // later reads; -d points it at the output folder.
            var lockFile = Path.Combine(Folder, service + ".lock");
            _lockFiles.Add(lockFile);
            Assert.Equal(0, Run("mono-service", $"-d:\"{TestSetup.OutFolder}\" -l:\"{lockFile}\" \"{Path.Combine(TestSetup.OutFolder, service + ".exe")}\""));
        }
    }

    /// <summary>
    /// xUnit creates one RunningServices for all classes in the Services collection and disposes it
    /// after the last of them, so the services start once for those tests.
    /// </summary>
    [CollectionDefinition("Services")]
    public class ServicesCollection : ICollectionFixture<RunningServices>
    {
    }
}
