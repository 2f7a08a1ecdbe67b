/*
 * One search area: a fresh SaId, empty alias, path and workspace, and no exclude folders. Its own
 * scheduled indexer is switched off, unlike a standalone DFScheduledIndexer.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class DFSearchArea
    {
        public DFSearchArea()
        {
            SaId = Guid.NewGuid();
            Alias = string.Empty;
            Path = string.Empty;
            IsVolatile = false;
            ScheduledIndexer = new DFScheduledIndexer();
            // Must follow the assignment above; DFScheduledIndexer defaults to enabled, and this
            // turns it off for each new area.
            ScheduledIndexer.Enabled = false;
            ExcludeFolders = new List<DFExcludeFolder>();
            Workspace = string.Empty;
        }

        public Guid SaId { get; set; }

        public string Alias { get; set; }

        public string Path { get; set; }

        public bool IsVolatile { get; set; }

        public DFScheduledIndexer ScheduledIndexer { get; set; }

        public List<DFExcludeFolder> ExcludeFolders { get; set; }

        public string Workspace { get; set; }


    }
}
