/*
 * Folder records used by configurations. DFDataArea gets a fresh DaId per instance while
 * DataAreaId starts as Guid.Empty until assigned. DFExcludeFolder is the entry type of the
 * ExcludeFolders lists in search and raw data areas.
 */
using System;
using NationalInstruments.TDM.Processing.MessageLibrary.TDM_IndexingServices;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class DFDataArea
    {
        public DFDataArea()
        {
            // Regenerated on every construction, so identity across saves depends on the value
            // read back from JSON.
            DaId = Guid.NewGuid();
            DataAreaId = Guid.Empty;
            Alias = string.Empty;
            Path = string.Empty;
            Type = DataAreaType.UserDefined;
            Workspace = string.Empty;
        }

        public Guid DaId { get; set; }

        public Guid DataAreaId { get; set; }

        public string Alias { get; set; }

        public string Path { get; set; }

        public DataAreaType Type { get; set; }

        public string Workspace { get; set; }
    }

    public class DFExcludeFolder
    {
        public DFExcludeFolder()
        {
            // Each new exclude folder gets its own EfId.
            EfId = Guid.NewGuid();
            Path = string.Empty;
        }

        public Guid EfId { get; set; }

        public string Path { get; set; }
    }
}
