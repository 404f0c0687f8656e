// Stand-in for the installer framework's SqlServerDiscovery: asks a SQL Server whether a login or
// a database exists, through a connection of the given factory.
using System.Data;

namespace EPiServer.Install.SqlServer
{
    public class SqlServerDiscovery
    {
        private readonly SqlServerConnectionFactory _factory;

        public SqlServerDiscovery(SqlServerConnectionFactory factory)
        {
            _factory = factory;
        }

        public bool LoginExists(string name)
        {
            return Exists("SELECT COUNT(*) FROM sys.server_principals WHERE name = @name", name);
        }

        public bool DatabaseExists(string name)
        {
            return Exists("SELECT COUNT(*) FROM sys.databases WHERE name = @name", name);
        }

        private bool Exists(string sql, string name)
        {
            using (IDbConnection connection = _factory.CreateConnection())
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@name";
                parameter.Value = name ?? string.Empty;
                command.Parameters.Add(parameter);
                return System.Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }
    }

    /// <summary>Whose login a connection uses: the installer's or the installed product's.</summary>
    public enum DbConnectionUserType
    {
        Installer,
        Product
    }
}
