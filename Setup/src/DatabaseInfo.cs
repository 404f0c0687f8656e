/*
 * Describes one SQL Server instance and answers three questions about it: whether it is installed,
 * whether its Windows service is running, and whether the current Windows account holds the
 * dbcreator server role on it. Create takes the instance name from a registry value named after
 * the instance type. Empty gives an instance with no name, so IsInstalled is false. IsDBCreator
 * first calls IsRunning, which caches its service scan in _isRunning, and then runs a role query
 * against the master database using integrated security.
 */
using System;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Diagnostics;

namespace Setup
{
    public class DatabaseInfo
    {
        public static DatabaseInfo Create(string registryPath, string instanceType, bool isx64)
        {
            return new DatabaseInfo( 
                SystemInfo.TryGetRegistryValue<string>(registryPath, instanceType, ""),
                instanceType, isx64);
        }

        public static DatabaseInfo Empty
        {
            get
            {
                return new DatabaseInfo(string.Empty, string.Empty, null);
            }
        }

        /// <summary>
        /// Caches the IsRunning result. It stays null until a service scan has run, and it is never
        /// reset, so later changes to InstanceType or the service state are not seen.
        /// </summary>
        private bool? _isRunning;

        /// <param name="instanceName">Name or file path to instance</param>
        public DatabaseInfo(string instanceName, string instanceType, bool? isx64)
        {
            this.InstanceType = instanceType;
            this.InstanceName = instanceName;
            this.IsX64 = isx64;
        }

        public bool? IsX64 { get; set; }
        public string SqlExpressInstanceType { get; set; }

        /// <summary>
        /// Display name for SQL Server instance
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// Type name of SQL Server instance, ex: MSSQLSERVER, SQLEXPRESS
        /// </summary>
        public string InstanceType { get; set; }

        public bool IsInstalled
        {
            get
            {
                return !string.IsNullOrEmpty(this.InstanceName);
            }

        }

        public bool IsRunning()
        {
            if(_isRunning.HasValue)
            {
                return _isRunning.Value;
            }

            // Returns without caching, so a later call made after both values are set still scans
            // the services.
            if(string.IsNullOrEmpty(InstanceType) || string.IsNullOrEmpty(InstanceName))
            {
                return false;
            }

            // Starts as false so that finding no matching service means not running. Either the
            // bare service name (a default instance such as MSSQLSERVER) or "MSSQL$" plus the type
            // (for example MSSQL$SQLEXPRESS) counts as a match, and the last match found wins.
            _isRunning = false;
            foreach (ServiceController sc in ServiceController.GetServices())
            {
                if (sc.ServiceName == InstanceType || sc.ServiceName == "MSSQL$" + InstanceType)
                {
                    _isRunning = sc.Status == ServiceControllerStatus.Running;
                }
            }

            return _isRunning.Value;
        }

        public bool IsDBCreator()
        {
            if(!IsRunning())
            {
                return false;
            }

            try
            {
                using (var connection = new SqlConnection(GetConnectionString()))
                using (var command = new SqlCommand("SELECT is_srvrolemember('dbcreator')", connection))
                {
                    Trace.WriteLine("Connecting to: " + connection.ConnectionString);
                    connection.Open();
                    var value = command.ExecuteScalar();
                    Trace.WriteLine("SELECT is_srvrolemember('dbcreator') result: " + value);
                    // is_srvrolemember gives 1 or 0, which Convert.ToBoolean turns into true or
                    // false. A NULL result comes back as DBNull, which makes Convert throw, and
                    // the catch below then reports false.
                    return Convert.ToBoolean(value);
                }
            }
            catch (Exception ex)
            {
                // Any connection failure, including the 10-second timeout set in
                // GetConnectionString, is traced and treated as not a dbcreator.
                Trace.WriteLine(InstanceName + " IsDBCreator:" + ex);
                return false;
            }

        }

        private string GetConnectionString()
        {
            // The server name is built from InstanceType, not InstanceName. For example,
            // "mssqlserver" matches case-insensitively and gives "(local)", while "SQLEXPRESS"
            // gives "(local)\SQLEXPRESS".
            var isDefaultSqlInstance = "MSSQLSERVER"
                            .Equals(InstanceType, StringComparison.OrdinalIgnoreCase);

            var server = isDefaultSqlInstance
                      ? "(local)"
                      : @"(local)\" + InstanceType;

            return string.Format(@"server={0};database=master;Integrated Security=true;Connection Timeout=10", server);
        }

        public override string ToString()
        {
            return InstanceName;
        }
    }
}
