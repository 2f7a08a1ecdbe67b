using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using NationalInstruments.TDM.Processing.Common.Configuration;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils;
using NationalInstruments.TDM.DataFinder.SharedObjects.Config;


namespace NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects
{
    /// <summary>
    /// Represents TDM Server instance information.
    /// </summary>
    public class DFInstanceInfoInternal
    {
        /// <summary>
        /// This lock object is not a property, so it is not serialized. Every instance, including
        /// one just deserialized, gets its own lock.
        /// </summary>
        private object _instanceLock = new object();

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        [JsonConstructor]
        public DFInstanceInfoInternal()
        {
            // These defaults are what a property keeps when the JSON leaves it out, because the
            // [JsonConstructor] runs before the properties are populated.
            ConfigVersionId = Guid.Empty;
            EnvironmentId = Guid.Empty;
            InstanceType = TDMServerInstanceType.DataService;
            Name = string.Empty;
            VersionMajor = 0;
            VersionMinor = 0;
            VersionUpdate = 0;
            // With this default, AdaptorSettings is non-null unless the JSON explicitly sets it to
            // null.
            AdaptorSettings = new MySqlConnectionInfo();
            Autostart = false;
            LegacyCrypticDirName = string.Empty;
            FavoritesMap = new Dictionary<string, string>();
            FileExtensions = new List<string>();
            // Both schedules stay null unless the JSON supplies them, so callers must check for
            // null before reading them.
            IndexOptimizationSchedule = null;
            BackupSchedule = null;
            IndexesFIS = false;
        }

        /// <summary>
        /// Gets or sets the unique configuration identifier.
        /// </summary>
        public Guid ConfigVersionId { get; set; }

        /// <summary>
        /// Gets or sets the unique environment identifier.
        /// </summary>
        public Guid EnvironmentId { get; set; }

        /// <summary>
        /// Instance type
        /// </summary>
        public TDMServerInstanceType InstanceType { get; set; }

        /// <summary>
        /// Gets or sets a friendly name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The version major number
        /// </summary>
        public uint VersionMajor { get; set; }

        /// <summary>
        /// The version minor number
        /// </summary>
        public uint VersionMinor { get; set; }

        /// <summary>
        /// The version update number
        /// </summary>
        public uint VersionUpdate { get; set; }

        /// <summary>
        /// Database connection settings of the TDM Server instance
        /// </summary>
        public SqlConnectionInfo AdaptorSettings { get; set; }
        
        /// <summary>
        /// Autostart
        /// </summary>
        public bool Autostart { get; set; }

        /// <summary>
        /// Legacy cryptic directory name, used to determine config directory
        /// </summary>
        public string LegacyCrypticDirName { get; set; }

        /// <summary>
        /// Map of user name to list of favorites
        /// </summary>
        public Dictionary<string, string> FavoritesMap { get; set; }

        /// <summary>
        /// List of supported file extensions
        /// </summary>
        public System.Collections.Generic.List<string> FileExtensions { get; set; }

        /// <summary>
        /// The index optimization settings
        /// </summary>
        public DFIndexOptimizationSchedule IndexOptimizationSchedule { get; set; }

        /// <summary>
        /// The automatic backup settings
        /// </summary>
        public DFBackupSchedule BackupSchedule { get; set; }

        /// <summary>
        /// Automatically index FIS
        /// </summary>
        public bool IndexesFIS { get; set; }

        /// <summary>
        /// Gets the instance synchronization lock
        /// </summary>
        /// <returns>Synchronization lock</returns>
        public object GetInstanceLock()
        {
            // Callers lock on this object themselves. The class never takes the lock in any of its
            // own members.
            return _instanceLock;
        }

        /// <summary>
        /// Gets the TDM Server version
        /// </summary>
        /// <returns>TDM Server version</returns>
        public TdmServerVersion GetVersion()
        {
            // The fourth version component is always 0, because only major, minor and update are
            // stored.
            return new TdmServerVersion(VersionMajor, VersionMinor, VersionUpdate, 0);
        }

        /// <summary>
        /// Returns a JSON format of this object.
        /// </summary>
        /// <returns>JSON formatted string.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Parameter.")]
        public string ToJson()
        {
            return TdmJsonInternalConverter.SerializeObject(this);
        }

        /// <summary>
        /// Constructs and populates a DFInstanceInfoInternal from a JSON string.
        /// </summary>
        /// <param name="jsonString">The JSON string.</param>
        /// <returns>An object populated with the properties of the passed-in JSON string.</returns>
        public static DFInstanceInfoInternal NewFromJson(string jsonString)
        {
            // The converter is needed because AdaptorSettings is declared as the abstract
            // SqlConnectionInfo. Without it, reading an instance would fail.
            return TdmJsonInternalConverter.DeserializeObject<DFInstanceInfoInternal>(jsonString, new DFInstanceInfoInternalJsonConverter());
        }

        /// <summary>
        /// Maps this object to the public view. A null AdaptorSettings falls back to MySql, an
        /// empty database name and an empty connection string.
        /// </summary>
        public DFInstanceInfo ToDFInstanceInfo()
        {
            return new DFInstanceInfo
            {
                EnvironmentId = new GuidString(this.EnvironmentId),
                InstanceType = this.InstanceType,
                DbType = this.AdaptorSettings ?.ConnectionType ?? DatabaseType.MySql,
                DatabaseName = this.AdaptorSettings?.Database ?? string.Empty,
                ConnectionString = this.AdaptorSettings?.GetConnectionString() ?? string.Empty,
                IndexesFis = this.IndexesFIS
            };
        }

        /// <summary>
        /// Returns legacy adaptor config stream
        /// </summary>
        /// <param name="legacyAdaptorConfigStream">Legacy adaptor config stream</param>
        /// <returns>DF legacy adaptor</returns>
        public DFAdaptorType GetLegacyAdaptorConfigurationStream(out string legacyAdaptorConfigStream)
        {
            // A new DFAdaptor is built on each call, so the result always reflects the current
            // AdaptorSettings.
            DFAdaptor _adaptor = new DFAdaptor();
            // If AdaptorSettings is null, this call throws: InitFromSqlConnectionInfo reads
            // ConnectionType without checking for null.
            _adaptor.InitFromSqlConnectionInfo(this.AdaptorSettings);
            // The environment id is used only on the SQL Server path, where it becomes the unique
            // instance name.
            legacyAdaptorConfigStream = _adaptor.GetLegacyAdaptorConfigurationStream(this.EnvironmentId);
            return _adaptor.AdaptorType;
        }
    }
}
