/*
 * Lets the user pick an existing web application that runs a 6.x CMS and has neither a mail core
 * of version 4.3 or later nor the StarMail core, then collects mail editor settings and optional
 * module choices. Each Add method creates a page, appends it to Pages and keeps a reference. The
 * matching Read method copies that page's values into SelectSiteWizardHelper or MailWizardHelper,
 * which the summary shows through the Site and Mail properties. Subclasses reuse these methods to
 * build longer page sequences.
 */
using System;
using System.IO;
using System.Windows.Forms;
using EPiServer.Install;
using EPiServer.Install.Common;
using EPiServer.Install.UI;
using EPiServer.Install.UI.Controls;
using EPiServer.Install.WebServer;
using EPiServer.Mail.Install.Controls;
using EPiServer.Mail.Install.Properties;

namespace EPiServer.Mail.Install.Wizards
{
    /// <summary>
    /// Wizard that lets the user select an existing site to install onto.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class SelectSiteWizard : WizardBase
    {
        /// <summary>
        /// Receives the chosen site and module actions; the summary reaches it through Site.
        /// </summary>
        private SelectSiteWizardHelper _selectSiteHelper;
        /// <summary>
        /// Receives the sender and SMTP settings from the mail editor page; the summary reaches it
        /// through Mail.
        /// </summary>
        private MailWizardHelper _mailHelper;
        private CreateMailSiteControl _siteControl;

        private ModuleSelectionControl _modulesControl;
        private EPiServerMailEditorUserControl _epiServerMailEditorUserControl;
        private SelectSiteControl _selectSiteControl;

        /// <summary>
        /// Setup wizard form on create.
        /// </summary>
        public SelectSiteWizard()
        {
            _mailHelper = new MailWizardHelper(this);

            _selectSiteHelper = new SelectSiteWizardHelper(this);
            Title = Resources.NewSiteWithoutDbWizardTitle;
       
            TypeOfWizard = WizardType.Install;

            ShowSummaryPage = true;
            SetBannerImage(Resources.wizardTitleBar);
            SetWindowTitle(string.Format(Resources.WizardFrameFormTitleFormat, GetType().Assembly.GetName().Version));

            // Subclasses may replace this height after the base constructor has run.
            Height = 500;
        }

        /// <summary>
        /// Besides adding the page, it sets CmsVersions and, for install wizards, MailVersions and
        /// the listing filter; callers that want site selection first must call it before adding
        /// other pages.
        /// </summary>
        protected SelectSiteControl AddSelectSiteControl()
        {
            // The range covers every 6.x version, since 65535 is the largest value an assembly
            // version part can take.
            CmsVersions = new VersionRange("6.0.0.0", "6.65535.65535.65535");
            _selectSiteControl = new SelectSiteControl(this);

           
            _selectSiteControl.ValidateDatabaseConnection = true;
            // The page takes its database validation setting from this wizard's
            // ValidateDatabaseConnection property.
            _selectSiteControl.ValidateDatabaseConnection = ValidateDatabaseConnection;
            _selectSiteControl.ProductName = Resources.ProductName;

            // The constructor sets Install, so this branch runs unless a subclass changes
            // TypeOfWizard first; any other type leaves the listing filter unset.
            if (TypeOfWizard == WizardType.Install)
            {
                // Any mail core version from 4.3 upward counts as already installed.
                MailVersions = new VersionRange("4.3", "65535.65535.65535.65535");
                // Example: CMS 6.1 with mail core 4.2 is listed; CMS 6.1 with mail core 5.0 is
                // hidden; any site with StarMail.Core.dll is hidden; CMS 5.2 is hidden.
                _selectSiteControl.ShouldListApplication = delegate(WebApplication app)
                {
                    // Allow selection of web applications with CMS (up to and including) 6.65535.65535.65535 installed
                    if (WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\EPiServer.dll"), CmsVersions.StartVersion, CmsVersions.EndVersion))
                    {
                        if (!(
                            (File.Exists(Path.Combine(app.PhysicalPath, @"bin\EPiServer.Mail.Core.dll")) &&
                             WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\EPiServer.Mail.Core.dll"),
                                                             MailVersions.StartVersion, MailVersions.EndVersion))
                            || File.Exists(Path.Combine(app.PhysicalPath, @"bin\StarMail.Core.dll"))))
                        {
                            return true;
                        }
                    }
                    return false;
                };                
            }
            else if (TypeOfWizard == WizardType.Upgrade)
            {
                throw new NotSupportedException("Upgrade of EPiServer Mail 4 to 5 is not supported");
            }

            Pages.Add(_selectSiteControl);
            return _selectSiteControl;
        }

        /// <summary>
        /// Requires a selected application; the CMS version is stored as text.
        /// </summary>
        protected void ReadSiteControl()
        {
            _selectSiteHelper.SiteName = _selectSiteControl.SelectedApplication.SiteName;
            _selectSiteHelper.EPiServerVersion = _selectSiteControl.SelectedApplication.EPiServerVersion.ToString();
            _selectSiteHelper.SitePath = _selectSiteControl.SelectedApplication.PhysicalPath;
        }
     
        /// <summary>
        /// The control is always kept, even when it is not added as a page, so ReadModulesControl
        /// can still call it.
        /// </summary>
        protected ModuleSelectionControl AddModulesControl()
        {
            // Modules are read from the Modules folder under the installer's runtime path.
            _modulesControl =
                new ModuleSelectionControl(Path.Combine(Runtime.Path, "Modules"));
            if (_modulesControl.HasSelectableModules)
            {
                Pages.Add(_modulesControl);
            }
            return _modulesControl;
        }

        protected void ReadModulesControl()
        {
            _selectSiteHelper.SelectedActions = _modulesControl.GetSelectedActions();
        }

        protected EPiServerMailEditorUserControl AddEPiServerMailEditorUserControl()
        {
            _epiServerMailEditorUserControl = new EPiServerMailEditorUserControl(this);
            Pages.Add(_epiServerMailEditorUserControl);
            return _epiServerMailEditorUserControl;
        }

        /// <summary>
        /// Copies every sender and SMTP setting from the mail editor page into the mail helper.
        /// </summary>
        protected void ReadEPiServerMailEditorUserControl()
        {            
            _mailHelper.DefaultFromAddress = _epiServerMailEditorUserControl.DefaultFromAddress;
            _mailHelper.DefaultFromName = _epiServerMailEditorUserControl.DefaultFromName;
            _mailHelper.MailFromAddress = _epiServerMailEditorUserControl.MailFromAddress;
            _mailHelper.SmtpAccount = _epiServerMailEditorUserControl.SmtpAccount;
            _mailHelper.SmtpPassword = _epiServerMailEditorUserControl.SmtpPassword;
            _mailHelper.SmtpServerAddress = _epiServerMailEditorUserControl.SmtpServerAddress;
            _mailHelper.SmtpServerAuthMode = _epiServerMailEditorUserControl.SmtpServerAuthMode;
            _mailHelper.SmtpServerPort = _epiServerMailEditorUserControl.SmtpServerPort;
            _mailHelper.WebSiteUrl = _epiServerMailEditorUserControl.WebSiteUrl;
        }

        [WizardSummaryExtension]
        public SelectSiteWizardHelper Site
        {
            get { return _selectSiteHelper; }
        }

        [WizardSummaryExtension]
        public MailWizardHelper Mail
        {
            get { return _mailHelper; }
        }

        /// <summary>
        /// Gets or sets whether it should be a requirement for the selected application settings to contain valid
        /// database settings.
        /// </summary>
        public bool ValidateDatabaseConnection { get; set; }


        public VersionRange MailVersions { get; set; }

        public VersionRange CmsVersions { get; set; }

        /// <summary>
        /// Page order: 0 site selection, 1 mail editor, then module selection when selectable
        /// modules exist.
        /// </summary>
        protected override void PreShow()
        {           
            AddSelectSiteControl();            
            AddEPiServerMailEditorUserControl();
            AddModulesControl();
        }      

        /// <summary>
        /// Copies the mail editor, site and module pages into their helpers for the summary and
        /// install.
        /// </summary>
        protected override void PostShow()
        {
            ReadEPiServerMailEditorUserControl();
            ReadSiteControl();
            ReadModulesControl();
        }
    }
}
