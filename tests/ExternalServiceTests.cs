/*
 * Runs the external service's host as a separate mono process and calls it over WCF through the
 * IExternal contract. The fixture sets the download folder, starts the host with the proxy in its
 * environment, waits for one line on its output and only then builds the channel factory.
 * Disposing writes a line to the host's input, waits up to five seconds for it to exit and clears
 * the download folder setting. The tests cover detection, downloads for the returned session and
 * the fault for an unknown session.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using DSACore;
using DSAExternalServiceProxy;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// The external service in its host (stubs/ExternalHost, the stand-in for IIS), through its client contract.
    /// </summary>
    public sealed class ExternalHost : IDisposable
    {
        private readonly WebStandIn _web = new WebStandIn();
        private readonly Process _process;

        public ExternalHost()
        {
            TestSetup.UseRunLog();
            DsaApp.Settings.DownloadDirectory = TestSetup.NewFolder("external-downloads");
            var startInfo = new ProcessStartInfo("mono", $"\"{Path.Combine(TestSetup.OutFolder, "ExternalHost.exe")}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            startInfo.EnvironmentVariables["http_proxy"] = _web.ProxyUrl;
            _process = Process.Start(startInfo);
            // Blocks until the host prints its first line, which the fixture takes as the service
            // being ready to accept calls.
            _process.StandardOutput.ReadLine();
            // UseDefaultWebProxy is off, so calls to localhost bypass any default proxy. The
            // receive limit is raised above the binding's 64 KB default so that large replies such
            // as the detection result fit.
            var binding = new BasicHttpBinding { UseDefaultWebProxy = false, MaxReceivedMessageSize = 1024 * 1024 };
            Factory = new ChannelFactory<IExternal>(binding, "http://localhost:28387/External.svc");
        }

        public ChannelFactory<IExternal> Factory { get; }

        public void Dispose()
        {
            // Abort closes the factory at once, without waiting on open channels or throwing over
            // their state.
            Factory.Abort();
            _process.StandardInput.WriteLine();
            _process.WaitForExit(5000);
            _web.Dispose();
            DsaApp.Settings.DownloadDirectory = null;
        }
    }

    public class ExternalServiceTests : IClassFixture<ExternalHost>
    {
        private readonly IExternal _external;

        public ExternalServiceTests(ExternalHost host)
        {
            _external = host.Factory.CreateChannel();
        }

        [Fact]
        public void DetectionReturnsDevicesWithTheirUpdatesAndDownloadsThem()
        {
            var result = _external.GetProductsAndDownloads("en", "us");

            Assert.Equal(new[] { 29001, 29002, 29006 }, result.Devices.Select(d => d.Id));
            Assert.Equal("Intel(R) Iris(R) Plus Graphics 655", result.Devices[0].Name);
            Assert.Equal("26.20.100.7262", result.Devices[0].UpdatedDriver.UnmodifiedVersion);
            Assert.True(result.Devices[0].UpdatedDriver.IsUpdate);
            Assert.False(result.Devices[1].UpdatedDriver.IsUpdate);
            Assert.Equal(SystemReportCategory.Computer, result.Inventory.Children[0].Category);

            _external.StartDownload(result.SessionId, new[] { 29002, 29006 });
            // Polls up to 100 times at 100 ms, about ten seconds, until every download reports
            // Downloaded. It ends without failing, so the byte-count assertion below catches an
            // unfinished download.
            for (var i = 0; i < 100 && !_external.DownloadProgress(result.SessionId).All(d => d.Status == (int)DownloadState.Downloaded); i++)
            {
                Thread.Sleep(100);
            }

            Assert.All(_external.DownloadProgress(result.SessionId), d => Assert.Equal(d.Size, d.BytesDownloaded));
            Assert.Equal("19.9.0.5", _external.IsLatest().LatestVersion);
        }

        [Fact]
        public void AnUnknownSessionIsAFault()
        {
            // A session id not obtained from GetProductsAndDownloads is expected to surface as a
            // FaultException or a subclass of it.
            Assert.ThrowsAny<FaultException>(() => _external.DownloadProgress(12345));
        }
    }
}
