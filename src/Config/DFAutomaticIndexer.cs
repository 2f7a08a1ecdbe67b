namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    /// <summary>
    /// Class representing automatic indexer settings
    /// </summary>
    public class DFAutomaticIndexer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DFAutomaticIndexer()
        {
            // The defaults are event monitoring on and scanning off, with a scan interval of 15
            // minutes. Callers keep the interval within the range given by the Constants min/max
            // values.
            this.MonitorFileSystemEventsEnabled = true;
            this.ContinuousFileSystemScanEnabled = false;
            this.ContinuousFileSystemScanIntervalInMinutes = 15;
            this.JobFilesEnabled = false;
            this.JobFilesPath = string.Empty;
        }
        
        /// <summary>
        /// Monitor File System Events enabled
        /// </summary>
        public bool MonitorFileSystemEventsEnabled { get; set; }

        /// <summary>
        /// Continuous File System Scan enabled
        /// </summary>
        public bool ContinuousFileSystemScanEnabled { get; set; }

        /// <summary>
        /// Time in min between File System Scan is performed
        /// </summary>
        public int ContinuousFileSystemScanIntervalInMinutes { get; set; }

        /// <summary>
        /// Job Files enabled
        /// </summary>
        public bool JobFilesEnabled { get; set; }

        /// <summary>
        /// Path of Job Files
        /// </summary>
        public string JobFilesPath { get; set; }
    }
}
