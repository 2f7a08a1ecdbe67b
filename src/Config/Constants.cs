using NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    /// <summary>
    /// This class defines constants which are specific for DataFinder Server Edition
    /// </summary>
    public class Constants
    {
        /// <summary>
        ///  NI DFSE service name
        /// </summary>
        public const string DataFinderServerEditionExeName = "DataFinderSE.exe";

        /// <summary>
        /// NI DFSE ExecutablePath value
        /// </summary>
        public const string DataFinderServerEditionBinDir = "binDir";

        /// <summary>
        /// DataFinder server edition registry section
        /// </summary>
        public const string DataFinderServerEditionRegistrySection = @"Software\National Instruments\DataFinder Server Edition";

        /// <summary>
        /// Legacy configuration file name
        /// </summary>
        public const string LegacyConfigurationFile = "server.datafinder";

        /// <summary>
        /// Default database operation timeout 
        /// </summary>
        public const int DefaultQueryTimeout = 20;

        /// <summary>
        /// Default local export database operation timeout
        /// </summary>
        public const int DefaultQueryTimeoutLocalExport = 60;

        /// <summary>
        /// Default database connect timeout 
        /// </summary>
        public const int DefaultConnectTimeout = 7;

        /// <summary>
        /// Default value for MaxConnections registry value.
        /// </summary>
        public const int MaxConnectionsDefault = -1;

        /// <summary>
        /// Special MaxConnections registry value to disable the connection limit.
        /// Cannot be MinValue because go would interpret MinValue as missing.
        /// </summary>
        public const int MaxConnectionsUnlimited = -1;

        /// <summary>
        /// Max number of client connections used when the DataService is not running as a service.
        /// </summary>
        public const int MaxConnectionsLimit = 250;

        /// <summary>
        ///  Minimum value for continuous file system scan.
        /// </summary>
        public const int ContinuousFileSystemScanMinIntervalInMinutes = 5;

        /// <summary>
        /// Maximum value for continuous file system scan.
        /// </summary>
        public const int ContinuousFileSystemScanMaxIntervalInMinutes = 120;

        /// <summary>
        /// Name of the year specific model configuration file;
        /// </summary>
        public const string YearModelConfigFileName = "defaultmodel.asamconfig";

        /// <summary>
        /// Name of the year specific author model configuration file;
        /// </summary>
        public const string YearAuthorModelConfigFileName = "defaultauthormodel.asamconfig";

        /// <summary>
        /// The catalog file name of the year specific unit catalog file 
        /// for Test Data Management Server
        /// </summary>
        public const string UnitCatalogFileName = "DataFinder.tuc";

        /// <summary>
        /// The default location for the ASAM CORBA server
        /// </summary>
        public const string AsamDefaultServer = "localhost";

        /// <summary>
        /// The port number for the ASAM CORBA server.
        /// </summary>
        public const int AsamDefaultPort = 2809;

        /// <summary>
        /// Data Finder data service plugin type name.
        /// </summary>
        public const string DataFinderPluginType = "IndexService";

        /// <summary>
        /// NI ASAM ODS Server plugin type name.
        /// </summary>
        public const string NIAsamPluginType = "NIAsamService";

        /// <summary>
        /// Appended to a client settings name to form its hierarchy entry.
        /// </summary>
        public const string ClientSettingsHierarchySuffix = "_Hierarchy";
        public const string AsamConfigExtension = "asamconfig";
        public const string HierarchyFileExtension = "dfh";
        public const string CLevelsFileExtension = "clevels";
        public const string TreeViewFileExtension = "treeview";

        /// <summary>
        /// These element and attribute names form the federation config format. Changing them
        /// breaks reading existing files.
        /// </summary>
        public const string FederationConnecetionRoot = "federation";
        public const string FederationList = "federationmaster";
        public const string FederationVersionAttribute = "version";
        public const string FederationCurrentVersion = "1.0";
        public const string FederationGuiId = "federationguiid";
        public const string FederationCorbaUrl = "federationurl";
        public const string FederationTagGuiID = "@@FEDGUID@@";
        public const string FederationTagComputername = "@@COMPUTERNAME@@";
        /// <summary>
        /// The @@ placeholders are replaced by plain string substitution with the computer name,
        /// federation GUID and member name. All of them must be replaced before the URL is used.
        /// </summary>
        public const string FederationTagUrl = "corbaname::@@COMPUTERNAME@@#org/ni/dfse/fed/@@FEDGUID@@/@@MEMBERNAME@@.NI-DFSE";
    }
}
