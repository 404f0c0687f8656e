/*
 * Holds the mail settings entered in the wizard and derives the public Mail URLs from the site
 * URL. Each editable setting lives in its own VersionedReferenceTypeValue field and is read or
 * written through that field's Value. Every property carries a summary attribute that places it
 * under MailSettings. The four URL properties have no setters; they are recomputed from WebSiteUrl
 * on every read, so changing WebSiteUrl changes all of them.
 */
using System;
using EPiServer.Install.Common;
using EPiServer.Install.UI;
using EPiServer.Mail.Install.Properties;
using System.Text.RegularExpressions;

namespace EPiServer.Mail.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(Resources))]
    public class MailWizardHelper
    {
        private WizardBase _wizard;

        public MailWizardHelper(WizardBase wizard)
        {
            _wizard = wizard;
        }

        /// <summary>
        /// Each backing field is created along with the object, so the getters below never
        /// dereference a null field.
        /// </summary>
        private VersionedReferenceTypeValue<string> _defaultFromAddress = new VersionedReferenceTypeValue<string>();
        [WizardSummaryItem(DescriptionResourceId = "DefaultFromAddress", CategoryResourceId = "MailSettings")]
        public string DefaultFromAddress
        {
            get { return _defaultFromAddress.Value; }
            set { _defaultFromAddress.Value = value; }
        }

        private VersionedReferenceTypeValue<string> _defaultFromName = new VersionedReferenceTypeValue<string>();
        [WizardSummaryItem(DescriptionResourceId = "DefaultFromName", CategoryResourceId = "MailSettings")]
        public string DefaultFromName
        {
            get { return _defaultFromName.Value; }
            set { _defaultFromName.Value = value; }
        }

        private VersionedReferenceTypeValue<string> _webSiteUrl = new VersionedReferenceTypeValue<string>();
        [WizardSummaryItem(DescriptionResourceId = "WebSiteUrl", CategoryResourceId = "MailSettings")]
        public string WebSiteUrl
        {
            // Appends a slash only when the value ends in a character other than a slash: "abc"
            // becomes "abc/", "abc/" is unchanged, and an empty string stays empty because the
            // pattern needs one character. Regex.Replace throws ArgumentNullException on null, so
            // reading this, or any URL derived from it, before a value is set fails.
            get { return Regex.Replace(_webSiteUrl.Value, @"([^/])$", "$1/"); }
            set { _webSiteUrl.Value = value; }
        }

        private VersionedReferenceTypeValue<string> _mailFromAddress = new VersionedReferenceTypeValue<string>();
        [WizardSummaryItem(DescriptionResourceId = "MailFromAddress", CategoryResourceId = "MailSettings")]
        public string MailFromAddress
        {
            get { return _mailFromAddress.Value; }
            set { _mailFromAddress.Value = value; }
        }

        private VersionedReferenceTypeValue<string> _smtpServerAddress = new VersionedReferenceTypeValue<string>();
        [WizardSummaryItem(DescriptionResourceId = "SmtpServerAddress", CategoryResourceId = "MailSettings")]
        public string SmtpServerAddress
        {
            get { return _smtpServerAddress.Value; }
            set { _smtpServerAddress.Value = value; }
        }

        /// <summary>
        /// The port is kept as a string, just as entered, with no parsing or range check here.
        /// </summary>
        private VersionedReferenceTypeValue<string> _smtpServerPort = new VersionedReferenceTypeValue<string>();
        [WizardSummaryItem(DescriptionResourceId = "SmtpServerPort", CategoryResourceId = "MailSettings")]
        public string SmtpServerPort
        {
            get { return _smtpServerPort.Value; }
            set { _smtpServerPort.Value = value; }
        }

        private VersionedReferenceTypeValue<string> _smtpServerAuthMode = new VersionedReferenceTypeValue<string>();
        [WizardSummaryItem(DescriptionResourceId = "SmtpServerAuthMode", CategoryResourceId = "MailSettings")]
        public string SmtpServerAuthMode
        {
            get { return _smtpServerAuthMode.Value; }
            set { _smtpServerAuthMode.Value = value; }
        }

        private VersionedReferenceTypeValue<string> _smtpAccount = new VersionedReferenceTypeValue<string>();
        /// <summary>
        /// Unlike the other settings, the account and the password carry HideIfEmpty.
        /// </summary>
        [WizardSummaryItem(HideIfEmpty = true, DescriptionResourceId = "SmtpAccount", CategoryResourceId = "MailSettings")]
        public string SmtpAccount
        {
            get { return _smtpAccount.Value; }
            set { _smtpAccount.Value = value; }
        }

        private VersionedReferenceTypeValue<string> _smtpPassword = new VersionedReferenceTypeValue<string>();
        [WizardSummaryItem(HideIfEmpty = true, DescriptionResourceId = "SmtpPassword", CategoryResourceId = "MailSettings")]
        public string SmtpPassword
        {
            get { return _smtpPassword.Value; }
            set { _smtpPassword.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "GoMailUrl", CategoryResourceId = "MailSettings")]
        public string GoMailUrl
        {
            get
            {
                // WebSiteUrl already ends in a slash, so the relative path is joined directly:
                // "abc/" gives "abc/EPiServerMail/Public/GoMail.aspx". An empty WebSiteUrl leaves
                // just the relative path.
                return String.Format("{0}EPiServerMail/Public/GoMail.aspx", WebSiteUrl);
            }
        }

        [WizardSummaryItem(DescriptionResourceId = "GoMailImageUrl", CategoryResourceId = "MailSettings")]
        public string GoMailImageUrl
        {
            get
            {
                // Built the same way as GoMailUrl, so it points at pixel.gif in the same Public
                // folder.
                return String.Format("{0}EPiServerMail/Public/pixel.gif", WebSiteUrl);
            }
        }

        [WizardSummaryItem(DescriptionResourceId = "EditorWebServiceUrl", CategoryResourceId = "MailSettings")]
        public string EditorWebServiceUrl
        {
            get
            {
                // Also joined onto WebSiteUrl's trailing slash, naming the service file in the
                // Public folder.
                return String.Format("{0}EPiServerMail/Public/EPiServerMailService.asmx", WebSiteUrl);
            }
        }

        [WizardSummaryItem(DescriptionResourceId = "EditorUnsubscribeUrl", CategoryResourceId = "MailSettings")]
        public string EditorUnsubscribeUrl
        {
            get
            {
                // The §recipientId§ and §messageId§ markers are left as literal text; this
                // property fills in neither of them.
                return String.Format("{0}EPiServerMail/Public/Unsubscribe.aspx?rid=§recipientId§&mid=§messageId§", WebSiteUrl);
            }
        }
    }
}
