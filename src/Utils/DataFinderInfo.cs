/*
 * Reports the run state of a named instance as raw susiApiStatus flags plus a coarse Status and a
 * DetailedStatus. The state comes either from a crawler mode the caller passes in or, through
 * Refresh, from probing a machine-wide named mutex and, when it exists, reading the instance's
 * shared memory via DataFinderSharedMemInfo. Both paths turn the crawler mode into flags with
 * GetDataFinderStatus and then derive Status and DetailedStatus from those flags, so the three
 * values stay in step. WaitForStatus polls Refresh until the flags match a target or the time runs
 * out.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Utils
{
    public class DataFinderInfo
    {
        /// <summary>
        /// The Global\ prefix puts the mutex in the machine-wide kernel namespace, so a probe from
        /// another session sees the same object; the instance name is appended to it.
        /// </summary>
        private const string _dfseInstanceMutexPrefix = @"Global\ni_usi_susi_walhalla_instance_";
        /// <summary>
        /// Raw flag value behind Status and DetailedStatus; every update path sets all three
        /// together, and WaitForStatus tests this field rather than the derived properties.
        /// </summary>
        private uint _susiApiStatus = susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE;

        public string Name { get; private set; }
        public int ProcessId { get; private set; }
        public bool IsIndexing { get; private set; }
        public string IndexingPath { get; private set; }
        public ServerStatus Status { get; private set; }
        public DFDetailedStatus DetailedStatus { get; private set; }


        /// <summary>
        /// When the dictionary holds an entry for name, that crawler mode alone decides the state,
        /// no mutex or shared memory is touched, and ProcessId, IsIndexing and IndexingPath stay
        /// cleared. With a null dictionary or no entry, Refresh probes the live instance instead.
        /// </summary>
        public DataFinderInfo(string name, ConcurrentDictionary<string, DataFinderSharedMemInfo.DataFinderCrawlerMode> dfInstanceTaskStatus)
        {
            Name = name;
            ProcessId = 0;
            IsIndexing = false;
            IndexingPath = string.Empty;
            Status = (ServerStatus) susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE;
            DetailedStatus = (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE;

            DataFinderSharedMemInfo.DataFinderCrawlerMode mode = DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeTerminated;
            if (dfInstanceTaskStatus != null && dfInstanceTaskStatus.TryGetValue(name, out mode))
            {
                // IsIndexing is false here, so an Active mode maps to STARTED and never to
                // INDEXING.
                ProcessId = 0;
                IsIndexing = false;
                IndexingPath = string.Empty;
                _susiApiStatus = GetDataFinderStatus(mode);
                Status = GetServerStatus(_susiApiStatus);
                DetailedStatus = GetDetailedStatus(_susiApiStatus);
            }
            else
            {
                _susiApiStatus = susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE;
                Refresh();
            }
        }

        /// <summary>
        /// An instance counts as stopped when no mutex with its derived name exists.
        /// </summary>
        public static bool IsInstanceStopped(string name)
        {
            return !IsMutexLocked(GetInstanceMutexName(name));
        }

        /// <summary>
        /// Returns true when OpenExisting finds a mutex of that name; it never waits on or acquires
        /// it, so this reports existence rather than ownership. A missing mutex throws
        /// WaitHandleCannotBeOpenedException and yields false, while other exceptions, such as
        /// access being denied, reach the caller. The handle is closed in finally so the probe does
        /// not keep the mutex alive.
        /// </summary>
        private static bool IsMutexLocked(string mutexName)
        {
            Mutex mutex = null;
            try
            {
                mutex = Mutex.OpenExisting(mutexName);
                if (mutex != null)
                {
                    return true;
                }
            }
            catch (WaitHandleCannotBeOpenedException)
            {
            }
            finally
            {
                if (mutex != null)
                {
                    mutex.Close();
                }
            }
            return false;
        }

        private static string GetInstanceMutexName(string name)
        {
            return string.Format("{0}{1}", _dfseInstanceMutexPrefix, name);
        }

        /// <summary>
        /// With no instance mutex it sets everything to STOPPED without opening shared memory;
        /// otherwise it copies process id, indexing flag and path from the shared block and maps
        /// its crawler mode. Any exception, for example the shared memory vanishing between the
        /// mutex probe and the read, resets everything to INDETERMINATE instead of propagating.
        /// </summary>
        public void Refresh()
        {
            string mutexName = GetInstanceMutexName(Name);
            try
            {
                if (!IsMutexLocked(mutexName))
                {
                    ProcessId = 0;
                    IsIndexing = false;
                    IndexingPath = string.Empty;
                    _susiApiStatus = susiApiStatus.eSUSI_DATAFINDER_STOPPED;
                    Status = ServerStatus.Stopped;
                    DetailedStatus = (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_STOPPED;
                }
                else
                {
                    DataFinderSharedMemInfo sharedMemInfo = new DataFinderSharedMemInfo(Name);

                    ProcessId = sharedMemInfo.ProcessId;
                    // IsIndexing has to be assigned before GetDataFinderStatus runs below, because
                    // that method reads it to choose between INDEXING and STARTED for an Active
                    // mode.
                    IsIndexing = sharedMemInfo.IsIndexing;
                    // The path is kept only while indexing. Trim also strips leading null
                    // characters, which the reader's TrimEnd leaves in place.
                    IndexingPath = IsIndexing ? sharedMemInfo.IndexingPath.Trim('\0') : string.Empty;
                    _susiApiStatus = GetDataFinderStatus(sharedMemInfo.CrawlerMode);
                    Status = GetServerStatus(_susiApiStatus);
                    DetailedStatus = GetDetailedStatus(_susiApiStatus);
                }
            }
            catch (Exception)
            {
                ProcessId = 0;
                IsIndexing = false;
                IndexingPath = string.Empty;
                _susiApiStatus = susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE;
                Status = (ServerStatus) susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE;
                DetailedStatus = (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE;
            }
        }

        /// <summary>
        /// Translates a crawler mode into one susiApiStatus code. Active depends on the current
        /// IsIndexing property and gives INDEXING (0x21) or STARTED (0x01). Terminated maps to
        /// STOPPING rather than STOPPED, and Importing maps to DUPLICATING. Any mode without a
        /// case, such as eCrawlerModeOptimizingHierarchies or an out-of-range integer read from
        /// shared memory, falls to default and maps to STOPPED.
        /// </summary>
        private uint GetDataFinderStatus(DataFinderSharedMemInfo.DataFinderCrawlerMode crawlerMode)
        {
            uint status = susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE;
            switch (crawlerMode)
            {
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeActive:
                    status = (uint) (IsIndexing ? susiApiStatus.eSUSI_DATAFINDER_INDEXING : susiApiStatus.eSUSI_DATAFINDER_STARTED);
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModePaused:
                    status = susiApiStatus.eSUSI_DATAFINDER_PAUSED;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeUpdatingConfig:
                    status = susiApiStatus.eSUSI_DATAFINDER_UPDATINGCONFIG;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeTerminated:
                    status = susiApiStatus.eSUSI_DATAFINDER_STOPPING;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeInitializing:
                    status = susiApiStatus.eSUSI_DATAFINDER_INITIALIZING;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeConverting:
                    status = susiApiStatus.eSUSI_DATAFINDER_UPGRADING;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeOptimizing:
                    status = susiApiStatus.eSUSI_DATAFINDER_OPTIMIZING;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeRepairing:
                    status = susiApiStatus.eSUSI_DATAFINDER_REPAIRING;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeUpdating:
                    status = susiApiStatus.eSUSI_DATAFINDER_UPDATING;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeImporting:
                    status = susiApiStatus.eSUSI_DATAFINDER_DUPLICATING;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeRebuildingFtsDb:
                    status = susiApiStatus.eSUSI_DATAFINDER_REBUILDINGFTSDB;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeBackup:
                    status = susiApiStatus.eSUSI_DATAFINDER_BACKUP;
                    break;
                case DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeRestore:
                    status = susiApiStatus.eSUSI_DATAFINDER_RESTORE;
                    break;
                default:
                    status = susiApiStatus.eSUSI_DATAFINDER_STOPPED;
                    break;
            }
            return status;
        }

        /// <summary>
        /// Picks one detailed code by testing, in a fixed priority order, whether all bits of each
        /// candidate are set. The order matters because the composite codes share the BUSY bit
        /// 0x08, so testing BUSY first would capture all of them. UPDATING and REBUILDINGFTSDB
        /// report as REPAIRING. Example: DUPLICATING 0x808 matches none of the specific codes
        /// (0x808 &amp; 0x408 = 0x008, and likewise for the others) and lands on the BUSY check. A
        /// value with no matching bits, such as 0, returns 0.
        /// </summary>
        private DFDetailedStatus GetDetailedStatus(uint apiStatus)
        {
            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE) == susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_RESTORE) == susiApiStatus.eSUSI_DATAFINDER_RESTORE)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_RESTORE;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_BACKUP) == susiApiStatus.eSUSI_DATAFINDER_BACKUP)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_BACKUP;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_STOPPING) == susiApiStatus.eSUSI_DATAFINDER_STOPPING)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_STOPPING;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_UPDATING) == susiApiStatus.eSUSI_DATAFINDER_UPDATING ||
                (apiStatus & susiApiStatus.eSUSI_DATAFINDER_REPAIRING) == susiApiStatus.eSUSI_DATAFINDER_REPAIRING ||
                (apiStatus & susiApiStatus.eSUSI_DATAFINDER_REBUILDINGFTSDB) == susiApiStatus.eSUSI_DATAFINDER_REBUILDINGFTSDB)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_REPAIRING;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_OPTIMIZING) == susiApiStatus.eSUSI_DATAFINDER_OPTIMIZING)
            {
                return (DFDetailedStatus)susiApiStatus.eSUSI_DATAFINDER_OPTIMIZING;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_UPGRADING) == susiApiStatus.eSUSI_DATAFINDER_UPGRADING)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_UPGRADING;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_INITIALIZING) == susiApiStatus.eSUSI_DATAFINDER_INITIALIZING)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_INITIALIZING;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_INDEXING) == susiApiStatus.eSUSI_DATAFINDER_INDEXING)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_INDEXING;
            }

            // UPDATINGCONFIG is 0x03, STARTED|PAUSED, so it is tested before the PAUSED and
            // STARTED checks below, which would otherwise claim it. It reports as BUSY|KILLPROCESS
            // (0x18).
            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_UPDATINGCONFIG) == susiApiStatus.eSUSI_DATAFINDER_UPDATINGCONFIG)
            {
                return (DFDetailedStatus) (susiApiStatus.eSUSI_DATAFINDER_BUSY | susiApiStatus.eSUSI_DATAFINDER_KILLPROCESS);
            }

            // Catches any remaining value that has the BUSY or KILLPROCESS bit, DUPLICATING among
            // them.
            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_BUSY) == susiApiStatus.eSUSI_DATAFINDER_BUSY ||
                (apiStatus & susiApiStatus.eSUSI_DATAFINDER_KILLPROCESS) == susiApiStatus.eSUSI_DATAFINDER_KILLPROCESS)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_BUSY;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_STOPPED) == susiApiStatus.eSUSI_DATAFINDER_STOPPED)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_STOPPED;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_PAUSED) == susiApiStatus.eSUSI_DATAFINDER_PAUSED)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_PAUSED;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_STARTED) == susiApiStatus.eSUSI_DATAFINDER_STARTED)
            {
                return (DFDetailedStatus) susiApiStatus.eSUSI_DATAFINDER_STARTED;
            }

            return (DFDetailedStatus) 0;
        }

        /// <summary>
        /// Collapses the flags into four coarse states. Any code with the BUSY bit, which covers
        /// every composite code except INDEXING, is Busy, and so is an exact UPDATINGCONFIG.
        /// INDEXING (0x21) carries the STARTED bit and reports Started. Example: STOPPING 0x2008
        /// has bit 0x08 and is Busy, not Stopped. INDETERMINATE and a lone KILLPROCESS match
        /// nothing and return the raw INDETERMINATE value cast to ServerStatus.
        /// </summary>
        private ServerStatus GetServerStatus(uint apiStatus)
        {
            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_BUSY) == susiApiStatus.eSUSI_DATAFINDER_BUSY ||
                apiStatus == susiApiStatus.eSUSI_DATAFINDER_UPDATINGCONFIG)
            {
                return ServerStatus.Busy;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_STOPPED) == susiApiStatus.eSUSI_DATAFINDER_STOPPED)
            {
                return ServerStatus.Stopped;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_PAUSED) == susiApiStatus.eSUSI_DATAFINDER_PAUSED)
            {
                return ServerStatus.Paused;
            }

            if ((apiStatus & susiApiStatus.eSUSI_DATAFINDER_STARTED) == susiApiStatus.eSUSI_DATAFINDER_STARTED)
            {
                return ServerStatus.Started;
            }

            return (ServerStatus) susiApiStatus.eSUSI_DATAFINDER_INDETERMINATE;
        }

        /// <summary>
        /// Polls Refresh until the flags match or maxWaitMilliSeconds elapses, sleeping the
        /// interval between polls; a zero interval becomes 1 ms so the loop still yields. Targets
        /// above BUSY (0x08), which include KILLPROCESS and every composite code, need an exact
        /// match, and smaller ones match when any of their bits is set. Example: waiting for
        /// STARTED (0x01) with statusShouldBeTrue also succeeds on INDEXING 0x21 or UPDATINGCONFIG
        /// 0x03. A maximum of zero or less returns false without refreshing, and the last sleep can
        /// run past the limit before false is returned.
        /// </summary>
        public bool WaitForStatus(uint statusToWaitFor, bool statusShouldBeTrue, int maxWaitMilliSeconds, int waitIntervallMilliSeconds)
        {
            if (waitIntervallMilliSeconds == 0)
            {
                waitIntervallMilliSeconds = 1;
            }

            Stopwatch s = new Stopwatch();
            s.Start();

            while (s.ElapsedMilliseconds < maxWaitMilliSeconds)
            {
                Refresh();
                if (statusToWaitFor > susiApiStatus.eSUSI_DATAFINDER_BUSY) // use special mask
                {
                    // This parses as (a == b) == c, so with statusShouldBeTrue false it succeeds
                    // as soon as the flags differ from the target.
                    if (_susiApiStatus == statusToWaitFor == statusShouldBeTrue)
                    {
                        return true;
                    }
                }
                else
                {
                    if (((_susiApiStatus & statusToWaitFor) != 0) == statusShouldBeTrue)
                    {
                        return true;
                    }
                }
                Thread.Sleep(waitIntervallMilliSeconds);
            }
            return false;
        }

        /// <summary>
        /// The low five values are single bits. UPDATINGCONFIG is STARTED|PAUSED, INDEXING adds bit
        /// 0x20 to STARTED, and each remaining activity code adds one higher bit to BUSY (0x08).
        /// INDETERMINATE shares no bit with any other code, so testing it first cannot capture
        /// another code.
        /// </summary>
        public class susiApiStatus
        {
            public const uint eSUSI_DATAFINDER_STARTED = 0x01;
            public const uint eSUSI_DATAFINDER_PAUSED = 0x02;
            public const uint eSUSI_DATAFINDER_STOPPED = 0x04;
            public const uint eSUSI_DATAFINDER_BUSY = 0x08;
            public const uint eSUSI_DATAFINDER_KILLPROCESS = 0x10;
            public const uint eSUSI_DATAFINDER_UPDATINGCONFIG = 0x03;

            public const uint eSUSI_DATAFINDER_INDEXING = 0x21;
            public const uint eSUSI_DATAFINDER_INITIALIZING = 0x48;
            public const uint eSUSI_DATAFINDER_UPGRADING = 0x88;
            public const uint eSUSI_DATAFINDER_OPTIMIZING = 0x108;
            public const uint eSUSI_DATAFINDER_REPAIRING = 0x208;
            public const uint eSUSI_DATAFINDER_UPDATING = 0x408;
            public const uint eSUSI_DATAFINDER_DUPLICATING = 0x808;
            public const uint eSUSI_DATAFINDER_REBUILDINGFTSDB = 0x1008;
            public const uint eSUSI_DATAFINDER_STOPPING = 0x2008;
            public const uint eSUSI_DATAFINDER_BACKUP = 0x4008;
            public const uint eSUSI_DATAFINDER_RESTORE = 0x8008;

            public const uint eSUSI_DATAFINDER_INDETERMINATE = 0x1000_0000;
        }
    }
}
