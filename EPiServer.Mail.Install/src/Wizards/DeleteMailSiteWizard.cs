/*
 * Wizard for deleting a Mail site. It sets up resources, the banner and the title, and restricts
 * the application picker to sites whose Mail core assembly falls inside MailVersions. It then
 * hands the chosen site's path, common connection string, provider name and document archive path
 * to the delete form.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using EPiServer.Install.Common;
using EPiServer.Install.UI;
using EPiServer.Install.UI.Controls;
using EPiServer.Install.UI.Wizards;
using EPiServer.Install.WebServer;
using ResourcesClass = EPiServer.Mail.Install.Properties.Resources;

namespace EPiServer.Mail.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(ResourcesClass), TitleResourceId = "SummaryTitleReadyToDelete")]
    public class DeleteMailSiteWizard : DeleteSiteWizard
    {
        public VersionRange MailVersions { get; set; }

        public DeleteMailSiteWizard()
        {
            Resources = new ResourceManager(typeof(ResourcesClass));
            SetBannerImage(ResourcesClass.wizardTitleBar);
            SetWindowTitle(String.Format(ResourcesClass.WizardFrameFormTitleFormat, GetType().Assembly.GetName().Version));
            Title = ResourcesClass.DeleteSiteWizardTitle;
        }

        protected override void AddAppSelectorControl()
        {
            base.AddAppSelectorControl();

            AppSelectorControl.ProductName = ResourcesClass.ProductName;
            // The lambda reads MailVersions each time an application is checked, so MailVersions
            // must be set before the list is filled. Only sites whose bin\EPiServer.Mail.Core.dll
            // is in that range are listed.
            AppSelectorControl.ShouldListApplication = (app) => WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, "bin\\EPiServer.Mail.Core.dll"), MailVersions.StartVersion, MailVersions.EndVersion);
        }

        protected override void LoadDeleteControlForm(WebApplication app)
        {
            XDocument webConfigDoc = XDocument.Load(Path.Combine(app.PhysicalPath, "web.config"));
            // Only the first documentArchive element anywhere in web.config counts. Without one,
            // or without a physicalPath attribute on it, the archive path passed on is null.
            XElement documentArchive = webConfigDoc.Descendants("documentArchive").FirstOrDefault();

            var documentArchivePath = documentArchive != null ? (string)documentArchive.Attribute("physicalPath") : null;

            DeleteControl.LoadForm(
                                            app.PhysicalPath,
                                            app.GetConnectionString("EPiServerCommon"),
                                            app.GetConnectionStringProviderName("EPiServerCommon"),
                                            documentArchivePath
                                            );
        }
    }
}
