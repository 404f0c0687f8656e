// Stand-in for the installer framework's DeleteSiteWizard: pick an application, then the delete
// page shows what would be deleted (its folder, database and document archive).
using System.Resources;
using System.Windows.Forms;
using EPiServer.Install.UI.Controls;
using EPiServer.Install.WebServer;

namespace EPiServer.Install.UI.Wizards
{
    public class DeleteSiteWizard : WizardBase
    {
        public DeleteSiteWizard()
        {
            TypeOfWizard = WizardType.Uninstall;
            ShowSummaryPage = true;
        }

        public ResourceManager Resources { get; set; }

        protected SelectSiteControl AppSelectorControl { get; private set; }

        protected DeleteControl DeleteControl { get; private set; }

        [WizardSummaryItem(DescriptionResourceId = "Site folder", CategoryResourceId = "Delete")]
        public string SitePath
        {
            get { return DeleteControl == null ? null : DeleteControl.SitePath; }
        }

        [WizardSummaryItem(DescriptionResourceId = "Connection string", CategoryResourceId = "Delete", HideIfEmpty = true)]
        public string ConnectionString
        {
            get { return DeleteControl == null ? null : DeleteControl.ConnectionString; }
        }

        [WizardSummaryItem(DescriptionResourceId = "Provider", CategoryResourceId = "Delete", HideIfEmpty = true)]
        public string ProviderName
        {
            get { return DeleteControl == null ? null : DeleteControl.ProviderName; }
        }

        [WizardSummaryItem(DescriptionResourceId = "Document archive", CategoryResourceId = "Delete", HideIfEmpty = true)]
        public string DocumentArchivePath
        {
            get { return DeleteControl == null ? null : DeleteControl.DocumentArchivePath; }
        }

        protected virtual void AddAppSelectorControl()
        {
            AppSelectorControl = new SelectSiteControl(this);
            Pages.Add(AppSelectorControl);
        }

        protected virtual void LoadDeleteControlForm(WebApplication app)
        {
            DeleteControl.LoadForm(app.PhysicalPath, app.GetConnectionString("EPiServer"), app.GetConnectionStringProviderName("EPiServer"), null);
        }

        protected override void PreShow()
        {
            AddAppSelectorControl();
            DeleteControl = new DeleteControl();
            Pages.Add(DeleteControl);
        }

        public override void OnStepChanging(UserControl currentStep, int currentStepIndex, UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
            if (currentStep == AppSelectorControl && nextStep == DeleteControl)
                LoadDeleteControlForm(AppSelectorControl.SelectedApplication);
        }
    }
}
