/*
 * Extends the shared SQL Server wizard page with mail-specific behaviour. It can be prefilled from
 * an existing connection string, and it can be locked so that the server, database and product
 * login cannot be edited. It also adds a validation check against the chosen database. The
 * constructor runs the base constructor with the wizard first, then wires
 * ValidateInstalledMailVersion to the wizard's ValidatingStep and adds a handler on the product
 * password box. LoadConnectionString writes into the base class properties, and
 * ValidateInstalledMailVersion reads them together with the installer credentials to open its own
 * connection and look for a stored 4.3 mail version.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using EPiServer.Install.UI;
using EPiServer.Install.UI.Controls;

namespace EPiServer.Mail.Install.Controls
{
    public class SqlServerMailControl : SqlServerControl
    {
        /// <summary>
        /// Protected, so a subclass may write it directly, but only the LockProductLoginAndDatabase
        /// setter also updates the group boxes.
        /// </summary>
        protected bool _lockProductLoginAndDatabase;
        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerMailControl"/> class.
        /// </summary>
        /// <param name="wizard">The wizard.</param>
        public SqlServerMailControl(WizardBase wizard)
            : base(wizard)
        {
            InitializeComponent();
            // This handler does not compare e.CurrentPage with this control, so it runs on every
            // ValidatingStep the wizard raises.
            wizard.ValidatingStep += ValidateInstalledMailVersion;
            ProductSQLPasswordTextBoxControl.TextChanged += ProductSQLPasswordTextBoxControl_TextChanged;
        }

        private void ProductSQLPasswordTextBoxControl_TextChanged(object sender, EventArgs e)
        {
            // Typing any password switches the product login to SQL Server authentication;
            // clearing the box leaves the radio choice as it is.
            if (!string.IsNullOrEmpty(ProductSQLPasswordTextBoxControl.Text))
            {
                ProductSQLAuthRadioButtonControl.Checked = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [lock product login and database].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [lock product login and database]; otherwise, <c>false</c>.
        /// </value>
        public bool LockProductLoginAndDatabase
        {
            get
            {
                return _lockProductLoginAndDatabase;
            }
            set
            {
                _lockProductLoginAndDatabase = value;
                // Setting true disables the database, product login and SQL server group boxes
                // together; setting false enables all three again.
                DatabaseGroupBoxControl.Enabled = !_lockProductLoginAndDatabase;
                ProductLoginGroupBoxControl.Enabled = !_lockProductLoginAndDatabase;
                SQLServerGroupBoxControl.Enabled = !_lockProductLoginAndDatabase;
            }
        }

        /// <summary>
        /// Sets current settings based on a connection string
        /// </summary>
        /// <param name="connectionString"></param>
        public void LoadConnectionString(string connectionString)
        {
            // Null or empty input returns before the acknowledgement flags at the end are set.
            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }

            // Splits the string into key=value pairs and uses a pair only if it splits into
            // exactly two parts, so "Password=a=b" or a bare "Server" is skipped. Keys are trimmed
            // and matched ignoring case, but values are kept untrimmed, and a key that repeats
            // overwrites the earlier value.
            string[] pairs = connectionString.Split(new Char[1] { ';' });
            foreach (string pair in pairs)
            {
                string[] keyValue = pair.Split(new Char[1] { '=' });
                if (keyValue.Length == 2)
                {
                    keyValue[0] = keyValue[0].Trim();
                    if (keyValue[0].Equals("Data Source", StringComparison.InvariantCultureIgnoreCase)
                        || keyValue[0].Equals("Server", StringComparison.InvariantCultureIgnoreCase))
                    {

                        // "dbhost,1444" sets server "dbhost" and port 1444, while "dbhost" or
                        // "dbhost,abc" keeps the first part as the name and falls back to port
                        // 1433.
                        var dbserver = keyValue[1].Split(new Char[] { ',' });
                        SQLServerName = dbserver[0];
                        var serverPort = 0;
                        if (dbserver.Length == 2 && int.TryParse(dbserver[1], out serverPort))
                        {
                            SQLServerPort = serverPort;
                        }
                        else
                        {
                            SQLServerPort = 1433;
                        }
                    }
                    else if (keyValue[0].Equals("Database", StringComparison.InvariantCultureIgnoreCase)
                        || keyValue[0].Equals("Initial Catalog", StringComparison.InvariantCultureIgnoreCase))
                    {
                        DatabaseName = keyValue[1];
                    }
                    else if (keyValue[0].Equals("User ID", StringComparison.InvariantCultureIgnoreCase)
                        || keyValue[0].Equals("Uid", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ProductLoginName = keyValue[1];
                    }
                    else if (keyValue[0].Equals("Password", StringComparison.InvariantCultureIgnoreCase)
                        || keyValue[0].Equals("Pwd", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ProductLoginPassword = keyValue[1];
                    }
                    else if (keyValue[0].Equals("Integrated Security", StringComparison.InvariantCultureIgnoreCase)
                        || keyValue[0].Equals("Trusted_Connection", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // "SSPI", "true" or "yes", in any case, turn Windows authentication on.
                        ProductUseWindowsAuthentication = keyValue[1].Equals("SSPI", StringComparison.InvariantCultureIgnoreCase) || keyValue[1].Equals("true", StringComparison.InvariantCultureIgnoreCase) || keyValue[1].Equals("yes", StringComparison.InvariantCultureIgnoreCase);
                    }

                }
            }
            // These are set once any non-empty string has been processed, even if none of its keys
            // matched.
            _acknowledgedExistingDatabase = true;
            _acknowledgedExistingLogin = true;
        }

        // Rejects a selected database that already holds a version 4.3 mail installation,
        // since that version cannot be upgraded.
        private void ValidateInstalledMailVersion(object sender, StepValidationEventArgs e)
        {

            // make sure we have enough information to establish a sql connection
            if (!InstallerUseWindowsAuthentication)
            {
                // Without Windows authentication, both an installer login and a password are
                // needed to connect. If either is empty, or the server name below is empty, the
                // check is skipped and e.Error is left as it was.
                if (string.IsNullOrEmpty(InstallerSQLLoginTextBoxControl.Text))
                {
                    return;
                }
                if (string.IsNullOrEmpty(InstallerSQLPasswordTextBoxControl.Text))
                {
                    return;
                }
            }
            if (string.IsNullOrEmpty(SQLServerName))
            {
                return;
            }

            try
            {
                // Any exception from the existence check, or from building the connection factory,
                // is swallowed by the outer catch and does not block the step.
                if (_discovery.DatabaseExists(DatabaseName))
                {
                    // The SELECT runs only when dbo.tblStarSuiteSetting exists as a user table, so
                    // a database without that table returns no rows. The pattern '4.3.%' matches a
                    // stored "4.3.1" but not "4.30.1" or "4.4.0".
                    var sb = new System.Text.StringBuilder();
                    sb.Append("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tblStarSuiteSetting]') ");
                    sb.Append("AND type in (N'U')) BEGIN ");
                    sb.Append("SELECT strValue FROM tblStarSuiteSetting WHERE ");
                    sb.Append("strKey = 'episervermail_version' ");
                    sb.Append("AND strValue LIKE '4.3.%' END");

                    // Connects with the installer's credentials rather than the product login,
                    // with a connection timeout of 10.
                    var connectionFactory = new EPiServer.Install.SqlServer.SqlServerConnectionFactory()
                    {
                        ServerName = SQLServerName,
                        ServerPort = SQLServerPort,
                        ConnectionTimeout = 10,
                        DatabaseName = DatabaseName,
                        UseWindowsAuthentication = InstallerUseWindowsAuthentication,
                        SQLServerLoginName = InstallerSQLLoginTextBoxControl.Text,
                        SQLServerLoginPassword = InstallerSQLPasswordTextBoxControl.Text
                    };

                    try
                    {
                        using (var conn = connectionFactory.CreateConnection())
                        {
                            var sqlCommand = conn.CreateCommand();
                            sqlCommand.CommandText = sb.ToString();
                            var sqlDataReader = sqlCommand.ExecuteReader();
                            // Any returned row means a 4.3 version is stored, and the error is
                            // attached to the database name box.
                            if (sqlDataReader.Read())
                            {
                                ErrorProviderControl.SetError(DatabaseNameComboBoxControl, string.Format(EPiServer.Mail.Install.Properties.Resources.NoUpgradeError, Environment.NewLine));
                                e.Error = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Connection or query failures are shown in a message box and also block
                        // the step, unlike failures caught by the outer try.
                        MessageBox.Show(string.Format(EPiServer.Mail.Install.Properties.Resources.DbConnectionError, Environment.NewLine, ex.Message)
                            , "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Error = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container made in InitializeComponent before passing on to the base
            // Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            // sqlservermail control              
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion
    }
}
