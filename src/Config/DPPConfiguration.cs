/*
 * Processing options for a data-processing instance: AutoVersion on export conflicts, and
 * processing triggered by new files only, not by modified or deleted ones.
 */
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class DPPConfiguration
    {
        public DPPConfiguration()
        {
            ExportConflictStrategy = DPPExportConflictStrategy.AutoVersion;
            ProcessOnNewFiles = true;
            ProcessOnMofifiedFiles = false;
            ProcessOnDeletedFiles = false;
            ProcessingChainPackageFileName = string.Empty;
        }

        public DPPExportConflictStrategy ExportConflictStrategy { get; set; }

        public bool ProcessOnNewFiles { get; set; }

        public bool ProcessOnMofifiedFiles { get; set; }

        public bool ProcessOnDeletedFiles { get; set; }

        public string ProcessingChainPackageFileName { get; set; }
    }
}
