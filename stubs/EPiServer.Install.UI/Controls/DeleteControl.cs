// Stand-in for the installer framework's delete page: what deleting a site removes.
using System.Windows.Forms;

namespace EPiServer.Install.UI.Controls
{
    public class DeleteControl : UserControl
    {
        private readonly Label _text = new Label { Dock = DockStyle.Fill };

        public DeleteControl()
        {
            Controls.Add(_text);
        }

        public string SitePath { get; private set; }
        public string ConnectionString { get; private set; }
        public string ProviderName { get; private set; }
        public string DocumentArchivePath { get; private set; }

        public void LoadForm(string sitePath, string connectionString, string providerName, string documentArchivePath)
        {
            SitePath = sitePath;
            ConnectionString = connectionString;
            ProviderName = providerName;
            DocumentArchivePath = documentArchivePath;
            _text.Text = string.Format("Site folder: {0}\nConnection string: {1}\nProvider: {2}\nDocument archive: {3}", sitePath, connectionString, providerName, documentArchivePath);
        }
    }
}
