/*
 * Modal licence dialog with fixed-size controls, filled with the embedded licence text; callers
 * act on ShowDialog's result.
 */
using System.Drawing;
using System.Windows.Forms;
using EPiServer.Business.Overlook.SetupBootstrapper.Properties;

namespace Setup.Forms
{
    /// <summary>
    /// Shows the licence agreement; "I Accept" closes it with OK, "I Decline" or closing the
    /// window with Cancel.
    /// </summary>
    public class LicenseForm : Form
    {
        private TextBox licenseText;
        private Button acceptButton;
        private Button declineButton;

        public LicenseForm()
        {
            InitializeComponent();
            // Collapsing CRLF to LF first keeps existing pairs from becoming CR CR LF, since a
            // multiline TextBox breaks lines only at CRLF.
            licenseText.Text = Resources.License.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        private void InitializeComponent()
        {
            licenseText = new TextBox();
            acceptButton = new Button();
            declineButton = new Button();
            SuspendLayout();

            licenseText.Name = "licenseText";
            licenseText.Multiline = true;
            licenseText.ReadOnly = true;
            licenseText.ScrollBars = ScrollBars.Vertical;
            licenseText.Location = new Point(12, 12);
            licenseText.Size = new Size(560, 300);
            licenseText.TabIndex = 2;

            acceptButton.Name = "acceptButton";
            acceptButton.Text = "I Accept";
            acceptButton.DialogResult = DialogResult.OK;
            acceptButton.Location = new Point(386, 324);
            acceptButton.Size = new Size(90, 25);
            acceptButton.TabIndex = 0;

            declineButton.Name = "declineButton";
            declineButton.Text = "I Decline";
            declineButton.DialogResult = DialogResult.Cancel;
            declineButton.Location = new Point(482, 324);
            declineButton.Size = new Size(90, 25);
            declineButton.TabIndex = 1;

            AcceptButton = acceptButton;
            CancelButton = declineButton;
            ClientSize = new Size(584, 361);
            Controls.Add(licenseText);
            Controls.Add(acceptButton);
            Controls.Add(declineButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LicenseForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Settings.MessageBoxCaption + " - Licence Agreement";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
