// Stand-in for the outside processing library: database connection settings and defaults.
using System.Data.Common;
using System.Data.SqlClient;

namespace NationalInstruments.TDM.Processing.Common.Configuration
{
    public enum DatabaseType
    {
        MySql,
        SqlServer
    }

    /// <summary>
    /// Connection settings of one database. ConnectionType is written to JSON as a number, so that
    /// readers can pick the concrete class.
    /// </summary>
    public abstract class SqlConnectionInfo
    {
        protected SqlConnectionInfo()
        {
            Database = string.Empty;
        }

        public abstract DatabaseType ConnectionType { get; }

        public string Database { get; set; }

        public abstract string GetConnectionString();
    }

    /// <summary>
    /// A MySQL server reached over a named pipe.
    /// </summary>
    public class MySqlConnectionInfo : SqlConnectionInfo
    {
        public MySqlConnectionInfo()
        {
            UserId = string.Empty;
            Password = string.Empty;
            PipeName = string.Empty;
        }

        public override DatabaseType ConnectionType
        {
            get { return DatabaseType.MySql; }
        }

        public string UserId { get; set; }

        public string Password { get; set; }

        public string PipeName { get; set; }

        public override string GetConnectionString()
        {
            var builder = new DbConnectionStringBuilder();
            builder["Server"] = ".";
            builder["Protocol"] = "pipe";
            builder["PipeName"] = PipeName;
            builder["Database"] = Database;
            builder["Uid"] = UserId;
            builder["Pwd"] = Password;
            return builder.ConnectionString;
        }
    }

    /// <summary>
    /// A SQL Server database, with Windows or SQL authentication.
    /// </summary>
    public class SqlServerConnectionInfo : SqlConnectionInfo
    {
        public SqlServerConnectionInfo()
        {
            Server = string.Empty;
            Username = string.Empty;
            Password = string.Empty;
            IsWindowsAuthentication = true;
        }

        public override DatabaseType ConnectionType
        {
            get { return DatabaseType.SqlServer; }
        }

        public string Server { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool IsWindowsAuthentication { get; set; }

        public bool Encryption { get; set; }

        public override string GetConnectionString()
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = Server,
                InitialCatalog = Database,
                IntegratedSecurity = IsWindowsAuthentication,
                Encrypt = Encryption
            };
            if (!IsWindowsAuthentication)
            {
                builder.UserID = Username;
                builder.Password = Password;
            }
            return builder.ConnectionString;
        }
    }

    /// <summary>
    /// The default database account and pipe of a server instance.
    /// </summary>
    public static class Constants
    {
        public const string TDMServerDatabaseUserId = "tdmserver";
        public const string TDMServerDatabasePassword = "tdm-database";
        public const string TDMServerDatabasePipeName = "TDMServerDatabase";
    }
}
