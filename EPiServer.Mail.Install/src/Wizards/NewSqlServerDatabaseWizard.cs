/*
 * Collects, over two pages, the SQL Server connection for the mail product's database and the name
 * and password of a mail administrator login, then holds them for the summary and install steps.
 * PreShow builds the server page from the helper's current values and the admin page from the
 * wizard's own properties. PostShow copies what the user entered back into the helper and those
 * properties. Leaving the server page checks whether the Common Framework is already installed in
 * the chosen database; if it is, the admin page is skipped going forwards and backwards. Seed name
 * changes and uniqueness passes rewrite derived names once pages exist.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation.Runspaces;
using System.Resources;
using System.Windows.Forms;
using EPiServer.Install.Common;
using EPiServer.Install.MetaData;
using EPiServer.Install.SqlServer;
using EPiServer.Install.UI;
using EPiServer.Install.UI.Wizards;
using EPiServer.Install;
using EPiServer.Mail.Install.Controls;
using EPiServer.Mail.Install.Properties;
using MailResources = EPiServer.Mail.Install.Properties.Resources;

namespace EPiServer.Mail.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSqlServerDatabaseWizard : WizardBase
    {
        /// <summary>
        /// Created lazily by the Resources property on first read.
        /// </summary>
        private ResourceManager _resources;
        /// <summary>
        /// Owns the connection settings that both pages start from and that PostShow writes back;
        /// the summary reaches it through Database.
        /// </summary>
        private SqlServerWizardHelper _helper;

        private SqlServerMailControl _sqlServerControl;
        private DatabaseUserControl _dbUserControl;
        /// <summary>
        /// Holds the administrator name as stored, before seed replacement; UniqueNameEntries
        /// registers it so a uniqueness pass can rewrite it.
        /// </summary>
        private VersionedReferenceTypeValue<string> _adminUserName = new VersionedReferenceTypeValue<string>();
        /// <summary>
        /// Set when moving from the server page to the admin page and reused when stepping back
        /// onto the admin page, so both directions skip it the same way.
        /// </summary>
        private bool _skipDbUserStep;

        public NewSqlServerDatabaseWizard()
        {
            _helper = new SqlServerWizardHelper(this);
            // Starts with Windows authentication for the product login; PreShow passes it to the page.
            _helper.ProductUseWindowsAuthentication = true;
            Title = MailResources.NewSqlServerDatabaseWizardTitle;
            TypeOfWizard = WizardType.Install;
            ShowSummaryPage = true;
            SetBannerImage(MailResources.wizardTitleBar);
            // The window title carries the installer assembly's version, placed through a resource
            // format string.
            SetWindowTitle(string.Format(MailResources.WizardFrameFormTitleFormat, GetType().Assembly.GetName().Version));
            Height = 680;
        }

        /// <summary>
        /// Builds a new list and a new discovery object on each read; MakeValuesUnique appends this
        /// list to the helper's entries.
        /// </summary>
        protected List<UniqueNameEntry> UniqueNameEntries
        {
            get
            {
                List<UniqueNameEntry> listEntries = new List<UniqueNameEntry>();
                SqlServerDiscovery discovery = _helper.GetSqlDiscovery(DbConnectionUserType.Installer);
                // Treats a name as unique when no SQL Server login of that name exists. It checks
                // through the installer's connection, because the product login may not exist yet.
                IsUniqueNameDelegate isUniqueName = delegate(string name)
                                                                    {
                                                                        try
                                                                        {
                                                                            return !discovery.LoginExists(name);
                                                                        }
                                                                        catch (System.Data.SqlClient.SqlException)
                                                                        {
                                                                            // If SQL Server is not accessible, just assume there were no name clash
                                                                            return true;
                                                                        }
                                                                    };

                // User names are limited to 128 characters in SQL Server
                AppendUniqueNameEntry(listEntries, _adminUserName, 120, isUniqueName, true);

                return listEntries;
            }
        }

        [WizardSummaryExtension]
        public SqlServerWizardHelper Database
        {
            get { return _helper; }
        }

        [WizardSummaryItem(DescriptionResourceId = "AdminLoginName", CategoryResourceId = "MailAdmin")]
        public string AdminUserName
        {
            // Seed replacement runs on every read with the same 120-character cap that is passed
            // to AppendUniqueNameEntry, so the shown name and the checked name share one limit.
            get { return ReplaceSeedName(_adminUserName.Value, 120); }
            // Stores the value as given; replacement happens only in the getter.
            set { _adminUserName.Value = value; }
        }

        /// <summary>
        /// Masked on the summary page; stays null until PostShow copies it from the admin page.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "AdminLoginPassword", CategoryResourceId = "MailAdmin", MaskInput = true)]
        public string AdminPassword { get; set; }

        public ResourceManager Resources
        {
            get
            {
                // Lazy creation: the ResourceManager is built on the first read and the same
                // instance is returned afterwards.
                if (_resources == null)
                {
                    _resources = new ResourceManager(typeof(MailResources));
                }

                return _resources;
            }
        }

        /// <summary>
        /// Adds the server page first (index 0) and the admin page second (index 1); OnStepChanging
        /// compares against these indices.
        /// </summary>
        protected override void PreShow()
        {
            // sqlserver database settings page
            _sqlServerControl = new SqlServerMailControl(this);
            _sqlServerControl.AllowSelectExistingDatabase = true;
            _sqlServerControl.AllowSelectExistingLoginForProduct = true;
            _sqlServerControl.AllowUseWindowsAuthenticationForProduct = true;
            // The server name comes from the helper's detection call rather than from a stored
            // value.
            _sqlServerControl.SQLServerName = _helper.GetDatabaseServerNameWithDetection();
            _sqlServerControl.SQLServerPort = _helper.DatabaseServerPort;
            _sqlServerControl.InstallerUseWindowsAuthentication = _helper.InstallerUseWindowsAuthentication;
            _sqlServerControl.InstallerLoginName = _helper.InstallerDatabaseLoginName;
            _sqlServerControl.InstallerLoginPassword = _helper.InstallerDatabaseLoginPassword;
            _sqlServerControl.ProductUseWindowsAuthentication = _helper.ProductUseWindowsAuthentication;
            // The product login name is not set here; SetVariableValues fills it, together with
            // the database name, from the helper.
            _sqlServerControl.ProductLoginPassword = _helper.ProductDatabaseLoginPassword;
            _sqlServerControl.ProductName = MailResources.ProductName;
            Pages.Add(_sqlServerControl);

            // Mail Admin User
            _dbUserControl = new DatabaseUserControl(this);
            _dbUserControl.DisplayInstructions = MailResources.AddMailAdminUser;
            _dbUserControl.UserInformation = MailResources.UserInformation;
            // Starts the admin page with the seed-replaced administrator name, which is empty or
            // null unless a value was set earlier.
            _dbUserControl.DatabaseUserName = AdminUserName;
            _dbUserControl.DatabaseUserPassword = AdminPassword;
            Pages.Add(_dbUserControl);

            // Must run after both controls exist, because it writes into each of them.
            SetVariableValues();
        }

        /// <summary>
        /// Example: Next on the server page arrives with current 0 and next 1, so the Common
        /// Framework check runs; Back from index 2 arrives with current 2 and next 1, so the
        /// earlier result is reused; any other move leaves skipNextStep as passed in.
        /// </summary>
        public override void OnStepChanging(
            UserControl currentStep,
            int currentStepIndex,
            UserControl nextStep,
            int nextStepIndex,
            ref bool skipNextStep)
        {
            if (currentStepIndex == 0 && nextStepIndex == 1)
            {
                // Test to see if commonframework database installed and configured
                SqlServerConnectionFactory factory = new SqlServerConnectionFactory();
                factory.ServerName = _sqlServerControl.SQLServerName;
                factory.ServerPort = _sqlServerControl.SQLServerPort;
                factory.SQLServerLoginName = _sqlServerControl.InstallerLoginName;
                factory.SQLServerLoginPassword = _sqlServerControl.InstallerLoginPassword;
                factory.UseWindowsAuthentication = _sqlServerControl.InstallerUseWindowsAuthentication;
                factory.DatabaseName = _sqlServerControl.DatabaseName;

                // If this returns true, skipNextStep is true and the wizard jumps past the admin
                // page; false shows it.
                _skipDbUserStep = Utilities.EPiServerCommonFrameworkInstalled(factory, false);
                skipNextStep = _skipDbUserStep;
            }
            else if (currentStepIndex == 2 && nextStepIndex == 1)
            {
                skipNextStep = _skipDbUserStep;
            }
        }

        /// <summary>
        /// Copies every value from the pages into the helper and the administrator properties,
        /// which the summary and install read. A skipped admin page still gives up whatever name
        /// and password it held.
        /// </summary>
        protected override void PostShow()
        {
            _helper.DatabaseServerName = _sqlServerControl.SQLServerName;
            _helper.DatabaseServerPort = _sqlServerControl.SQLServerPort;
            _helper.DatabaseName = _sqlServerControl.DatabaseName;
            _helper.InstallerUseWindowsAuthentication = _sqlServerControl.InstallerUseWindowsAuthentication;
            _helper.InstallerDatabaseLoginName = _sqlServerControl.InstallerLoginName;
            _helper.InstallerDatabaseLoginPassword = _sqlServerControl.InstallerLoginPassword;
            _helper.ProductUseWindowsAuthentication = _sqlServerControl.ProductUseWindowsAuthentication;
            _helper.ProductDatabaseLoginName = _sqlServerControl.ProductLoginName;
            _helper.ProductDatabaseLoginPassword = _sqlServerControl.ProductLoginPassword;
            AdminUserName = _dbUserControl.DatabaseUserName;
            AdminPassword = _dbUserControl.DatabaseUserPassword;
        }

        protected override void SeedNameUpdated(string newSeedName)
        {
            // The base call runs first so that the names SetVariableValues reads reflect the new
            // seed.
            base.SeedNameUpdated(newSeedName);

            // The controls are created only in PreShow; before that Pages is empty and
            // SetVariableValues would reach unset fields.
            if (Pages.Count > 0)
            {
                SetVariableValues();
            }
        }

        /// <summary>
        /// Pushes names derived from the seed into the pages, the administrator name included;
        /// the stored name keeps the seed, so later seed changes apply.
        /// </summary>
        protected virtual void SetVariableValues()
        {
            // Copies names from the helper into the pages; the admin page gets the name through
            // AdminUserName, which applies seed replacement.
            _sqlServerControl.DatabaseName = _helper.DatabaseName;
            _sqlServerControl.ProductLoginName = _helper.ProductDatabaseLoginName;
            _dbUserControl.DatabaseUserName = AdminUserName;
        }

        protected override void MakeValuesUnique()
        {
            // Merges the helper's entries with the administrator entry so a single MakeNamesUnique
            // pass covers all of them.
            List<UniqueNameEntry> allEntries = _helper.UniqueNameEntries;
            allEntries.AddRange(UniqueNameEntries);
            UniqueNaming.MakeNamesUnique(allEntries);
        }
    }
}
