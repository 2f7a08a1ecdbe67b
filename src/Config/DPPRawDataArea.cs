/*
 * One raw data area for processing, with separate raw and processed paths, a fresh RdaId, no
 * exclude folders and a scheduled indexer that starts disabled.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class DPPRawDataArea
    {
        public DPPRawDataArea()
        {
            RdaId = Guid.NewGuid();
            Alias = string.Empty;
            RawDataPath = string.Empty;
            ProcessedDataPath = string.Empty;
            IsVolatile = false;
            ScheduledIndexer = new DFScheduledIndexer();
            // DFScheduledIndexer is enabled by default; this turns the area's own schedule off
            // until it is switched on.
            ScheduledIndexer.Enabled = false;
            ExcludeFolders = new List<DFExcludeFolder>();
        }

        public Guid RdaId { get; set; }

        public string Alias { get; set; }

        public string RawDataPath { get; set; }

        public string ProcessedDataPath { get; set; }

        public bool IsVolatile { get; set; }

        public DFScheduledIndexer ScheduledIndexer { get; set; }

        public List<DFExcludeFolder> ExcludeFolders { get; set; }
    }
}
