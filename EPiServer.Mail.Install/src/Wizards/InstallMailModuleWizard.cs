/*
 * Wizard for installing a module into an existing Mail site. PreShow adds a site selection page
 * that lists only applications whose Mail core assembly is 4.4 or a later 4.x and whose Community
 * assembly is 3.2 or a later 3.x. PostShow copies the chosen site's name, EPiServer version and
 * path into the helper exposed as Site for the summary.
 */
using System;
using System.Resources;
using EPiServer.Install.UI.Controls;
using EPiServer.Install.UI.Wizards;
using EPiServer.Install.WebServer;
using EPiServer.Install.Common;
using EPiServer.Install.UI;
using ResourcesClass = EPiServer.Mail.Install.Properties.Resources;
using System.IO;

namespace EPiServer.Mail.Install.Wizards
{
    public class InstallMailModuleWizard : InstallModuleWizard
    {
        private SelectSiteWizardHelper _selectSiteHelper;
        private SelectSiteControl _selectSiteControl;

        public InstallMailModuleWizard(String scriptPath)
            : base(scriptPath)
        {
            Title = ResourcesClass.InstallModuleWizardTitle;
            SetWindowTitle(String.Format(ResourcesClass.WizardFrameFormTitleFormat, GetType().Assembly.GetName().Version));
            SetBannerImage(ResourcesClass.wizardTitleBar);

            _selectSiteHelper = new SelectSiteWizardHelper(this);
        }

        /// <summary>
        /// Must run only once the page has a selected application, as it does from PostShow;
        /// SelectedApplication and its EPiServerVersion are dereferenced without checks.
        /// </summary>
        protected void ReadSiteControl()
        {
            _selectSiteHelper.SiteName = _selectSiteControl.SelectedApplication.SiteName;
            _selectSiteHelper.EPiServerVersion = _selectSiteControl.SelectedApplication.EPiServerVersion.ToString();
            _selectSiteHelper.SitePath = _selectSiteControl.SelectedApplication.PhysicalPath;
        }

        [WizardSummaryExtension]
        public SelectSiteWizardHelper Site
        {
            get { return _selectSiteHelper; }
        }

        public Boolean ValidateDatabaseConnection { get; set; }

        protected override void PreShow()
        {
            // An upper bound of 65535 in each part keeps each range within one major version.
            VersionRange communityVersions = new VersionRange("3.2", "3.65535.65535.65535");
            VersionRange mailVersions = new VersionRange("4.4", "4.65535.65535.65535");
            _selectSiteControl = new SelectSiteControl(this);
            _selectSiteControl.ValidateDatabaseConnection = true;
            _selectSiteControl.ValidateDatabaseConnection = ValidateDatabaseConnection;
            _selectSiteControl.ProductName = ResourcesClass.ProductName;
            // An application is listed only when both assemblies are in range; a site missing
            // either one is left out.
            _selectSiteControl.ShouldListApplication = (app) => WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, "bin\\EPiServer.Mail.Core.dll"), mailVersions.StartVersion, mailVersions.EndVersion) && WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, "bin\\EPiServer.Community.dll"), communityVersions.StartVersion, communityVersions.EndVersion);
            // The page is added before base.PreShow runs, so it is already in Pages at that point.
            Pages.Add(_selectSiteControl);
            base.PreShow();
        }

        protected override void PostShow()
        {
            ReadSiteControl();
            base.PostShow();
        }
    }
}
