// Stand-in for the installer framework's new-site page: the site's folder; ValidateInput runs
// when the wizard leaves the page.
using System.Drawing;
using System.Windows.Forms;

namespace EPiServer.Install.UI.Controls
{
    public class CreateWebSiteControl : UserControl
    {
        public CreateWebSiteControl(WizardBase wizard)
        {
            SitePathTextBoxControl = new TextBox { Location = new Point(125, 0), Width = 250 };
            Controls.Add(new Label { Text = "Site folder", Location = new Point(0, 3), Width = 120 });
            Controls.Add(SitePathTextBoxControl);
            ErrorProviderControl = new ErrorProvider { ContainerControl = this };
            wizard.ValidatingStep += delegate(object sender, StepValidationEventArgs e)
            {
                if (e.CurrentPage == this && !ValidateInput())
                    e.Error = true;
            };
        }

        protected TextBox SitePathTextBoxControl { get; private set; }

        protected ErrorProvider ErrorProviderControl { get; private set; }

        /// <summary>Requires a site folder.</summary>
        protected virtual bool ValidateInput()
        {
            ErrorProviderControl.Clear();
            if (SitePathTextBoxControl.Text.Trim().Length == 0)
            {
                ErrorProviderControl.SetError(SitePathTextBoxControl, "A site folder is required.");
                return false;
            }
            return true;
        }
    }
}
