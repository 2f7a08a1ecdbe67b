using Newtonsoft.Json;
using NationalInstruments.TDM.Processing.Common.Configuration;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils;
using System;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects
{
    /// <summary>
    /// Serializable description of one server backup: the server's identity and version, its SQL
    /// connection info, and the backup's size and time.
    /// </summary>
    public class DFBackupInfoInternal
    {
        /// <summary>
        /// Newtonsoft uses this parameterless constructor and then fills in the properties from the
        /// JSON.
        /// </summary>
        [JsonConstructor]
        public DFBackupInfoInternal() { }
        /// <summary>
        /// Server internal instance type descriptor
        /// </summary>
        public TDMServerInstanceType InstanceType { get; set; }
        /// <summary>
        /// Server Name.
        /// </summary>
        public String ServerName { get; set; }
        /// <summary>
        /// The server version string.
        /// </summary>
        public String VersionString { get; set; }
        /// <summary>
        /// The connection information of the server.
        /// </summary>
        public SqlConnectionInfo Adaptor { get; set; }
        /// <summary>
        /// The size of the backup.
        /// </summary>
        public Int64 BackupSize { get; set; }
        /// <summary>
        /// The time of the backup.
        /// </summary>
        public DateTime BackupTime { get; set; }
        /// <summary>
        /// Is a server which has been copied out from  a source and into this backupinfo via a migration process?
        /// </summary>
        public Boolean IsMigration { get; set; }
        /// <summary>
        /// Migration ID (will be empty when not migrated)
        /// </summary>
        public Guid MigrationId { get; set; }

        /// <summary>
        /// Cast VersionString to a version object.
        /// </summary>
        /// <returns>
        /// Server version parsed from VersionString.
        /// </returns>
        public TdmServerVersion GetVersion()
        {
            // The version object is built fresh from VersionString on every call.
            return new TdmServerVersion(VersionString);
        }
        /// <summary>
        /// Converts this class to a json string.
        /// </summary>
        /// <returns>
        /// Json string of this class.
        /// </returns>
        public string ToJson()
        {
            return TdmJsonInternalConverter.SerializeObject(this);
        }

        /// <summary>
        /// Reading uses a converter written for this class, while ToJson serializes with the
        /// default settings. A change to the JSON shape must be made on both sides.
        /// </summary>
        public static DFBackupInfoInternal NewFromJson(string jsonString)
        {
            // with this we have a per class specialized one
            return TdmJsonInternalConverter.DeserializeObject<DFBackupInfoInternal>(jsonString, new DFBackupInfoInternalJsonConverter());
        }
    }
}
