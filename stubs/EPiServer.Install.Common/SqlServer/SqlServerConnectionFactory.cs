// Stand-in for the installer framework's SqlServerConnectionFactory: a SQL Server connection
// (System.Data.SqlClient) built from its properties.
using System.Data;
using System.Data.SqlClient;
using EPiServer.Install.Common.SubCommands;
using EPiServer.Install.Database;

namespace EPiServer.Install.SqlServer
{
    public class SqlServerConnectionFactory : DatabaseConnectionFactory
    {
        public SqlServerConnectionFactory()
        {
            ConnectionTimeout = 15;
        }

        public SqlServerConnectionFactory(InstallationManager installationManager)
            : base(installationManager)
        {
            ConnectionTimeout = 15;
        }

        public string ServerName { get; set; }

        public int ServerPort { get; set; }

        public string SQLServerLoginName { get; set; }

        public string SQLServerLoginPassword { get; set; }

        public bool UseWindowsAuthentication { get; set; }

        public string DatabaseName { get; set; }

        /// <summary>Seconds to wait for the server.</summary>
        public int ConnectionTimeout { get; set; }

        public string ConnectionString
        {
            get
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = ServerPort > 0 ? ServerName + "," + ServerPort : ServerName;
                if (!string.IsNullOrEmpty(DatabaseName))
                    builder.InitialCatalog = DatabaseName;
                builder.IntegratedSecurity = UseWindowsAuthentication;
                if (!UseWindowsAuthentication)
                {
                    builder.UserID = SQLServerLoginName ?? string.Empty;
                    builder.Password = SQLServerLoginPassword ?? string.Empty;
                }
                builder.ConnectTimeout = ConnectionTimeout;
                return builder.ConnectionString;
            }
        }

        protected override IDbConnection NewConnection()
        {
            return new SqlConnection(ConnectionString);
        }
    }
}
