// Stand-in for one running instance of the indexing server: it holds the instance's named mutex,
// its shared-memory event and its shared-memory segment, in the caller's process.
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using NationalInstruments.TDM.DataFinder.SharedObjects.Utils;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Stubs
{
    /// <summary>
    /// Creates the mutex, event and memory map that a running instance of the given name holds, and
    /// writes its state in the layout that DataFinderSharedMemInfo reads: version at 0, process id
    /// at 4, crawler mode at 8, indexing flag at 12 and 260 UTF-16 chars of path at 14.
    /// </summary>
    public sealed class RunningInstance : IDisposable
    {
        private const int PathChars = 260;
        private const int Size = 14 + PathChars * 2;

        private readonly Mutex _mutex;
        private readonly EventWaitHandle _event;
        private readonly MemoryMappedFile _memory;
        private readonly MemoryMappedViewAccessor _view;

        public RunningInstance(string name, int processId)
        {
            _mutex = new Mutex(false, @"Global\ni_usi_susi_walhalla_instance_" + name);
            _event = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\ni_usi_susi_sharedmem_event_instance_" + name);
            _memory = MemoryMappedFile.CreateNew("ni_usi_susi_sharedmem_memory_instance_" + name, Size);
            _view = _memory.CreateViewAccessor(0, Size);
            _view.Write(0, 1);
            _view.Write(4, processId);
            SetState(DataFinderSharedMemInfo.DataFinderCrawlerMode.eCrawlerModeActive, false, string.Empty);
        }

        /// <summary>
        /// Writes the crawler mode, the indexing flag and the path (cut to 260 chars, NUL-padded).
        /// </summary>
        public void SetState(DataFinderSharedMemInfo.DataFinderCrawlerMode mode, bool isIndexing, string path)
        {
            _view.Write(8, (int)mode);
            _view.Write(12, isIndexing);
            string text = path ?? string.Empty;
            char[] chars = new char[PathChars];
            text.CopyTo(0, chars, 0, Math.Min(PathChars, text.Length));
            _view.WriteArray(14, chars, 0, PathChars);
        }

        public void Dispose()
        {
            _view.Dispose();
            _memory.Dispose();
            _event.Dispose();
            _mutex.Dispose();
        }
    }
}
