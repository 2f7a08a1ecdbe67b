/*
 * Configuration for a search-engine instance. The constructor stamps the search-engine
 * InstanceType, version 20.1.0 and a new EnvironmentId, and creates every nested section and list
 * so a fresh object has no null members. ConfigBaseConverter creates this type whenever the JSON
 * InstanceType is DataFiner_SearchEngine.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class ConfigDFSE : ConfigBase
    {
        public ConfigDFSE()
        {
            InstanceType = TDMServerInstanceType.DataFiner_SearchEngine;
            // A new Guid is made on every construction, so two default instances never share an
            // EnvironmentId unless JSON overwrites it.
            EnvironmentId = Guid.NewGuid();
            InstanceName = string.Empty;
            VersionMajor = 20;
            VersionMinor = 1;
            VersionUpdate = 0;
            // Search areas start empty; each DFSearchArea added later carries its own disabled
            // scheduled indexer and exclude list.
            SearchAreas = new List<DFSearchArea>();
            DataAreas = new List<DFDataArea>();
            Indexer = new DFIndexer();
            ScheduledIndexer = new DFScheduledIndexer();
            AutomaticIndexer = new DFAutomaticIndexer();
            CustomProperties = new DFCustomProperties();
            Adaptor = new DFAdaptor();
            IndexOptimizationSchedule = new DFIndexOptimizationSchedule();
            BackupSchedule = new DFBackupSchedule();
            DataPlugins = new List<DFDataPlugin>();
            FileExtensions = new List<DFFileExtension>();
            HierarchyServer = new DFHierarchyServer();
            FederationMember = new DFFederationMember();
            // Default timeouts are 7 seconds to connect and 20 seconds per query.
            ConnectionTimeoutInSeconds = 7;
            QueryTimeoutInSeconds = 20;
            LegacyCrypticDirName = string.Empty;
            // MaxConnections starts at -1; nothing shown here gives that value a further meaning.
            MaxConnections = -1;
        }

        public List<DFSearchArea> SearchAreas { get; set; }

        public List<DFDataArea> DataAreas { get; set; }

        public DFIndexer Indexer { get; set; }

        public DFScheduledIndexer ScheduledIndexer { get; set; }

        public DFAutomaticIndexer AutomaticIndexer { get; set; }

        public DFCustomProperties CustomProperties { get; set; }

        public DFAdaptor Adaptor { get; set; }

        public DFIndexOptimizationSchedule IndexOptimizationSchedule { get; set; }

        public DFBackupSchedule BackupSchedule { get; set; }

        public List<DFDataPlugin> DataPlugins { get; set; }

        public List<DFFileExtension> FileExtensions { get; set; }

        public DFHierarchyServer HierarchyServer { get; set; }

        public DFFederationMember FederationMember { get; set; }

        public int ConnectionTimeoutInSeconds { get; set; }

        public int QueryTimeoutInSeconds { get; set; }

        public string LegacyCrypticDirName { get; set; }

        public int MaxConnections { get; set; }
    }
}
