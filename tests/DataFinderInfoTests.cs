/*
 * Checks how DataFinderInfo turns crawler state into a coarse ServerStatus, a detailed status
 * code, a process id and an indexing path. A RunningInstance stub publishes a mode, an indexing
 * flag and a path under a unique name, and DataFinderInfo picks up changes on Refresh. Once the
 * stub is disposed, the same name reads as stopped. When a dictionary of modes is passed in, the
 * mode is taken from it, and a name missing from it reads as stopped. The Mode and Status aliases
 * shorten the nested enum names.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.TDM.DataFinder.SharedObjects.Stubs;
using NationalInstruments.TDM.DataFinder.SharedObjects.Utils;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using Xunit;
using Mode = NationalInstruments.TDM.DataFinder.SharedObjects.Utils.DataFinderSharedMemInfo.DataFinderCrawlerMode;
using Status = NationalInstruments.TDM.DataFinder.SharedObjects.Utils.DataFinderInfo.susiApiStatus;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Tests
{
    public class DataFinderInfoTests
    {
        /// <summary>
        /// A fresh name per test means no stub from an earlier or concurrently running test is ever
        /// read.
        /// </summary>
        private static string NewName()
        {
            return "test_" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void RunningInstanceReadsAsIndexingThenStopped()
        {
            string name = NewName();
            DataFinderInfo info;
            // The process id handed to the stub is expected back unchanged through ProcessId.
            using (var instance = new RunningInstance(name, 4711))
            {
                // Active mode with the indexing flag set gives Started, the INDEXING detailed code
                // and the published path.
                instance.SetState(Mode.eCrawlerModeActive, true, "/data/plant");

                info = new DataFinderInfo(name, null);

                Assert.Equal(ServerStatus.Started, info.Status);
                Assert.Equal((DFDetailedStatus)Status.eSUSI_DATAFINDER_INDEXING, info.DetailedStatus);
                Assert.Equal(4711, info.ProcessId);
                Assert.True(info.IsIndexing);
                Assert.Equal("/data/plant", info.IndexingPath);
                Assert.False(DataFinderInfo.IsInstanceStopped(name));

                // With Paused and the flag cleared, IndexingPath reads as empty although the stub
                // still holds a path. The path is therefore only reported while indexing.
                instance.SetState(Mode.eCrawlerModePaused, false, "/data/plant");
                info.Refresh();
                Assert.Equal(ServerStatus.Paused, info.Status);
                Assert.Equal(string.Empty, info.IndexingPath);
            }

            // After disposal the stub is gone, so Refresh yields Stopped, the STOPPED code and
            // process id 0, and IsInstanceStopped agrees.
            info.Refresh();
            Assert.Equal(ServerStatus.Stopped, info.Status);
            Assert.Equal((DFDetailedStatus)Status.eSUSI_DATAFINDER_STOPPED, info.DetailedStatus);
            Assert.Equal(0, info.ProcessId);
            Assert.True(DataFinderInfo.IsInstanceStopped(name));
        }

        [Fact]
        public async Task WaitForStatusMatchesCompositeCodesExactlyAndSingleBitsByAnyBit()
        {
            string name = NewName();
            using (var instance = new RunningInstance(name, 1))
            {
                var info = new DataFinderInfo(name, null);
                // The mode changes on another thread after a 200 ms delay, so WaitForStatus must
                // keep polling instead of matching on its first read.
                var change = Task.Run(() =>
                {
                    Thread.Sleep(200);
                    instance.SetState(Mode.eCrawlerModeRepairing, false, string.Empty);
                });
                Assert.True(info.WaitForStatus(Status.eSUSI_DATAFINDER_REPAIRING, true, 5000, 10));
                await change;

                // Once the instance is repairing, waiting for OPTIMIZING fails with the flag set
                // and succeeds with it cleared. BUSY, a single bit, matches because one shared bit
                // suffices for a single-bit code. The combined STARTED|STOPPED code must match
                // exactly and does not.
                Assert.False(info.WaitForStatus(Status.eSUSI_DATAFINDER_OPTIMIZING, true, 100, 10));
                Assert.True(info.WaitForStatus(Status.eSUSI_DATAFINDER_OPTIMIZING, false, 100, 0));
                Assert.True(info.WaitForStatus(Status.eSUSI_DATAFINDER_BUSY, true, 100, 10));
                Assert.False(info.WaitForStatus(Status.eSUSI_DATAFINDER_STARTED | Status.eSUSI_DATAFINDER_STOPPED, true, 100, 10));
            }
        }

        [Fact]
        public void ModeFromTheDictionaryIsUsedWithoutReadingTheSystem()
        {
            string name = NewName();
            var modes = new ConcurrentDictionary<string, Mode>();
            modes[name] = Mode.eCrawlerModeActive;

            // No stub exists for this name, so Started can only come from the dictionary. A second
            // name absent from the dictionary reads as Stopped.
            var info = new DataFinderInfo(name, modes);

            Assert.Equal(ServerStatus.Started, info.Status);
            Assert.Equal((DFDetailedStatus)Status.eSUSI_DATAFINDER_STARTED, info.DetailedStatus);
            Assert.Equal(ServerStatus.Stopped, new DataFinderInfo(NewName(), modes).Status);
        }

        /// <summary>
        /// Each row maps a mode to the expected coarse status and detailed code. UpdatingConfig
        /// yields the combined BUSY|KILLPROCESS code, and OptimizingHierarchies reads as Stopped.
        /// The detailed value is passed as a uint and cast, so the comparison is on the bit
        /// pattern.
        /// </summary>
        [Theory]
        [InlineData(Mode.eCrawlerModeRestore, ServerStatus.Busy, Status.eSUSI_DATAFINDER_RESTORE)]
        [InlineData(Mode.eCrawlerModeBackup, ServerStatus.Busy, Status.eSUSI_DATAFINDER_BACKUP)]
        [InlineData(Mode.eCrawlerModeTerminated, ServerStatus.Busy, Status.eSUSI_DATAFINDER_STOPPING)]
        [InlineData(Mode.eCrawlerModeUpdatingConfig, ServerStatus.Busy, Status.eSUSI_DATAFINDER_BUSY | Status.eSUSI_DATAFINDER_KILLPROCESS)]
        [InlineData(Mode.eCrawlerModeUpdating, ServerStatus.Busy, Status.eSUSI_DATAFINDER_REPAIRING)]
        [InlineData(Mode.eCrawlerModeRebuildingFtsDb, ServerStatus.Busy, Status.eSUSI_DATAFINDER_REPAIRING)]
        [InlineData(Mode.eCrawlerModeImporting, ServerStatus.Busy, Status.eSUSI_DATAFINDER_BUSY)]
        [InlineData(Mode.eCrawlerModeInitializing, ServerStatus.Busy, Status.eSUSI_DATAFINDER_INITIALIZING)]
        [InlineData(Mode.eCrawlerModeOptimizingHierarchies, ServerStatus.Stopped, Status.eSUSI_DATAFINDER_STOPPED)]
        public void DetailedStatusTakesTheMostSpecificCode(Mode mode, ServerStatus status, uint detailed)
        {
            string name = NewName();
            var modes = new ConcurrentDictionary<string, Mode>();
            modes[name] = mode;

            var info = new DataFinderInfo(name, modes);

            Assert.Equal(status, info.Status);
            Assert.Equal((DFDetailedStatus)detailed, info.DetailedStatus);
        }

        [Fact]
        public void EventHandleOfARunningInstanceIsFound()
        {
            string name = NewName();
            // The using statements dispose in reverse order, so the event handle is released
            // before the stub.
            using (var instance = new RunningInstance(name, 1))
            using (var handle = DataFinderSharedMemInfo.GetEventHandle(name))
            {
                Assert.NotNull(handle);
                instance.SetState(Mode.eCrawlerModeActive, true, "/data/plant");
                // A DataFinderSharedMemInfo opened by name is expected to read layout version 1
                // and the path the stub just published.
                var sharedMemInfo = new DataFinderSharedMemInfo(name);
                Assert.Equal(1, sharedMemInfo.Version);
                Assert.Equal("/data/plant", sharedMemInfo.IndexingPath);
            }
        }
    }
}
