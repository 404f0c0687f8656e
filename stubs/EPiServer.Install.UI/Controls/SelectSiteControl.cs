// Stand-in for the installer framework's site page: lists the web server's applications that
// ShouldListApplication allows, and gives the one picked; Next needs one picked (with
// ValidateDatabaseConnection, one whose web.config names an EPiServerCommon connection string).
using System;
using System.Windows.Forms;
using EPiServer.Install.WebServer;

namespace EPiServer.Install.UI.Controls
{
    public class SelectSiteControl : UserControl
    {
        private readonly ListBox _applications = new ListBox();

        public SelectSiteControl(WizardBase wizard)
        {
            _applications.Dock = DockStyle.Fill;
            _applications.DisplayMember = "SiteName";
            Controls.Add(_applications);
            FillApplications();
            wizard.ValidatingStep += delegate(object sender, StepValidationEventArgs e)
            {
                if (e.CurrentPage != this)
                    return;
                _errors.Clear();
                if (SelectedApplication == null)
                    _errors.SetError(_applications, "Select a site.");
                else if (ValidateDatabaseConnection && string.IsNullOrEmpty(SelectedApplication.GetConnectionString("EPiServerCommon")))
                    _errors.SetError(_applications, "The site's web.config has no EPiServerCommon connection string.");
                else
                    return;
                e.Error = true;
            };
        }

        private readonly ErrorProvider _errors = new ErrorProvider();

        public bool ValidateDatabaseConnection { get; set; }

        public string ProductName { get; set; }

        public Func<WebApplication, bool> ShouldListApplication
        {
            get { return _shouldListApplication; }
            set { _shouldListApplication = value; FillApplications(); }
        }

        private Func<WebApplication, bool> _shouldListApplication;

        /// <summary>The sites listed.</summary>
        public ListBox.ObjectCollection Applications
        {
            get { return _applications.Items; }
        }

        public WebApplication SelectedApplication
        {
            get { return _applications.SelectedItem as WebApplication; }
        }

        public void FillApplications()
        {
            _applications.Items.Clear();
            foreach (WebApplication application in WebServerApplications.GetApplications())
            {
                if (ShouldListApplication == null || ShouldListApplication(application))
                    _applications.Items.Add(application);
            }
        }
    }
}
