/*
 * Calls DSAService's REST API through the shared RunningServices fixture, and its settings through
 * a net.tcp DsaClient. Each REST test sends one or more calls and checks the StatusCode and fields
 * of the JSON reply, covering both accepted and refused input. Tests that need a session start
 * their own with Detect. The settings test writes values, reads them back and then sets concurrent
 * downloads and scan frequency to 3 and Weekly. The services are shared, so any setting a test
 * leaves behind reaches later tests.
 */
using System.IO;
using System.Linq;
using System.ServiceModel;
using DSACommunicationServiceProxy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// DSAService's REST API and WCF service, through the running service.
    /// </summary>
    [Collection("Services")]
    public class ServiceTests
    {
        private readonly RunningServices _services;

        public ServiceTests(RunningServices services)
        {
            _services = services;
        }

        [Fact]
        public void Hello()
        {
            var response = _services.Get("hello");

            Assert.Equal(200, response.Value<int>("StatusCode"));
            Assert.Equal("Hello from the Northwind Driver & Support Assistant", response["Response"].Value<string>("message"));
        }

        /// <summary>
        /// A missing or non-numeric id is expected to give 400. For input 21 a good call is
        /// expected to answer id 42, a value derived from the id rather than an echo of it.
        /// </summary>
        [Theory]
        [InlineData("ping?id=21", 200)]
        [InlineData("ping", 400)]
        [InlineData("ping?id=twenty", 400)]
        public void Ping(string call, int statusCode)
        {
            var response = _services.Get(call);

            Assert.Equal(statusCode, response.Value<int>("StatusCode"));
            if (statusCode == 200)
            {
                Assert.Equal(42, response["Response"].Value<int>("id"));
            }
        }

        [Fact]
        public void DetectListsTheUpdatesOfTheSampleMachine()
        {
            var result = _services.Detect();

            var devices = (JArray)result["Devices"];
            Assert.Equal(new[] { 29001, 29002, 29006 }, devices.Select(d => d.Value<int>("Id")));
            Assert.Equal("Intel(R) Iris(R) Plus Graphics 655", devices[0].Value<string>("Name"));
            // The current version is expected in masked display form, with its two leading parts
            // shown as x.
            Assert.Equal("x.x.100.7000", devices[0].Value<string>("CurrentDriverVersion"));
            Assert.True(devices[0]["UpdatedDriver"].Value<bool>("IsUpdate"));
            // Release dates are expected as month name, day and year.
            Assert.Equal("March 2, 2020", devices[0]["UpdatedDriver"].Value<string>("ReleaseDate"));
            Assert.False(devices[1]["UpdatedDriver"].Value<bool>("IsUpdate"));
            Assert.Equal("System", result["Inventory"].Value<string>("Name"));
            Assert.True(ulong.Parse(result.Value<string>("sessionId")) > 0);
        }

        /// <summary>
        /// A missing country and an unknown language code are both expected to be refused with 400.
        /// </summary>
        [Theory]
        [InlineData("detect/getproductsanddownloads?language=en")]
        [InlineData("detect/getproductsanddownloads?language=xx&country=us")]
        public void DetectNeedsAKnownLanguageAndACountry(string call)
        {
            Assert.Equal(400, _services.Get(call).Value<int>("StatusCode"));
        }

        [Fact]
        public void DownloadReachesDownloaded()
        {
            var sessionId = _services.Detect().Value<ulong>("sessionId");

            Assert.Equal(200, _services.Post("download", new { sessionId, ids = new[] { 29002, 29006 } }).Value<int>("StatusCode"));

            RunningServices.WaitUntil(() =>
            {
                var downloads = (JArray)_services.Get($"download/progress?sessionid={sessionId}")["Response"]["Downloads"];
                // The wait ends only when both downloads report status 5 with every byte counted.
                return downloads.Count == 2 && downloads.All(d => d.Value<int>("Status") == 5 && d.Value<long>("BytesDownloaded") == d.Value<long>("Size"));
            });
            Assert.True(File.Exists(Path.Combine(_services.Home, "Downloads", "Intel Driver and Support Assistant", "lan_win10_64.exe")));
        }

        [Fact]
        public void ReportOfAKnownSession()
        {
            var sessionId = _services.Detect().Value<ulong>("sessionId");

            var known = _services.Post("report/save", new { sessionId });
            // Session id 1 is expected to be unknown, giving 400, while the detected session's
            // report contains the driver's name.
            var unknown = _services.Post("report/save", new { sessionId = 1 });

            Assert.Equal(200, known.Value<int>("StatusCode"));
            Assert.Contains("Intel Graphics Driver", known.Value<string>("Response"));
            Assert.Equal(400, unknown.Value<int>("StatusCode"));
        }

        [Fact]
        public void UnknownMethodsAndWrongVerbsAreRefused()
        {
            // An unknown method is expected as 500, a POST to a GET-only method as 405, and a path
            // outside the v1 prefix as 404.
            Assert.Equal(500, _services.Get("unknown").Value<int>("StatusCode"));
            Assert.Equal(405, _services.Post("hello", null).Value<int>("StatusCode"));
            Assert.Equal(404, _services.Get("../v2/hello").Value<int>("StatusCode"));
        }

        [Fact]
        public void SettingsRoundTripThroughDsaClient()
        {
            using (var client = new DsaClient(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://localhost:28385/DSACommunicationService/Dsa")))
            {
                // The second call, with 9, is expected not to replace the stored 4.
                client.SetConcurrentDownloadsSetting(4);
                client.SetConcurrentDownloadsSetting(9);
                client.SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency.Monthly);

                Assert.Equal(4, client.GetConcurrentDownloadsSetting());
                Assert.Equal(AutoCheckScanFrequency.Monthly, client.GetAutoCheckScanFrequencySetting());
                Assert.Equal(_services.Log, client.GetLogDirectorySetting());
                // The system-default language with pt-PT is expected to resolve to pt-BR.
                Assert.Equal("pt-BR", client.GetCultureFromLanguageSetting(LanguageSetting.SystemDefault, "pt-PT"));
                // Setting 3 and Weekly at the end keeps the 4 and Monthly written here from
                // reaching later tests on the same service.
                client.SetConcurrentDownloadsSetting(3);
                client.SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency.Weekly);
            }
        }
    }
}
