/*
 * Configuration for a data-processing instance. Like the search-engine config it stamps its own
 * InstanceType, version 20.1.0 and a new EnvironmentId, and builds every section. It reuses the
 * indexer, schedule, plugin and extension types, but has raw data areas and processing options in
 * place of search areas.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class ConfigDPP : ConfigBase
    {
        public ConfigDPP()
        {
            InstanceType = TDMServerInstanceType.DataFiner_DataProcessing;
            EnvironmentId = Guid.NewGuid();
            InstanceName = string.Empty;
            VersionMajor = 20;
            VersionMinor = 1;
            VersionUpdate = 0;
            ProcessingConfiguration = new DPPConfiguration();
            RawDataAreas = new List<DPPRawDataArea>();
            Indexer = new DFIndexer();
            ScheduledIndexer = new DFScheduledIndexer();
            AutomaticIndexer = new DFAutomaticIndexer();
            Adaptor = new DFAdaptor();
            BackupSchedule = new DFBackupSchedule();
            DataPlugins = new List<DFDataPlugin>();
            FileExtensions = new List<DFFileExtension>();
            LegacyCrypticDirName = string.Empty;
            // Overrides the DFIndexer default of 5000 ms with 120000 ms (two minutes); this must
            // follow the Indexer assignment above or it would act on a null reference.
            Indexer.FileTimeoutInMilliseconds = 120000;
        }

        public DPPConfiguration ProcessingConfiguration { get; set; }

        public List<DPPRawDataArea> RawDataAreas { get; set; }

        public DFIndexer Indexer { get; set; }

        public DFScheduledIndexer ScheduledIndexer { get; set; }

        public DFAutomaticIndexer AutomaticIndexer { get; set; }

        public DFAdaptor Adaptor { get; set; }

        public DFBackupSchedule BackupSchedule { get; set; }

        public List<DFDataPlugin> DataPlugins { get; set; }

        public List<DFFileExtension> FileExtensions { get; set; }

        public string LegacyCrypticDirName { get; set; }
    }
}
