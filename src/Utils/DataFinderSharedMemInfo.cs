/*
 * Reads one snapshot of a named instance's state from a read-only memory-mapped block, and opens
 * the instance's named event; both names are fixed prefixes plus the instance name. The values are
 * copied out once during construction, so later changes in the block are not seen.
 */
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Utils
{
    public class DataFinderSharedMemInfo
    {
        /// <summary>
        /// Values start at 1, so a zero read from shared memory matches no named mode.
        /// </summary>
        public enum DataFinderCrawlerMode : int { eCrawlerModeActive = 1, eCrawlerModePaused, eCrawlerModeUpdatingConfig, eCrawlerModeTerminated,
                                                  eCrawlerModeInitializing, eCrawlerModeConverting, eCrawlerModeOptimizing, 
                                                  eCrawlerModeRepairing, eCrawlerModeUpdating, eCrawlerModeImporting, eCrawlerModeRebuildingFtsDb, eCrawlerModeOptimizingHierarchies, 
                                                  eCrawlerModeBackup, eCrawlerModeRestore};

        private const string _dfseSharedMemoryPrefix = @"ni_usi_susi_sharedmem_memory_instance_";
        private const string _dfseSharedMemoryEventPrefix = @"Global\ni_usi_susi_sharedmem_event_instance_";
        private const string _dfseSharedMemoryMutexPrefix = @"Global\ni_usi_susi_sharedmem_mutex_instance_";
        private static string GetEventName(string dfName)
        {
            return string.Format("{0}{1}", _dfseSharedMemoryEventPrefix, dfName);
        }

        /// <summary>
        /// Tries to open the event up to five times and sleeps one second after each failure, so it
        /// returns null after about five seconds if the event never appears. The caller owns the
        /// returned handle.
        /// </summary>
        public static EventWaitHandle GetEventHandle(string dfName)
        {
            EventWaitHandle eventWaitHandle = null;
            string eventName = GetEventName(dfName);
            for (int i = 0; eventWaitHandle == null && i < 5; i++)
            {
                try
                {
                    eventWaitHandle = EventWaitHandle.OpenExisting(eventName);
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    Thread.Sleep(1000);
                }
            }
            return eventWaitHandle;
        }

        public DataFinderSharedMemInfo(string dfName)
        {
            DfName = dfName;

            string memoryName = string.Format("{0}{1}", _dfseSharedMemoryPrefix, DfName);
            string mutexName = string.Format("{0}{1}", _dfseSharedMemoryMutexPrefix, DfName);

            // Opening a missing block throws instead of returning null. A size of 0 in
            // CreateViewAccessor maps the whole block.
            using (MemoryMappedFile memFile = MemoryMappedFile.OpenExisting(memoryName, MemoryMappedFileRights.Read))
            using (MemoryMappedViewAccessor accessor = memFile.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read))
            {
                // Fixed layout: Int32 version at offset 0, process id at 4, crawler mode at 8, a
                // one-byte flag at 12, then 260 UTF-16 characters from offset 14 up to byte 534.
                Version = accessor.ReadInt32(0);
                ProcessId = accessor.ReadInt32(4);
                CrawlerMode = (DataFinderCrawlerMode) accessor.ReadInt32(8);
                IsIndexing = accessor.ReadBoolean(12);
                char[] readArray = new char[260];
                accessor.ReadArray(14, readArray, 0, 260);
                IndexingPath = new string(readArray).TrimEnd('\0');
            }
        }

        public string DfName { get; set; }
        public int Version { get; set; }
        public int ProcessId { get; set; }
        public DataFinderCrawlerMode CrawlerMode { get; set; }
        public bool IsIndexing { get; set; }
        public string IndexingPath { get; set; }
    }
}
