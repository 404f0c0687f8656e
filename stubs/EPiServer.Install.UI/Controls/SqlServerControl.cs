// Stand-in for the installer framework's database page: the SQL Server, the installer's login,
// the product's login and the database. On leaving the page it makes _discovery ask the server
// with the installer's login.
using System.Drawing;
using System.Windows.Forms;
using EPiServer.Install.SqlServer;

namespace EPiServer.Install.UI.Controls
{
    public class SqlServerControl : UserControl
    {
        protected bool _acknowledgedExistingDatabase;
        protected bool _acknowledgedExistingLogin;
        protected SqlServerDiscovery _discovery;

        private readonly TextBox _serverName = new TextBox();
        private readonly TextBox _serverPort = new TextBox();
        private readonly RadioButton _installerWindowsAuth = new RadioButton { Text = "Windows authentication" };
        private readonly RadioButton _installerSqlAuth = new RadioButton { Text = "SQL Server authentication", Checked = true };
        private readonly RadioButton _productWindowsAuth = new RadioButton { Text = "Windows authentication" };
        private readonly TextBox _productLogin = new TextBox();

        public SqlServerControl(WizardBase wizard)
        {
            SQLServerGroupBoxControl = new GroupBox { Text = "SQL Server" };
            InstallerLoginGroupBoxControl = new GroupBox { Text = "Installer login" };
            ProductLoginGroupBoxControl = new GroupBox { Text = "Product login" };
            DatabaseGroupBoxControl = new GroupBox { Text = "Database" };
            InstallerSQLLoginTextBoxControl = new TextBox();
            InstallerSQLPasswordTextBoxControl = new TextBox { UseSystemPasswordChar = true };
            ProductSQLAuthRadioButtonControl = new RadioButton { Text = "SQL Server authentication", Checked = true };
            ProductSQLPasswordTextBoxControl = new TextBox { UseSystemPasswordChar = true };
            DatabaseNameComboBoxControl = new ComboBox();
            ErrorProviderControl = new ErrorProvider { ContainerControl = this };

            int top = 0;
            AddGroup(SQLServerGroupBoxControl, ref top, Row("Name", _serverName), Row("Port", _serverPort));
            AddGroup(InstallerLoginGroupBoxControl, ref top, _installerWindowsAuth, _installerSqlAuth,
                Row("Login", InstallerSQLLoginTextBoxControl), Row("Password", InstallerSQLPasswordTextBoxControl));
            AddGroup(ProductLoginGroupBoxControl, ref top, _productWindowsAuth, ProductSQLAuthRadioButtonControl,
                Row("Login", _productLogin), Row("Password", ProductSQLPasswordTextBoxControl));
            AddGroup(DatabaseGroupBoxControl, ref top, Row("Name", DatabaseNameComboBoxControl));

            wizard.ValidatingStep += delegate(object sender, StepValidationEventArgs e)
            {
                if (e.CurrentPage == this)
                    _discovery = new SqlServerDiscovery(new SqlServerConnectionFactory
                    {
                        ServerName = SQLServerName,
                        ServerPort = SQLServerPort,
                        UseWindowsAuthentication = InstallerUseWindowsAuthentication,
                        SQLServerLoginName = InstallerLoginName,
                        SQLServerLoginPassword = InstallerLoginPassword
                    });
            };
        }

        protected GroupBox SQLServerGroupBoxControl { get; private set; }
        protected GroupBox InstallerLoginGroupBoxControl { get; private set; }
        protected GroupBox ProductLoginGroupBoxControl { get; private set; }
        protected GroupBox DatabaseGroupBoxControl { get; private set; }
        protected TextBox InstallerSQLLoginTextBoxControl { get; private set; }
        protected TextBox InstallerSQLPasswordTextBoxControl { get; private set; }
        protected RadioButton ProductSQLAuthRadioButtonControl { get; private set; }
        protected TextBox ProductSQLPasswordTextBoxControl { get; private set; }
        protected ComboBox DatabaseNameComboBoxControl { get; private set; }
        protected ErrorProvider ErrorProviderControl { get; private set; }

        public bool AllowSelectExistingDatabase { get; set; }
        public bool AllowSelectExistingLoginForProduct { get; set; }
        public bool AllowUseWindowsAuthenticationForProduct { get; set; }
        public string ProductName { get; set; }

        public string SQLServerName
        {
            get { return _serverName.Text.Trim(); }
            set { _serverName.Text = value; }
        }

        public int SQLServerPort
        {
            get { int port; return int.TryParse(_serverPort.Text, out port) ? port : 0; }
            set { _serverPort.Text = value.ToString(); }
        }

        public bool InstallerUseWindowsAuthentication
        {
            get { return _installerWindowsAuth.Checked; }
            set { _installerWindowsAuth.Checked = value; _installerSqlAuth.Checked = !value; }
        }

        public string InstallerLoginName
        {
            get { return InstallerSQLLoginTextBoxControl.Text; }
            set { InstallerSQLLoginTextBoxControl.Text = value; }
        }

        public string InstallerLoginPassword
        {
            get { return InstallerSQLPasswordTextBoxControl.Text; }
            set { InstallerSQLPasswordTextBoxControl.Text = value; }
        }

        public bool ProductUseWindowsAuthentication
        {
            get { return _productWindowsAuth.Checked; }
            set { _productWindowsAuth.Checked = value; ProductSQLAuthRadioButtonControl.Checked = !value; }
        }

        public string ProductLoginName
        {
            get { return _productLogin.Text; }
            set { _productLogin.Text = value; }
        }

        public string ProductLoginPassword
        {
            get { return ProductSQLPasswordTextBoxControl.Text; }
            set { ProductSQLPasswordTextBoxControl.Text = value; }
        }

        public string DatabaseName
        {
            get { return DatabaseNameComboBoxControl.Text; }
            set { DatabaseNameComboBoxControl.Text = value; }
        }

        private static Control Row(string label, Control input)
        {
            Panel row = new Panel { Height = 24, Width = 360 };
            row.Controls.Add(new Label { Text = label, Width = 120, Location = new Point(0, 3) });
            input.Location = new Point(125, 0);
            input.Width = 200;
            row.Controls.Add(input);
            return row;
        }

        private void AddGroup(GroupBox group, ref int top, params Control[] rows)
        {
            int y = 18;
            foreach (Control row in rows)
            {
                row.Location = new Point(8, y);
                if (row is RadioButton)
                    row.Width = 250;
                group.Controls.Add(row);
                y += 26;
            }
            group.Location = new Point(0, top);
            group.Size = new Size(380, y + 6);
            Controls.Add(group);
            top += group.Height + 4;
        }
    }
}
