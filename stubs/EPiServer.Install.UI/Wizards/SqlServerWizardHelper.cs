// Stand-in for the installer framework's SqlServerWizardHelper: the SQL Server settings a wizard
// gathers, and the discovery that asks that server.
using System.Collections.Generic;
using EPiServer.Install.Common;
using EPiServer.Install.SqlServer;

namespace EPiServer.Install.UI.Wizards
{
    [WizardSummary(TitleResourceId = "Database")]
    public class SqlServerWizardHelper
    {
        private readonly WizardBase _wizard;
        private readonly VersionedReferenceTypeValue<string> _databaseName = new VersionedReferenceTypeValue<string>();
        private readonly VersionedReferenceTypeValue<string> _productLoginName = new VersionedReferenceTypeValue<string>();

        public SqlServerWizardHelper(WizardBase wizard)
        {
            _wizard = wizard;
            DatabaseServerName = "localhost";
            DatabaseServerPort = 1433;
        }

        [WizardSummaryItem(DescriptionResourceId = "Server", CategoryResourceId = "Database")]
        public string DatabaseServerName { get; set; }
        [WizardSummaryItem(DescriptionResourceId = "Port", CategoryResourceId = "Database")]
        public int DatabaseServerPort { get; set; }
        public bool InstallerUseWindowsAuthentication { get; set; }
        [WizardSummaryItem(DescriptionResourceId = "Installer login", CategoryResourceId = "Database")]
        public string InstallerDatabaseLoginName { get; set; }
        public string InstallerDatabaseLoginPassword { get; set; }
        public bool ProductUseWindowsAuthentication { get; set; }
        [WizardSummaryItem(DescriptionResourceId = "Product password", CategoryResourceId = "Database", MaskInput = true)]
        public string ProductDatabaseLoginPassword { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "Database", CategoryResourceId = "Database")]
        public string DatabaseName
        {
            get { return _databaseName.Value; }
            set { _databaseName.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "Product login", CategoryResourceId = "Database")]
        public string ProductDatabaseLoginName
        {
            get { return _productLoginName.Value; }
            set { _productLoginName.Value = value; }
        }

        /// <summary>No server browsing here: the server name the host gave.</summary>
        public string GetDatabaseServerNameWithDetection()
        {
            return DatabaseServerName;
        }

        public SqlServerDiscovery GetSqlDiscovery(DbConnectionUserType userType)
        {
            bool installer = userType == DbConnectionUserType.Installer;
            return new SqlServerDiscovery(new SqlServerConnectionFactory
            {
                ServerName = DatabaseServerName,
                ServerPort = DatabaseServerPort,
                UseWindowsAuthentication = installer ? InstallerUseWindowsAuthentication : ProductUseWindowsAuthentication,
                SQLServerLoginName = installer ? InstallerDatabaseLoginName : ProductDatabaseLoginName,
                SQLServerLoginPassword = installer ? InstallerDatabaseLoginPassword : ProductDatabaseLoginPassword
            });
        }

        /// <summary>
        /// The database and the product login, each unique on the server; a server that does not
        /// answer has no clash.
        /// </summary>
        public List<UniqueNameEntry> UniqueNameEntries
        {
            get
            {
                SqlServerDiscovery discovery = GetSqlDiscovery(DbConnectionUserType.Installer);
                return new List<UniqueNameEntry>
                {
                    new UniqueNameEntry(_databaseName, 120, name => !Ask(() => discovery.DatabaseExists(name))),
                    new UniqueNameEntry(_productLoginName, 120, name => !Ask(() => discovery.LoginExists(name)))
                };
            }
        }
    
        private static bool Ask(System.Func<bool> question)
        {
            try
            {
                return question();
            }
            catch (System.Data.SqlClient.SqlException)
            {
                return false;
            }
        }
    }
}
