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
    /// <summary>
    /// Mail settings shown on the summary page. All values are held as strings, including the port
    /// and the authentication mode, exactly as the editor page supplies them.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SiteSettings")]
    public class MailWizardHelper
    {
        /// <summary>
        /// Kept but never read in this class.
        /// </summary>
        private WizardBase _wizard;
       
        public MailWizardHelper(WizardBase wizard)
        {
            _wizard = wizard;
        }

        [WizardSummaryItem(DescriptionResourceId = "OutgoingSMTPPort", CategoryResourceId = "SmtpSettings")]
        public string SmtpServerPort { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "OutgoingSMTPServerName", CategoryResourceId = "SmtpSettings")]
        public string SmtpServerAddress { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "OutgoingSMTPServerAccount", CategoryResourceId = "SmtpSettings")]
        public string SmtpAccount { get; set; }

        /// <summary>
        /// Masked on the summary page.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "OutgoingSMTPServerPassword", CategoryResourceId = "SmtpSettings", MaskInput = true)]
        public string SmtpPassword { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "OutgoingSMTPServerAuthMode", CategoryResourceId = "SmtpSettings")]
        public string SmtpServerAuthMode { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "FromSMTPEmailAddress", CategoryResourceId = "SmtpSettings")]
        public string MailFromAddress { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DefaultSMTPSenderMemberId", CategoryResourceId = "DefaultSenderSettings")]
        public string DefaultFromAddress { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DefaultSMTPSenderName", CategoryResourceId = "DefaultSenderSettings")]
        public string DefaultFromName { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "MailEditorWebUrl", CategoryResourceId = "WebSiteSettings")]
        public string WebSiteUrl { get; set; }

    }

    /// <summary>
    /// The site chosen in the wizard. The values are filled by ReadSiteControl and
    /// ReadModulesControl in PostShow.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SiteSettings")]
    public class SelectSiteWizardHelper
    {
        private WizardBase _wizard;
        private VersionedReferenceTypeValue<string> _selectedSite = new VersionedReferenceTypeValue<string>();
        /// <summary>
        /// Holds the version as text, from the selected application's version ToString().
        /// </summary>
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

        [WizardSummaryItem(DescriptionResourceId = "SelectedModules", CategoryResourceId = "ModuleSettings")]
        public IList<InstallationAction> SelectedActions { get; set; }
    }
}
