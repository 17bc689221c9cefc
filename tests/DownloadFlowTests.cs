/*
 * Drives DownloadFlowController over the software found by a detection pass, with every web
 * request sent through the WebStandIn fixture's proxy. Each test detects products and drivers once
 * in its constructor and downloads into a new session folder. It then polls the controller's
 * DownloadProgressByRecordId until a record reaches the state it waits for. The tests cover two
 * complete downloads, a hash mismatch, cancel then retry, and pause then resume.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DSACore;
using DSACore.Refactor.Controllers.Computer;
using DSAUtility;
using Xunit;
using AvailableSoftware = DSACore.Refactor.Models.AvailableSoftware;

namespace DSA.Tests
{
    /// <summary>
    /// xUnit builds a new instance, and so a new controller, detection result and folder, for every
    /// test, while one WebStandIn is shared by all of them.
    /// </summary>
    public class DownloadFlowTests : IClassFixture<WebStandIn>
    {
        private readonly List<AvailableSoftware> _software;
        private readonly string _folder;
        private readonly DownloadFlowController _flow = new DownloadFlowController();

        public DownloadFlowTests(WebStandIn web)
        {
            TestSetup.UseRunLog();
            // The process-wide default proxy is set before anything in the test issues a request,
            // so the controller's downloads reach the fixture.
            WebRequest.DefaultWebProxy = new WebProxy(web.ProxyUrl);
            _software = new DetectionController(new DeviceController(), new DriverController()).DetectProductsAndDrivers(UserLanguage.En, true).AvailableSoftware;
            _folder = Path.Combine(TestSetup.NewFolder("session"), DownloadFlowController.DownloadDirectorySubfolder);
        }

        private AvailableSoftware Record(int recordId)
        {
            return _software.Single(s => s.RecordId == recordId);
        }

        /// <summary>
        /// Polls every 50 ms for up to 300 tries, about 15 seconds, and returns the live progress
        /// object once the record has an entry and the condition holds. On timeout the message
        /// carries the last status; if the record never got an entry, the indexer throws
        /// KeyNotFoundException instead.
        /// </summary>
        private DownloadProgress WaitFor(int recordId, Func<DownloadProgress, bool> condition)
        {
            for (var i = 0; i < 300; i++)
            {
                if (_flow.DownloadProgressByRecordId.TryGetValue(recordId, out var progress) && condition(progress))
                {
                    return progress;
                }

                Thread.Sleep(50);
            }

            throw new TimeoutException($"record {recordId}: {_flow.DownloadProgressByRecordId[recordId].Status}");
        }

        /// <summary>
        /// Queued, Downloading and Paused are the in-flight states, and any other status counts as
        /// finished, whether success, failure or cancellation.
        /// </summary>
        private static bool IsFinished(DownloadProgress progress)
        {
            return progress.Status != DownloadState.Queued && progress.Status != DownloadState.Downloading && progress.Status != DownloadState.Paused;
        }

        [Fact]
        public void TwoRecordsAreDownloadedWithTheirBytes()
        {
            _flow.DownloadDrivers(new List<AvailableSoftware> { Record(29001), Record(29002) }, _folder);

            foreach (var software in new[] { Record(29001), Record(29002) })
            {
                var progress = WaitFor(software.RecordId, IsFinished);
                Assert.Equal(DownloadState.Downloaded, progress.Status);
                Assert.Equal(software.FileSize, progress.BytesDownloaded);
                // The file on disk must also hash to the record's expected value, not just reach
                // the right byte count.
                Assert.Equal(software.FileHash, SecurityController.CalculateFileHash(Path.Combine(_folder, software.FileName)));
            }
        }

        [Fact]
        public void AFileWithTheWrongHashFails()
        {
            var software = Record(29006);
            // The expected hash is replaced with one the served bytes do not match. The record is
            // expected to end as Failed with no file left in the folder.
            software.FileHash = "00000000000000000000000000000000";

            _flow.DownloadDrivers(new List<AvailableSoftware> { software }, _folder);

            Assert.Equal(DownloadState.Failed, WaitFor(29006, IsFinished).Status);
            Assert.False(File.Exists(Path.Combine(_folder, software.FileName)));
        }

        [Fact]
        public void ACancelledDownloadCanBeRetried()
        {
            _flow.DownloadDrivers(new List<AvailableSoftware> { Record(29001) }, _folder);
            WaitFor(29001, p => p.BytesDownloaded > 0);

            _flow.CancelDownload(29001);
            Assert.Equal(DownloadState.Cancelled, WaitFor(29001, IsFinished).Status);
            var file = Path.Combine(_folder, Record(29001).FileName);
            // Deleting the cancelled file may lag behind the status change, so the file is polled
            // for up to five seconds before the test asserts that it is gone.
            for (var i = 0; i < 50 && File.Exists(file); i++)
            {
                Thread.Sleep(100);
            }

            Assert.False(File.Exists(file));

            _flow.RetryDownload(29001);
            Assert.Equal(DownloadState.Downloaded, WaitFor(29001, IsFinished).Status);
        }

        [Fact]
        public void APausedDownloadWaitsUntilResumed()
        {
            _flow.DownloadDrivers(new List<AvailableSoftware> { Record(29001) }, _folder);
            WaitFor(29001, p => p.BytesDownloaded > 0);

            // -1 is passed rather than a record id, and the test then expects record 29001 to
            // reach Paused.
            _flow.PauseDownload(-1);
            var progress = WaitFor(29001, p => p.Status == DownloadState.Paused);
            // After a settling delay the byte count is sampled and must not move over the next 700
            // ms. pausedAt being below Size shows the pause took hold before the download
            // finished.
            Thread.Sleep(300);
            var pausedAt = progress.BytesDownloaded;
            Thread.Sleep(700);
            Assert.Equal(pausedAt, progress.BytesDownloaded);
            Assert.Equal(DownloadState.Paused, progress.Status);
            Assert.True(pausedAt < progress.Size);

            _flow.ResumeDownload(29001);
            Assert.Equal(DownloadState.Downloaded, WaitFor(29001, IsFinished).Status);
        }
    }
}
