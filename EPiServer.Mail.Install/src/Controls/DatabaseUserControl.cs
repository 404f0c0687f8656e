using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace EPiServer.Mail.Install.Controls
{
    public partial class DatabaseUserControl : UserControl
    {
        public DatabaseUserControl(EPiServer.Install.UI.WizardBase wizard)
        {
            InitializeComponent();

            // Wire up events we need to listen to in order to control this user control.
            wizard.ValidatingStep += Wizard_ValidatingStep;
        }

        /// <summary>
        /// Gets or sets the title for the fieldset, typically what the user is supposed to do.
        /// </summary>
        public string DisplayInstructions
        {
            get { return gbDboUser.Text; }
            set { gbDboUser.Text = value; }
        }

        /// <summary>
        /// Gets or sets the user information to be shown in a label below the old configfile option.
        /// </summary>
        public string UserInformation
        {
            get { return lblDatabaseUserInfo.Text; }
            // Setting the text also shows the label, which starts hidden.
            set { lblDatabaseUserInfo.Text = value; lblDatabaseUserInfo.Visible = true; }
        }

        /// <summary>
        /// Gets user name for database
        /// </summary>
        public string DatabaseUserName
        {
            get { return txtDatabaseUserName.Text.Trim(); }
            set { txtDatabaseUserName.Text = value; }
        }

        /// <summary>
        /// Gets user password for database
        /// </summary>
        public string DatabaseUserPassword
        {
            // Leading and trailing spaces typed into the box are not part of the returned
            // password.
            get { return txtDatabaseUserPassword.Text.Trim(); }
            set { txtDatabaseUserPassword.Text = value; }
        }

        /// <summary>
        /// When the wizard tries to proceed to another step, we verify that the current
        /// step contains valid data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_ValidatingStep(object sender, EPiServer.Install.UI.StepValidationEventArgs e)
        {
            // Only validates when this control is the page being left; other steps are untouched.
            if (this == e.CurrentPage)
            {
                // Cleared first so that markers from an earlier attempt don't remain after the
                // user corrects the input.
                ErrorProvider.Clear();

                if (txtDatabaseUserName.Text.Trim().Length < 1)
                {
                    ErrorProvider.SetError(txtDatabaseUserName, Mail.Install.Properties.Resources.ValueRequired);
                    // All three checks run, so every failing field gets a marker at once. e.Error
                    // is only ever set to true here, never reset.
                    e.Error = true;
                }
                if (txtDatabaseUserPassword.Text.Trim().Length < 1)
                {
                    ErrorProvider.SetError(txtDatabaseUserPassword, Mail.Install.Properties.Resources.ValueRequired);
                    e.Error = true;
                }
                // The two password boxes must match exactly, including case.
                if (txtDatabaseUserPassword.Text != txtDatabaseUserPasswordValidate.Text)
                {
                    ErrorProvider.SetError(txtDatabaseUserPasswordValidate, Mail.Install.Properties.Resources.PasswordNotSame);
                    e.Error = true;
                }
            }
        }
    }
}
