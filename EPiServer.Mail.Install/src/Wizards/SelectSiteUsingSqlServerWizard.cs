/*
 * Extends the existing-site wizard with a SQL Server database page and a mail administrator page,
 * so the mail product goes onto a chosen web application with its own database settings. PreShow
 * adds, in order, site selection, server settings, admin user, mail editor settings and, when
 * there are selectable modules, module selection. OnStepChanging carries the chosen site into
 * later pages. It locks the product login and database for sites with a recent Common Framework
 * and loads that site's connection string. It skips the admin page when the Common Framework is
 * already in the database, ticks the Community integration module by the site's Community version,
 * and shows an SMTP notice. PostShow reads every page back into the site, mail and database
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Management.Automation.Runspaces;
using EPiServer.Install.Common;
using EPiServer.Install.SqlServer;
using EPiServer.Install.UI;
using EPiServer.Install.UI.Controls;
using EPiServer.Install.UI.Wizards;
using EPiServer.Install;
using EPiServer.Install.WebServer;
using EPiServer.Mail.Install.Controls;
using EPiServer.Mail.Install.Properties;

namespace EPiServer.Mail.Install.Wizards
{
    /// <summary>
    /// Wizard that allows login credentials to be entered by the user.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]    
    public class SelectSiteUsingSqlServerWizard : SelectSiteWizard
    {
        /// <summary>
        /// Owns the connection settings that the server page starts from and that PostShow writes
        /// back; the summary reaches it through Database.
        /// </summary>
        private SqlServerWizardHelper _sqlHelper;

        private SqlServerMailControl _sqlServerControl;
        private DatabaseUserControl _dbUserControl;
        /// <summary>
        /// Assigned in PreShow from the base helper, which also keeps its own reference;
        /// ReadEPiServerMailEditorUserControl reads that one.
        /// </summary>
        private EPiServerMailEditorUserControl _epiServerMailEditorUserControl;
        /// <summary>
        /// The site selection page returned by AddSelectSiteControl; OnStepChanging uses its
        /// selected application's physical path to find assemblies and settings.
        /// </summary>
        private SelectSiteControl _selectSiteControl;
        
        private VersionedReferenceTypeValue<string> _adminUserName = new VersionedReferenceTypeValue<string>();
        /// <summary>
        /// Set when moving from the server page to the admin page and reused when stepping back
        /// onto the admin page.
        /// </summary>
        private bool _skipCommonFrameworkUserStep;
        protected Version _minimumCommunityVersionForIntegration = new Version(4, 0, 0, 0);

        /// <summary>
        /// The base constructor runs first and sets the banner, the window title and a height of
        /// 500; this constructor then replaces the title and sets the height to 680.
        /// </summary>
        public SelectSiteUsingSqlServerWizard()
        {
            _sqlHelper = new SqlServerWizardHelper(this);
            // The product login starts with SQL Server authentication rather than Windows
            // authentication.
            _sqlHelper.ProductUseWindowsAuthentication = false;
            Title = Resources.NewSiteWithSqlServerWizardTitle;
           
            TypeOfWizard = WizardType.Install;

            ShowSummaryPage = true;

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
                // Logins are looked up through the product connection, not the installer's.
                SqlServerDiscovery discovery = _sqlHelper.GetSqlDiscovery(DbConnectionUserType.Product);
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
            get { return _sqlHelper; }
        }

        [WizardSummaryItem(DescriptionResourceId = "AdminLoginName", CategoryResourceId = "MailAdmin")]
        public string AdminUserName
        {
            // Seed replacement runs on every read with the same 120-character cap that is passed
            // to AppendUniqueNameEntry.
            get { return ReplaceSeedName(_adminUserName.Value, 120); }
            set { _adminUserName.Value = value; }
        }

        /// <summary>
        /// Masked on the summary page; stays null until PostShow copies it from the admin page.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "AdminLoginPassword", CategoryResourceId = "MailAdmin", MaskInput = true)]
        public string AdminPassword { get; set; }

        /// <summary>
        /// Page indices follow PreShow: 0 site, 1 server, 2 admin, 3 mail editor. Example: Next
        /// from site selection gives 0→1 and prepares the server page; Next from the server page
        /// gives 1→2 and decides whether to skip the admin page; Back from the editor page gives
        /// 3→2 and reuses that decision.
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
                // Default selection to CommonFramework if selected site already is configured for CommonFramework
                if(_sqlServerControl!=null)
                {
                    _sqlServerControl.LockProductLoginAndDatabase = Utilities.GetAssemblyVersion(
                        Path.Combine(_selectSiteControl.SelectedApplication.PhysicalPath,
                                     @"bin\EPiServer.Common.Framework.dll")) >= new Version(2, 3, 0, 0);
                }

                // Prefills the server page from the Common Framework connection string found in
                // the selected site's settings.
                _sqlServerControl.LoadConnectionString(
                    Utilities.GetCommonFrameworkConnectionStringFromApplication(
                        _selectSiteControl.SelectedApplication.PhysicalPath, null));
            }
            else if (currentStepIndex == 1 && nextStepIndex == 2)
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
                // page.
                _skipCommonFrameworkUserStep = Utilities.EPiServerCommonFrameworkInstalled(factory,false);
                skipNextStep = _skipCommonFrameworkUserStep;
            }
            else if (currentStepIndex == 3 && nextStepIndex == 2)
            {
                skipNextStep = _skipCommonFrameworkUserStep;
            }

            // Check or uncheck the integration with Community package.
            if (nextStep is ModuleSelectionControl)
            {
                IList<ModuleFeatureSelectionControl> controls = FindModuleFeatureSelectionControls(nextStep);
                foreach (ModuleFeatureSelectionControl control in controls)
                {
                    // Only the package with this ID is changed; every other module keeps its
                    // selection.
                    if (control.Action.Package.ID == "MailCommunitySource")
                    {
                        string filePath = Path.Combine(_selectSiteControl.SelectedApplication.PhysicalPath, @"bin\EPiServer.Community.dll");
                        // Without EPiServer.Community.dll in the site's bin folder, the
                        // integration module is unticked.
                        if (File.Exists(filePath))
                        {
                            Version version = AssemblyName.GetAssemblyName(filePath).Version;                            
                            control.ActionSelected = version >= _minimumCommunityVersionForIntegration;
                        }
                        else
                        {
                            control.ActionSelected = false;
                        }
                    }
                }
            }

            // Display a message box with information regarding SMTP settings when navigating to the EPiServerMailEditorUserControl
            if (nextStep is EPiServerMailEditorUserControl)
            {
                // Shown each time navigation is about to land on the mail editor page, before it
                // appears.
                MessageBox.Show(Resources.SMTPInformationPopupText, Resources.SMTPInformationPopupTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Depth-first search of the control tree; a matching control's own children are not
        /// searched, and an empty list is returned when nothing matches.
        /// </summary>
        protected IList<ModuleFeatureSelectionControl> FindModuleFeatureSelectionControls(Control control)
        {
            IList<ModuleFeatureSelectionControl> list = new List<ModuleFeatureSelectionControl>();
            
            foreach (Control childctrl in control.Controls)
            {
                if (childctrl is ModuleFeatureSelectionControl)
                {
                    list.Add((ModuleFeatureSelectionControl)childctrl);
                }
                else
                {
                    IList<ModuleFeatureSelectionControl> childcontrols = FindModuleFeatureSelectionControls(childctrl);
                    foreach (ModuleFeatureSelectionControl childcontrol in childcontrols)
                    {
                        list.Add(childcontrol);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Does not call the base PreShow; it builds its own page order with the base helpers, and
        /// OnStepChanging's indices depend on this order.
        /// </summary>
        protected override void PreShow()
        {
            // Also sets CmsVersions, MailVersions and the filter that decides which web
            // applications are listed.
            _selectSiteControl = AddSelectSiteControl();
            _sqlServerControl = new SqlServerMailControl(this);
            _sqlServerControl.AllowSelectExistingDatabase = true;
            _sqlServerControl.AllowSelectExistingLoginForProduct = true;
            _sqlServerControl.AllowUseWindowsAuthenticationForProduct = true;
            _sqlServerControl.SQLServerName = _sqlHelper.GetDatabaseServerNameWithDetection();
            _sqlServerControl.SQLServerPort = _sqlHelper.DatabaseServerPort;
            _sqlServerControl.InstallerUseWindowsAuthentication = _sqlHelper.InstallerUseWindowsAuthentication;
            _sqlServerControl.InstallerLoginName = _sqlHelper.InstallerDatabaseLoginName;
            _sqlServerControl.InstallerLoginPassword = _sqlHelper.InstallerDatabaseLoginPassword;
            _sqlServerControl.ProductUseWindowsAuthentication = _sqlHelper.ProductUseWindowsAuthentication;
            _sqlServerControl.ProductLoginPassword = _sqlHelper.ProductDatabaseLoginPassword;
            _sqlServerControl.ProductName = Resources.ProductName;
            Pages.Add(_sqlServerControl);
         

            // Admin User
            _dbUserControl = new DatabaseUserControl(this);
            _dbUserControl.DisplayInstructions = Resources.AddMailAdminUser;
            _dbUserControl.UserInformation = Resources.UserInformation;
            _dbUserControl.DatabaseUserName = AdminUserName;
            _dbUserControl.DatabaseUserPassword = AdminPassword;
            Pages.Add(_dbUserControl);          

            // Adds the mail editor page as index 3, after the admin page.
            _epiServerMailEditorUserControl = AddEPiServerMailEditorUserControl();           

            // The module page is added last, and only when selectable modules exist.
            AddModulesControl();
           
            // Runs after both the server and admin controls exist, because it writes into each of
            // them.
            SetVariableValues();
        }

        /// <summary>
        /// ReadSiteControl needs a selected application; the remaining calls copy the editor,
        /// server, admin and module pages into the helpers and the administrator properties.
        /// </summary>
        protected override void PostShow()
        {
            ReadSiteControl();
            ReadEPiServerMailEditorUserControl();
            _sqlHelper.DatabaseServerName = _sqlServerControl.SQLServerName;
            _sqlHelper.DatabaseServerPort = _sqlServerControl.SQLServerPort;
            _sqlHelper.DatabaseName = _sqlServerControl.DatabaseName;
            _sqlHelper.InstallerUseWindowsAuthentication = _sqlServerControl.InstallerUseWindowsAuthentication;
            _sqlHelper.InstallerDatabaseLoginName = _sqlServerControl.InstallerLoginName;
            _sqlHelper.InstallerDatabaseLoginPassword = _sqlServerControl.InstallerLoginPassword;
            _sqlHelper.ProductUseWindowsAuthentication = _sqlServerControl.ProductUseWindowsAuthentication;
            _sqlHelper.ProductDatabaseLoginName = _sqlServerControl.ProductLoginName;
            _sqlHelper.ProductDatabaseLoginPassword = _sqlServerControl.ProductLoginPassword;
            AdminUserName = _dbUserControl.DatabaseUserName;
            AdminPassword = _dbUserControl.DatabaseUserPassword;
            ReadModulesControl();
        }

        protected override void SeedNameUpdated(string newSeedName)
        {
            // The base call runs first so that the names SetVariableValues reads reflect the new
            // seed.
            base.SeedNameUpdated(newSeedName);

            // The controls are created only in PreShow; before that Pages is empty and the fields
            // are unset.
            if (Pages.Count > 0)
            {
                SetVariableValues();
            }
        }

        protected void SetVariableValues()
        {
            // Copies the helper's database and product login names into the server page.
            _sqlServerControl.DatabaseName = _sqlHelper.DatabaseName;
            _sqlServerControl.ProductLoginName = _sqlHelper.ProductDatabaseLoginName;
            // The seed-expanded name goes to the page; the stored name keeps the seed, so later
            // seed changes apply.
            _dbUserControl.DatabaseUserName = AdminUserName;
        }

        protected override void MakeValuesUnique()
        {
            // Merges the helper's entries with the administrator entry so a single MakeNamesUnique
            // pass covers all of them.
            List<UniqueNameEntry> allEntries = _sqlHelper.UniqueNameEntries;
            allEntries.AddRange(UniqueNameEntries);
            UniqueNaming.MakeNamesUnique(allEntries);
        }

    }
}
