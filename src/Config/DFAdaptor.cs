using System;
using System.Diagnostics.CodeAnalysis;
using NationalInstruments.TDM.Processing.Common.Configuration;
using System.Globalization;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils;
using NationalInstruments.TDM.Processing.Utils.Utils;
using CommonConstants = NationalInstruments.TDM.Processing.Common.Configuration.Constants;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    /// <summary>
    /// Represents a DataFinder repository.
    /// </summary>
    public class DFAdaptor
    {
        /// <summary>
        /// MySQL adaptor
        /// </summary>
        public class MySqlAdaptor
        {
            /// <summary>
            /// These are the tag names of the legacy XML-like stream, and reading and writing must
            /// use the same names.
            /// </summary>
            private const string _databaseName = "database";
            private const string _userName = "username";
            private const string _password = "pwd";
            private const string _namedPipe = "namedpipe";
            private const string _connectionTimeout = "connectiontimeout";
            private const string _executionTimeout = "executiontimeout";

            /// <summary>
            /// Gets or sets the database
            /// </summary>
            public string Database { get; set; }
            
            /// <summary>
            /// Gets or sets the userId
            /// </summary>
            public string UserId { get; set; }
            
            /// <summary>
            /// gets or sets the password
            /// </summary>
            public string Password { get; set; }
            
            /// <summary>
            /// Gets or sets the pipe name
            /// </summary>
            public string PipeName { get; set; }

            /// <summary>
            /// Constructor
            /// </summary>
            public MySqlAdaptor()
            {
                this.Database = string.Empty;
                this.UserId = string.Empty;
                this.Password = string.Empty;
                this.PipeName = string.Empty;
            }

            /// <summary>
            /// Gets the legacy config stream
            /// </summary>
            /// <returns>The legacy config stream</returns>
            public string GetLegacyAdaptorConfigurationStream()
            {
                string config = string.Empty;

                // Values are inserted without XML escaping, so a value containing markup
                // characters would change the stream structure.
                config += string.Format("<{0}>{1}</{0}>", _databaseName, Database);
                config += string.Format("<{0}>{1}</{0}>", _userName, this.UserId);

                // The password is written encrypted, and the s/c attributes mark it that way.
                // InitFromLegacyAdaptorConfigurationStream reads it back with GetPassword.
                string pwd = CryptPassword.Encrypt(this.Password);
                config += string.Format("<{0} s=\"1\" c=\"1\">{1}</{0}>",
                    _password, pwd);
                config += string.Format("<{0}>{1}</{0}>", _namedPipe, this.PipeName);
                
                // The connection timeout is fixed at 15 and the execution timeout at 30. These
                // values are not kept in any property.
                config += string.Format("<{0}>{1}</{0}>", _connectionTimeout, "15");
                config += string.Format("<{0}>{1}</{0}>", _executionTimeout, "30");

                return config;
            }

            /// <summary>
            /// Init from legacy config stream
            /// </summary>
            /// <param name="configStream">The adaptor configuration stream</param>
            public void InitFromLegacyAdaptorConfigurationStream(string configStream)
            {
                // The timeout tags are not read, so a stream round trip keeps only database, user,
                // password and pipe name.
                XMLParamParser xmlParser = new XMLParamParser(configStream);
                Database = xmlParser.GetTagValue(_databaseName);
                UserId = xmlParser.GetTagValue(_userName);
                Password = xmlParser.GetPassword(_password);
                PipeName = xmlParser.GetTagValue(_namedPipe);
            }

            /// <summary>
            /// Initializes this instance from SqlConnectionInfo instance
            /// </summary>
            /// <param name="sqlConnectionInfo">SQL connection information</param>
            public void InitFromSqlConnectionInfo(MySqlConnectionInfo sqlConnectionInfo)
            {
                // Throws if sqlConnectionInfo is null.
                Database = sqlConnectionInfo.Database;
                UserId = sqlConnectionInfo.UserId;
                Password = sqlConnectionInfo.Password;
                PipeName = sqlConnectionInfo.PipeName;
            }

            /// <summary>
            /// Returns MySQLConnectionInfo equivalent
            /// </summary>
            /// <returns>MySQLConnectionInfo instance</returns>
            public MySqlConnectionInfo ToSqlConnectionInfo()
            {
                return new MySqlConnectionInfo
                {
                    Database = this.Database,
                    UserId = this.UserId,
                    Password = this.Password,
                    PipeName = this.PipeName,
                };
            }
        }

        /// <summary>
        /// SQL Server adaptor
        /// </summary>
        public class SqlServerAdaptor
        {
            /// <summary>
            /// The tag names must match what the legacy parser expects.
            /// </summary>
            private const string _uniqueInstanceName = "uniqueInstanceName";
            //dataProvider setting is ineffective but required by legacy parser
            private const string _dataprovider = "dataprovider";
            /// <summary>
            /// Written into every SQL Server stream.
            /// </summary>
            private const string _dataproviderMsSQL = "SQLNCLI11";
            private const string _serverName = "server";
            private const string _databaseName = "database";
            private const string _authenticationType = "authentication";
            private const string _authTypeWindows = "windows";
            private const string _authTypeSQL = "sql";
            private const string _userName = "username";
            private const string _password = "pwd";
            private const string _connectionTimeout = "connectiontimeout";
            private const string _executionTimeout = "executiontimeout";
            //encryption setting is ineffective but required by legacy parser
            private const string _encryption = "encryption";
            private const string _encryptionEnabled = "yes";
            private const string _encryptionDisabled = "no";

            /// <summary>
            /// Gets or sets the server
            /// </summary>
            public string Server { get; set; }

            /// <summary>
            /// Gets or sets the database
            /// </summary>
            public string Database { get; set; }

            /// <summary>
            /// Gets or sets the user name
            /// </summary>
            public string Username { get; set; }

            /// <summary>
            /// gets or sets the password
            /// </summary>
            public string Password { get; set; }

            /// <summary>
            /// Gets or sets the authentication type
            /// </summary>
            public bool IsWindowsAuthentication { get; set; }

            /// <summary>
            /// Gets or sets the encryption support
            /// </summary>
            public bool Encryption { get; set; }

            /// <summary>
            /// Constructor
            /// </summary>
            public SqlServerAdaptor()
            {
                this.Database = string.Empty;
                this.Server = string.Empty;
                this.Username = string.Empty;
                this.Password = string.Empty;
                this.IsWindowsAuthentication = true;
                this.Encryption = false;
            }

            /// <summary>
            /// Get legacy config stream
            /// </summary>
            /// <param name="uniqueName">Uniqie instance database name</param>
            /// <returns>Legacy config stream</returns>
            public string GetLegacyAdaptorConfigurationStream(string uniqueName)
            {
                string config = string.Empty;

                // For SQL Server the unique name comes from the environment id as 32 hex digits.
                // For MySQL it comes from the Database value.
                config += string.Format("<{0}>{1}</{0}>", _uniqueInstanceName, uniqueName);

                //below three strings are ineffective but required by legacy parser
                config += string.Format("<{0}>{1}</{0}>", _dataprovider, _dataproviderMsSQL);
                config += string.Format("<{0}>{1}</{0}>", _serverName, this.Server);
                config += string.Format("<{0}>{1}</{0}>", _databaseName, this.Database);

                // With Windows authentication, no user name or password tags are written at all.
                if (this.IsWindowsAuthentication == true)
                {
                    config += string.Format("<{0}>{1}</{0}>", _authenticationType, _authTypeWindows);
                }
                else
                {
                    config += string.Format("<{0}>{1}</{0}>", _authenticationType, _authTypeSQL);
                    config += string.Format("<{0}>{1}</{0}>", _userName, this.Username);

                    string pwd = CryptPassword.Encrypt(this.Password);
                    config += string.Format("<{0} s=\"1\" c=\"1\">{1}</{0}>",
                        _password, pwd);
                }
                
                // The connection timeout for SQL Server is 5, not the 15 used for MySQL.
                config += string.Format("<{0}>{1}</{0}>", _connectionTimeout, "5");
                config += string.Format("<{0}>{1}</{0}>", _executionTimeout, "30");
                config += string.Format("<{0}>{1}</{0}>", _encryption, this.Encryption ? _encryptionEnabled : _encryptionDisabled);
                return config;
            }

            /// <summary>
            /// Init from legacy config stream
            /// </summary>
            /// <param name="configStream">Legacy config stream</param>
            public void InitFromLegacyAdaptorConfigurationStream(string configStream)
            {
                XMLParamParser xmlParser = new XMLParamParser(configStream);
                Database = xmlParser.GetTagValue(_databaseName);
                Server = xmlParser.GetTagValue(_serverName);
                Username = xmlParser.GetTagValue(_userName);
                Password = xmlParser.GetPassword(_password);
                // Only the exact lowercase "windows" counts as Windows authentication. A missing
                // tag or any other value means SQL authentication.
                IsWindowsAuthentication = (xmlParser.GetTagValue(_authenticationType) == _authTypeWindows);
                Encryption = (xmlParser.GetTagValue(_encryption) == _encryptionEnabled);

                // With Windows authentication no credentials are kept, even if the stream contains
                // them. The same rule is applied in every adaptor path.
                if (IsWindowsAuthentication)
                {
                    Username = string.Empty;
                    Password = string.Empty;
                }
            }

            /// <summary>
            /// Initializes this instance from SqlConnectionInfo instance
            /// </summary>
            /// <param name="sqlConnectionInfo">SQL connection information</param>
            public void InitFromSqlConnectionInfo(SqlServerConnectionInfo sqlConnectionInfo)
            {
                // Throws if sqlConnectionInfo is null.
                Database = sqlConnectionInfo.Database;
                Server = sqlConnectionInfo.Server;
                Username = sqlConnectionInfo.Username;
                Password = sqlConnectionInfo.Password;
                IsWindowsAuthentication = sqlConnectionInfo.IsWindowsAuthentication;
                Encryption = sqlConnectionInfo.Encryption;

                if (IsWindowsAuthentication)
                {
                    Username = string.Empty;
                    Password = string.Empty;
                }
            }

            /// <summary>
            /// Return SqlServerConnectionInfo equivalent
            /// </summary>
            /// <returns>SqlServerConnectionInfo instance</returns>
            public SqlServerConnectionInfo ToSqlConnectionInfo()
            {
                SqlServerConnectionInfo sqlConnectionInfo = new SqlServerConnectionInfo
                {
                    Database = this.Database,
                    Server = this.Server,
                    Username = this.Username,
                    Password = this.Password,
                    IsWindowsAuthentication = this.IsWindowsAuthentication,
                    Encryption = this.Encryption,
                };

                // The credential rule is repeated here, because the properties may have been set
                // directly after the adaptor was initialised.
                if (sqlConnectionInfo.IsWindowsAuthentication)
                {
                    sqlConnectionInfo.Username = string.Empty;
                    sqlConnectionInfo.Password = string.Empty;
                }

                return sqlConnectionInfo;
            }
        }

        /// <summary>
        /// Converts a Guid to a 32 character string.
        /// </summary>
        /// <param name="id">Guid to convert.</param>
        /// <returns>32 character representation of the Guid.</returns>
        public static string GuidToString(Guid id)
        {
            // Format "N" gives 32 hex digits with no hyphens. For example, Guid.Empty becomes 32
            // zeros.
            return id.ToString("N", CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Return default MySQL adapter configuration (including default passwords)
        /// </summary>
        /// <returns>MySQL adapter configuration</returns>
        public static MySqlAdaptor GetDefaultMySqlAdaptor()
        {
            // Only the database name differs from the shared defaults, and it is usually
            // overwritten by the caller.
            return new MySqlAdaptor
            {
                UserId = CommonConstants.TDMServerDatabaseUserId,
                Password = CommonConstants.TDMServerDatabasePassword,
                PipeName = CommonConstants.TDMServerDatabasePipeName,
                Database = GuidToString(Guid.Empty)
            };
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DFAdaptor()
        {
            // Starts as a MySQL adaptor with defaults, and AdaptorSqlServer null. Exactly one of
            // the two adaptors is non-null, and AdaptorType selects it.
            this.AdaptorType = DFAdaptorType.MySql;
            this.AdaptorMySql = GetDefaultMySqlAdaptor();
            this.AdaptorSqlServer = null;
            this.DeferredDeletionSupported = false;
        }

        /// <summary>
        /// Gets or sets adaptor type
        /// </summary>
        public DFAdaptorType AdaptorType { get; set; }

        /// <summary>
        /// Gets or sets MySql adaptor
        /// </summary>
        public MySqlAdaptor AdaptorMySql { get; set; }

        /// <summary>
        /// Gets or sets SqlServer adaptor
        /// </summary>
        public SqlServerAdaptor AdaptorSqlServer { get; set; }

        /// <summary>
        /// True if deferred deletion is supported
        /// </summary>
        public bool DeferredDeletionSupported { get; set; }

        /// <summary>
        /// Init from legacy adaptor config stream
        /// </summary>
        /// <param name="adaptorType">Legacy adaptor type</param>
        /// <param name="configStream">Legacy config stream</param>
        public void InitFromLegacyAdaptorConfigurationStream(DFAdaptorType adaptorType, string configStream)
        {
            // Any other adaptorType is ignored silently, and the current state is kept.
            if (adaptorType == DFAdaptorType.MySql)
            {
                this.AdaptorType = DFAdaptorType.MySql;
                this.AdaptorSqlServer = null;
                this.AdaptorMySql = new MySqlAdaptor();
                this.AdaptorMySql.InitFromLegacyAdaptorConfigurationStream(configStream);
            }
            else if (adaptorType == DFAdaptorType.SqlServer)
            {
                this.AdaptorType = DFAdaptorType.SqlServer;
                this.AdaptorMySql = null;
                this.AdaptorSqlServer = new SqlServerAdaptor();
                this.AdaptorSqlServer.InitFromLegacyAdaptorConfigurationStream(configStream);
            }
        }

        /// <summary>
        /// Init from SqlConnectionInfo instance
        /// </summary>
        /// <param name="connectionInfo">SqlConnectionInfo instance</param>
        public void InitFromSqlConnectionInfo(SqlConnectionInfo connectionInfo)
        {
            // Throws if connectionInfo is null. The cast depends on ConnectionType matching the
            // runtime type, and a mismatch throws InvalidCastException.
            if (connectionInfo.ConnectionType == DatabaseType.MySql)
            {
                var mySqlConnectionInfo = (MySqlConnectionInfo)connectionInfo;

                this.AdaptorType = DFAdaptorType.MySql;
                this.AdaptorSqlServer = null;
                this.AdaptorMySql = new MySqlAdaptor();
                this.AdaptorMySql.InitFromSqlConnectionInfo(mySqlConnectionInfo);
            }
            else if (connectionInfo.ConnectionType == DatabaseType.SqlServer)
            {
                var sqlConnectionInfo = (SqlServerConnectionInfo)connectionInfo;

                this.AdaptorType = DFAdaptorType.SqlServer;
                this.AdaptorMySql = null;
                this.AdaptorSqlServer = new SqlServerAdaptor();
                this.AdaptorSqlServer.InitFromSqlConnectionInfo(sqlConnectionInfo);
            }
        }

        /// <summary>
        /// Returns legacy adaptor config stream
        /// </summary>
        /// <param name="environmentId">Environment ID</param>
        /// <returns>SQL connection info</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "environmentId")]
        public string GetLegacyAdaptorConfigurationStream(Guid environmentId)
        {
            string legacyAdaptorConfigStream = string.Empty;

            // An AdaptorType that is neither value returns an empty string.
            if (this.AdaptorType == DFAdaptorType.MySql)
            {
                legacyAdaptorConfigStream = this.AdaptorMySql.GetLegacyAdaptorConfigurationStream();
            }
            else if (this.AdaptorType == DFAdaptorType.SqlServer)
            {
                // The SQL Server database is identified by the environment id, not by the Database
                // name alone.
                legacyAdaptorConfigStream = this.AdaptorSqlServer.GetLegacyAdaptorConfigurationStream(GuidToString(environmentId));
            }

            return legacyAdaptorConfigStream;
        }

        /// <summary>
        /// Returns correct SqlConnectionInfo instance
        /// </summary>
        /// <returns>SQL connection info</returns>
        public SqlConnectionInfo ToSqlConnectionInfo()
        {
            if (this.AdaptorType == DFAdaptorType.MySql)
            {
                return this.AdaptorMySql.ToSqlConnectionInfo();
            }
            else if (this.AdaptorType == DFAdaptorType.SqlServer)
            {
                return this.AdaptorSqlServer.ToSqlConnectionInfo();
            }

            // Callers must handle null for an unknown adaptor type.
            return null;
        }

        /// <summary>
        /// Sets MySQL adaptor iformation and uses default configuration for all settings other then database name
        /// </summary>
        /// <param name="database">MySQL database name</param>
        public void SetAdaptorMySql(string database)
        {
            this.AdaptorType = DFAdaptorType.MySql;
            this.AdaptorMySql = DFAdaptor.GetDefaultMySqlAdaptor();
            this.AdaptorMySql.Database = database;
            // Clears the other adaptor, so only the MySQL one stays set.
            this.AdaptorSqlServer = null;
        }

        /// <summary>
        /// Sets SQL Server adaptor iformation
        /// </summary>
        /// <param name="server">SQL Server server name</param>
        /// <param name="database">SQL Server Database name</param>
        /// <param name="isWindowsAuthentication">Is windows authentication</param>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        public void SetAdaptorSqlServer(string server, string database, bool isWindowsAuthentication, string username, string password)
        {
            this.AdaptorType = DFAdaptorType.SqlServer;
            this.AdaptorMySql = null;
            // Encryption is always reset to false here.
            this.AdaptorSqlServer = new SqlServerAdaptor
            {
                Server = server,
                Database = database,
                Username = username,
                Password = password,
                IsWindowsAuthentication = isWindowsAuthentication,
                Encryption = false
            };

            // Credentials that are passed in are dropped when Windows authentication is chosen.
            if (isWindowsAuthentication)
            {
                this.AdaptorSqlServer.Username = string.Empty;
                this.AdaptorSqlServer.Password = string.Empty;
            }
        }
    }
}
