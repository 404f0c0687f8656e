/*
 * Presents a wizard page that collects SMTP server settings, the website URL and two sender
 * addresses, and checks them before the wizard moves on. The constructor hooks
 * Wizard_ValidatingStep onto the wizard's ValidatingStep event. That handler acts only when this
 * control is the current page, marks each bad field through ErrorProvider and sets e.Error. The
 * three authentication radio buttons keep _smtpServerAuthMode in step with the checked button, and
 * they enable the account and password fields for any mode but None. The public properties hand
 * back the raw text of each box, unparsed and untrimmed, to whatever reads the page afterwards.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using EPiServer.Install.UI;
using EPiServer.Mail.Install.Properties;

namespace EPiServer.Mail.Install.Controls
{
    public class EPiServerMailEditorUserControl : UserControl
    {
        /// <summary>
        /// Holds "None", "AuthLogin" or "CramMD5" and is written only by the constructor and the
        /// radio button handlers; SmtpServerAuthMode returns it as is.
        /// </summary>
        private string _smtpServerAuthMode;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox WebSiteGroupBox;
        private System.Windows.Forms.GroupBox MailServerGroupBox;
        private System.Windows.Forms.TextBox MailServerPasswordTextBox;
        private System.Windows.Forms.Label MailServerPasswordLabel;
        private System.Windows.Forms.Label MailServerAccountLabel;
        private System.Windows.Forms.RadioButton MailServerNoneRadioButton;
        private System.Windows.Forms.RadioButton MailServerAuthLoginRadioButton;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
        private System.Windows.Forms.Label MailServerPortLabel;
        private System.Windows.Forms.TextBox MailServerPortTextBox;
        private System.Windows.Forms.TextBox MailServerAccountTextBox;
        private System.Windows.Forms.RadioButton MailServerCramMD5Button;
        private System.Windows.Forms.Label MailServerAddressLabel;
        private System.Windows.Forms.TextBox MailServerAddressTextBox;
        private System.Windows.Forms.Label MailServerAuthModeLabel;
        private System.Windows.Forms.Label WebSiteUrlLabel;
        private System.Windows.Forms.TextBox WebSiteUrlTextBox;
        private System.Windows.Forms.GroupBox MailingFromGroupBox;
        private System.Windows.Forms.Label MailingFromEmailLabel;
        private System.Windows.Forms.Label MailingFromNameLabel;
        private System.Windows.Forms.TextBox MailingFromNameTextBox;
        private System.Windows.Forms.TextBox MailingFromEmailTextBox;
        private System.Windows.Forms.Label EditorFromAddressLabel;
        private System.Windows.Forms.TextBox EditorFromAddressTextBox;

        public string SmtpServerAddress
        {
            get { return MailServerAddressTextBox.Text; }
        }

        /// <summary>
        /// Returns the text as typed, so a caller gets a string such as "25" rather than a number;
        /// validation only confirms that it parses to 0 through 65535.
        /// </summary>
        public string SmtpServerPort
        {
            get { return MailServerPortTextBox.Text; }
        }

        public string SmtpServerAuthMode
        {
            get { return _smtpServerAuthMode; }
        }

        public string SmtpAccount
        {
            get { return MailServerAccountTextBox.Text; }
        }


        public string SmtpPassword
        {
            get { return MailServerPasswordTextBox.Text; }
        }

        public string WebSiteUrl
        {
            get { return WebSiteUrlTextBox.Text; }
        }


   
        public string MailFromAddress
        {
            get { return EditorFromAddressTextBox.Text; }
        }


        public string DefaultFromAddress
        {
            get { return MailingFromEmailTextBox.Text; }
        }


        public string DefaultFromName
        {
            get { return MailingFromNameTextBox.Text; }
        }



        
        /// <summary>
        /// Initializes a new instance of the <see cref="EPiServerMailEditorUserControl"/> class.
        /// </summary>
        public EPiServerMailEditorUserControl(WizardBase wizard)
        {
            InitializeComponent();
            // The handler sees the validation of every wizard step, which is why
            // Wizard_ValidatingStep returns early for other pages.
            wizard.ValidatingStep += Wizard_ValidatingStep;
            // The designer checks the None button before its CheckedChanged handler is attached,
            // so that handler never runs at start-up and the mode is seeded here to match.
            _smtpServerAuthMode = "None";

        }

        private void MailServerAuthLoginRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires both on the button being cleared and on the one being checked;
            // the enabled state is refreshed each time, but only the newly checked button writes
            // the mode.
            SetAccountFieldsEnabledState();
            if (MailServerAuthLoginRadioButton.Checked)
            {
                _smtpServerAuthMode = "AuthLogin";
            }
        }

        private void MailServerCramMD5Button_CheckedChanged(object sender, EventArgs e)
        {
            SetAccountFieldsEnabledState();
            if (MailServerCramMD5Button.Checked)
            {
                _smtpServerAuthMode = "CramMD5";
            }
        }

        private void MailServerNoneRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SetAccountFieldsEnabledState();
            if (MailServerNoneRadioButton.Checked)
            {
                _smtpServerAuthMode = "None";
            }
        }

        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {

            if (this!=e.CurrentPage) return;

            // Removes marks left by the previous attempt so that only current problems show;
            // e.Error is only ever set to true here and never reset.
            ErrorProvider.Clear();

          
            // An empty address also fails the hostname pattern below, and that later SetError on
            // the same box replaces this message, so an empty box ends up showing the
            // invalid-server text.
            if (MailServerAddressTextBox.Text.Length < 1)
            {
                ErrorProvider.SetError(MailServerAddressTextBox, Properties.Resources.ValueRequired);
                e.Error = true;
            }
            // Accepts dot-separated labels of word characters and hyphens with an optional
            // trailing dot: "mail.example.org" and "localhost" pass, while "mail server" and
            // "a..b" fail.
            System.Text.RegularExpressions.Regex permissiveHostname = new System.Text.RegularExpressions.Regex(@"^((?:[\w\-]+\.)*[\w\-]+\.?)$");

            // The literal "smtp.example.com" is rejected even though it fits the pattern.
            if (!permissiveHostname.IsMatch(MailServerAddressTextBox.Text) || (MailServerAddressTextBox.Text.Equals("smtp.example.com")))
            {
                ErrorProvider.SetError(MailServerAddressTextBox, Properties.Resources.InvalidMailServer);
                e.Error = true;
            }

            if (MailServerPortTextBox.Text.Length < 1)
            {
                ErrorProvider.SetError(MailServerPortTextBox, Properties.Resources.ValueRequired);
                e.Error = true;
            }

            int portNumber;
            // An empty box counts as a number here and TryParse leaves portNumber at 0, so the
            // range check passes and the ValueRequired message from above stays. By contrast "abc"
            // gives isNumber false and the port message.
            bool isNumber = int.TryParse(MailServerPortTextBox.Text, out portNumber) || MailServerPortTextBox.Text.Length < 1;

            // Text that is not a number, and numbers outside 0 to 65535, are flagged here; "70000"
            // shows the message with the text as typed.
            if (!isNumber || portNumber < 0 || portNumber > 65535)
            {
                ErrorProvider.SetError(MailServerPortTextBox, string.Format(Properties.Resources.ValueIsNotAValidPortNumber, MailServerPortTextBox.Text));
                e.Error = true;
            }

            // The URL is only checked for being non-empty; its form is not tested.
            if (WebSiteUrlTextBox.Text.Length < 1)
            {
                ErrorProvider.SetError(WebSiteUrlTextBox, Properties.Resources.ValueRequired);
                e.Error = true;
            }


            System.Text.RegularExpressions.Regex emailValidation = new System.Text.RegularExpressions.Regex(@"^[^@\s]+@((?:[\w\-]+\.)*[\w\-]+\.?)$");
            if (!emailValidation.IsMatch(EditorFromAddressTextBox.Text))
            {
                ErrorProvider.SetError(EditorFromAddressTextBox, Properties.Resources.InvalidEmailAddress);
                e.Error = true;
            }

          
            if (!emailValidation.IsMatch(MailingFromEmailTextBox.Text))
            {
                ErrorProvider.SetError(MailingFromEmailTextBox, Properties.Resources.InvalidEmailAddress);
                e.Error = true;
            }


        }

        private void MailServerAddressTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Keys off the None button alone, so AuthLogin and CramMD5 both enable the account and
        /// password fields.
        /// </summary>
        private void SetAccountFieldsEnabledState()
        {
          
            MailServerAccountLabel.Enabled = !MailServerNoneRadioButton.Checked;
            MailServerAccountTextBox.Enabled = !MailServerNoneRadioButton.Checked;
            MailServerPasswordLabel.Enabled = !MailServerNoneRadioButton.Checked;
            MailServerPasswordTextBox.Enabled = !MailServerNoneRadioButton.Checked;
        }

        private void MailServerAccountLabel_Click(object sender, EventArgs e)
        {

        }

        private void EPiServerMailEditorUserControl_Load(object sender, EventArgs e)
        {

        }

        private void WebSiteGroupBox_Enter(object sender, EventArgs e)
        {

        }

        private void WebSiteUrlLabel_Click(object sender, EventArgs e)
        {

        }

        private void EditorFromAddressTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void MailingFromEmailTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void WebSiteUrlTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void MailingFromNameTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void MailingFromGroupBox_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns the ErrorProvider created with it,
            // before passing on to the base Dispose.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EPiServerMailEditorUserControl));
            this.WebSiteGroupBox = new System.Windows.Forms.GroupBox();
            this.EditorFromAddressLabel = new System.Windows.Forms.Label();
            this.WebSiteUrlLabel = new System.Windows.Forms.Label();
            this.EditorFromAddressTextBox = new System.Windows.Forms.TextBox();
            this.WebSiteUrlTextBox = new System.Windows.Forms.TextBox();
            this.MailServerCramMD5Button = new System.Windows.Forms.RadioButton();
            this.MailServerAccountTextBox = new System.Windows.Forms.TextBox();
            this.MailServerAuthLoginRadioButton = new System.Windows.Forms.RadioButton();
            this.MailServerNoneRadioButton = new System.Windows.Forms.RadioButton();
            this.MailServerPasswordTextBox = new System.Windows.Forms.TextBox();
            this.MailServerPasswordLabel = new System.Windows.Forms.Label();
            this.MailServerAccountLabel = new System.Windows.Forms.Label();
            this.MailServerGroupBox = new System.Windows.Forms.GroupBox();
            this.MailServerAuthModeLabel = new System.Windows.Forms.Label();
            this.MailServerAddressLabel = new System.Windows.Forms.Label();
            this.MailServerAddressTextBox = new System.Windows.Forms.TextBox();
            this.MailServerPortLabel = new System.Windows.Forms.Label();
            this.MailServerPortTextBox = new System.Windows.Forms.TextBox();
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.MailingFromGroupBox = new System.Windows.Forms.GroupBox();
            this.MailingFromEmailLabel = new System.Windows.Forms.Label();
            this.MailingFromNameLabel = new System.Windows.Forms.Label();
            this.MailingFromNameTextBox = new System.Windows.Forms.TextBox();
            this.MailingFromEmailTextBox = new System.Windows.Forms.TextBox();
            this.WebSiteGroupBox.SuspendLayout();
            this.MailServerGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.MailingFromGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // WebSiteGroupBox
            // 
            resources.ApplyResources(this.WebSiteGroupBox, "WebSiteGroupBox");
            this.WebSiteGroupBox.Controls.Add(this.WebSiteUrlLabel);
            this.WebSiteGroupBox.Controls.Add(this.WebSiteUrlTextBox);
            this.WebSiteGroupBox.Name = "WebSiteGroupBox";
            this.WebSiteGroupBox.TabStop = false;
            this.WebSiteGroupBox.Enter += new System.EventHandler(this.WebSiteGroupBox_Enter);
            // 
            // EditorFromAddressLabel
            // 
            resources.ApplyResources(this.EditorFromAddressLabel, "EditorFromAddressLabel");
            this.EditorFromAddressLabel.Name = "EditorFromAddressLabel";
            // 
            // WebSiteUrlLabel
            // 
            resources.ApplyResources(this.WebSiteUrlLabel, "WebSiteUrlLabel");
            this.WebSiteUrlLabel.Name = "WebSiteUrlLabel";
            this.WebSiteUrlLabel.Click += new System.EventHandler(this.WebSiteUrlLabel_Click);
            // 
            // EditorFromAddressTextBox
            // 
            resources.ApplyResources(this.EditorFromAddressTextBox, "EditorFromAddressTextBox");
            this.EditorFromAddressTextBox.Name = "EditorFromAddressTextBox";
            this.EditorFromAddressTextBox.TextChanged += new System.EventHandler(this.EditorFromAddressTextBox_TextChanged);
            // 
            // WebSiteUrlTextBox
            // 
            resources.ApplyResources(this.WebSiteUrlTextBox, "WebSiteUrlTextBox");
            this.WebSiteUrlTextBox.Name = "WebSiteUrlTextBox";
            this.WebSiteUrlTextBox.TextChanged += new System.EventHandler(this.WebSiteUrlTextBox_TextChanged);
            // 
            // MailServerCramMD5Button
            // 
            resources.ApplyResources(this.MailServerCramMD5Button, "MailServerCramMD5Button");
            this.MailServerCramMD5Button.Name = "MailServerCramMD5Button";
            this.MailServerCramMD5Button.TabStop = true;
            this.MailServerCramMD5Button.UseVisualStyleBackColor = true;
            this.MailServerCramMD5Button.CheckedChanged += new System.EventHandler(this.MailServerCramMD5Button_CheckedChanged);
            // 
            // MailServerAccountTextBox
            // 
            resources.ApplyResources(this.MailServerAccountTextBox, "MailServerAccountTextBox");
            this.MailServerAccountTextBox.Name = "MailServerAccountTextBox";
            // 
            // MailServerAuthLoginRadioButton
            // 
            resources.ApplyResources(this.MailServerAuthLoginRadioButton, "MailServerAuthLoginRadioButton");
            this.MailServerAuthLoginRadioButton.Name = "MailServerAuthLoginRadioButton";
            this.MailServerAuthLoginRadioButton.TabStop = true;
            this.MailServerAuthLoginRadioButton.UseVisualStyleBackColor = true;
            this.MailServerAuthLoginRadioButton.CheckedChanged += new System.EventHandler(this.MailServerAuthLoginRadioButton_CheckedChanged);
            // 
            // MailServerNoneRadioButton
            // 
            resources.ApplyResources(this.MailServerNoneRadioButton, "MailServerNoneRadioButton");
            this.MailServerNoneRadioButton.Checked = true;
            this.MailServerNoneRadioButton.Name = "MailServerNoneRadioButton";
            this.MailServerNoneRadioButton.TabStop = true;
            this.MailServerNoneRadioButton.UseVisualStyleBackColor = true;
            this.MailServerNoneRadioButton.CheckedChanged += new System.EventHandler(this.MailServerNoneRadioButton_CheckedChanged);
            // 
            // MailServerPasswordTextBox
            // 
            resources.ApplyResources(this.MailServerPasswordTextBox, "MailServerPasswordTextBox");
            this.MailServerPasswordTextBox.Name = "MailServerPasswordTextBox";
            this.MailServerPasswordTextBox.UseSystemPasswordChar = true;
            // 
            // MailServerPasswordLabel
            // 
            resources.ApplyResources(this.MailServerPasswordLabel, "MailServerPasswordLabel");
            this.MailServerPasswordLabel.Name = "MailServerPasswordLabel";
            // 
            // MailServerAccountLabel
            // 
            resources.ApplyResources(this.MailServerAccountLabel, "MailServerAccountLabel");
            this.MailServerAccountLabel.Name = "MailServerAccountLabel";
            this.MailServerAccountLabel.Click += new System.EventHandler(this.MailServerAccountLabel_Click);
            // 
            // MailServerGroupBox
            // 
            resources.ApplyResources(this.MailServerGroupBox, "MailServerGroupBox");
            this.MailServerGroupBox.Controls.Add(this.MailServerNoneRadioButton);
            this.MailServerGroupBox.Controls.Add(this.MailServerAuthModeLabel);
            this.MailServerGroupBox.Controls.Add(this.MailServerAuthLoginRadioButton);
            this.MailServerGroupBox.Controls.Add(this.MailServerCramMD5Button);
            this.MailServerGroupBox.Controls.Add(this.MailServerAccountTextBox);
            this.MailServerGroupBox.Controls.Add(this.MailServerPasswordLabel);
            this.MailServerGroupBox.Controls.Add(this.MailServerPasswordTextBox);
            this.MailServerGroupBox.Controls.Add(this.MailServerAddressLabel);
            this.MailServerGroupBox.Controls.Add(this.MailServerAccountLabel);
            this.MailServerGroupBox.Controls.Add(this.MailServerAddressTextBox);
            this.MailServerGroupBox.Controls.Add(this.MailServerPortLabel);
            this.MailServerGroupBox.Controls.Add(this.MailServerPortTextBox);
            this.MailServerGroupBox.Name = "MailServerGroupBox";
            this.MailServerGroupBox.TabStop = false;
            // 
            // MailServerAuthModeLabel
            // 
            resources.ApplyResources(this.MailServerAuthModeLabel, "MailServerAuthModeLabel");
            this.MailServerAuthModeLabel.Name = "MailServerAuthModeLabel";
            // 
            // MailServerAddressLabel
            // 
            resources.ApplyResources(this.MailServerAddressLabel, "MailServerAddressLabel");
            this.MailServerAddressLabel.Name = "MailServerAddressLabel";
            // 
            // MailServerAddressTextBox
            // 
            resources.ApplyResources(this.MailServerAddressTextBox, "MailServerAddressTextBox");
            this.MailServerAddressTextBox.Name = "MailServerAddressTextBox";
            this.MailServerAddressTextBox.TextChanged += new System.EventHandler(this.MailServerAddressTextBox_TextChanged);
            // 
            // MailServerPortLabel
            // 
            resources.ApplyResources(this.MailServerPortLabel, "MailServerPortLabel");
            this.MailServerPortLabel.Name = "MailServerPortLabel";
            // 
            // MailServerPortTextBox
            // 
            resources.ApplyResources(this.MailServerPortTextBox, "MailServerPortTextBox");
            this.MailServerPortTextBox.Name = "MailServerPortTextBox";
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            // 
            // MailingFromGroupBox
            // 
            resources.ApplyResources(this.MailingFromGroupBox, "MailingFromGroupBox");
            this.MailingFromGroupBox.Controls.Add(this.MailingFromEmailLabel);
            this.MailingFromGroupBox.Controls.Add(this.MailingFromNameLabel);
            this.MailingFromGroupBox.Controls.Add(this.MailingFromNameTextBox);
            this.MailingFromGroupBox.Controls.Add(this.MailingFromEmailTextBox);
            this.MailingFromGroupBox.Name = "MailingFromGroupBox";
            this.MailingFromGroupBox.TabStop = false;
            this.MailingFromGroupBox.Enter += new System.EventHandler(this.MailingFromGroupBox_Enter);
            // 
            // MailingFromEmailLabel
            // 
            resources.ApplyResources(this.MailingFromEmailLabel, "MailingFromEmailLabel");
            this.MailingFromEmailLabel.Name = "MailingFromEmailLabel";
            // 
            // MailingFromNameLabel
            // 
            resources.ApplyResources(this.MailingFromNameLabel, "MailingFromNameLabel");
            this.MailingFromNameLabel.Name = "MailingFromNameLabel";
            // 
            // MailingFromNameTextBox
            // 
            resources.ApplyResources(this.MailingFromNameTextBox, "MailingFromNameTextBox");
            this.MailingFromNameTextBox.Name = "MailingFromNameTextBox";
            this.MailingFromNameTextBox.TextChanged += new System.EventHandler(this.MailingFromNameTextBox_TextChanged);
            // 
            // MailingFromEmailTextBox
            // 
            resources.ApplyResources(this.MailingFromEmailTextBox, "MailingFromEmailTextBox");
            this.MailingFromEmailTextBox.Name = "MailingFromEmailTextBox";
            this.MailingFromEmailTextBox.TextChanged += new System.EventHandler(this.MailingFromEmailTextBox_TextChanged);
            // 
            // EPiServerMailEditorUserControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.EditorFromAddressLabel);
            this.Controls.Add(this.MailingFromGroupBox);
            this.Controls.Add(this.EditorFromAddressTextBox);
            this.Controls.Add(this.WebSiteGroupBox);
            this.Controls.Add(this.MailServerGroupBox);
            this.Name = "EPiServerMailEditorUserControl";
            this.Load += new System.EventHandler(this.EPiServerMailEditorUserControl_Load);
            this.WebSiteGroupBox.ResumeLayout(false);
            this.WebSiteGroupBox.PerformLayout();
            this.MailServerGroupBox.ResumeLayout(false);
            this.MailServerGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.MailingFromGroupBox.ResumeLayout(false);
            this.MailingFromGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
