/*
 * Holds the site the user picked (its name, CMS version as text and physical path) plus the
 * installation actions chosen on the module page, for the summary page and later install steps.
 * SelectSiteWizard fills it in PostShow through ReadSiteControl and ReadModulesControl and exposes
 * it through its Site property. Each WizardSummaryItem attribute names the resource strings that
 * label the value and group it under site or module settings.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using EPiServer.Install;
using EPiServer.Install.Common;
using EPiServer.Install.UI.Controls;
using EPiServer.Install.MetaData;
using EPiServer.Install.UI;
using EPiServer.Mail.Install.Properties;

namespace EPiServer.Mail.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SiteSettings")]
    public class SelectSiteWizardHelper
    {
        private WizardBase _wizard;
        /// <summary>
        /// Each site value sits in a VersionedReferenceTypeValue wrapper and is read and written
        /// through its Value property.
        /// </summary>
        private VersionedReferenceTypeValue<string> _selectedSite = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _selectedSiteEPiServerVersion = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _selectedSitePath = new VersionedReferenceTypeValue<string>();
       
        public SelectSiteWizardHelper(WizardBase wizard)
        {
            _wizard = wizard;
        }

        [WizardSummaryItem(DescriptionResourceId = "SelectedSiteName", CategoryResourceId = "SiteSettings")]
        public string SiteName
        {
            get { return _selectedSite.Value; }
            set { _selectedSite.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SelectedSiteNameVersion", CategoryResourceId = "SiteSettings")]
        public string EPiServerVersion
        {
            get { return _selectedSiteEPiServerVersion.Value; }
            set { _selectedSiteEPiServerVersion.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SelectedSitePath", CategoryResourceId = "SiteSettings")]
        public string SitePath
        {
            get
            {
                return _selectedSitePath.Value;
            }
            set
            {
                _selectedSitePath.Value = value;
            }
        }       

        /// <summary>
        /// Null until ReadModulesControl assigns the actions selected on the module page.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "SelectedModules", CategoryResourceId = "ModuleSettings")]
        public IList<InstallationAction> SelectedActions { get; set; }
    }
}
