using System;
using System.Data.SqlClient;
using System.Management.Automation;
using EPiServer.Install.Common.Cmdlets;
using EPiServer.Install.SqlServer;

namespace EPiServer.Mail.Install.Cmdlets
{
    /// <summary>
    /// Base for cmdlets that read a schema version from the database. Subclasses supply
    /// VersionKeyName and OldVersionKeyName in their constructors. It has no Cmdlet attribute, so
    /// it is not a command on its own.
    /// </summary>
    public class GetDbVersionCmdlet : InstallationCmdlet
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected internal GetDbVersionCmdlet()
        {
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Set database server name
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string SqlServerName { get; set; }

        /// <summary>
        /// Set database server port
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public int SqlServerPort { get; set; }

        /// <summary>
        /// Specifies sql login name.
        /// If both LoginName and password are empty, Windows authentication is used
        /// to connect to the database.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string LoginName { get; set; }

        /// <summary>
        /// Specifies sql login password.
        /// If both LoginName and password are empty, Windows authentication is used
        /// to connect to the database.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string LoginPassword { get; set; }

        /// <summary>
        /// Database name.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string DatabaseName { get; set; }

        #endregion

        #region Protected/internal properties and fields

        /// <summary>
        /// Gets or sets the name of the version key name field in episerverconfig table
        /// </summary>
        protected internal string VersionKeyName { get; set; }

        /// <summary>
        /// Gets or sets the name of the version key name field in the old episerverconfig
        /// table used before rebranding.
        /// </summary>
        protected internal string OldVersionKeyName { get; set; }

        #endregion

        #region Protected/internal methods

        /// <summary>
        /// Gets the sql server connection factory.
        /// </summary>
        /// <returns></returns>
        protected SqlServerConnectionFactory GetSqlConnectionFactory()
        {
            // Windows authentication is used only when both the login name and the password are
            // null or empty. If either one is given, SQL authentication is used with both values
            // as supplied, so a name with an empty password still means a SQL login.
            return new SqlServerConnectionFactory(InstallationManager)
                       {
                           ServerName = SqlServerName,
                           ServerPort = SqlServerPort,
                           SQLServerLoginName = LoginName,
                           SQLServerLoginPassword = LoginPassword,
                           UseWindowsAuthentication = String.IsNullOrEmpty(LoginName) && String.IsNullOrEmpty(LoginPassword),
                           DatabaseName = DatabaseName
                       };
        }

        /// <summary>
        /// Performs execution of the command.
        /// </summary>
        protected override void ProcessRecord()
        {
            SqlServerConnectionFactory connectionFactory = GetSqlConnectionFactory();

            // Both the current and the pre-rebranding key names are passed, so a database still
            // keyed under the old name can be read. The result is written unchanged;
            // GetCommonDbVersionCmdlet overrides this to adjust it.
            WriteObject(Utilities.GetDbVersion(connectionFactory, VersionKeyName, OldVersionKeyName));
        }

        #endregion
    }
}
