using System;
using System.Windows.Forms;
using EPiServer.Install.UI.Controls;
using System.IO;

namespace EPiServer.Mail.Install.Controls
{
    /// <summary>
    /// Site-creation wizard page that adds a CMS assembly version check to the base input
    /// validation.
    /// </summary>
    public class CreateMailSiteControl : CreateWebSiteControl
    {
        #region Construction and disposal

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="wizard"></param>
        public CreateMailSiteControl(EPiServer.Install.UI.WizardBase wizard)
            : base(wizard)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Protected/internal methods

        /// <summary>
        /// Validates user input.
        /// </summary>
        /// <returns></returns>
        protected override bool ValidateInput()
        {
            // Both checks always run, with no short-circuit, so each can set its own error marker.
            // ret means "some check failed", and the method returns true only if both pass.
            bool ret = !base.ValidateInput();

            ret |= !ValidateCMSAssemblyVersion();

            return !ret;
        }

        #endregion

        #region Private fields and methods

        /// <summary>
        /// To confirm the EPiServer.dll is within the valid range
        /// of (5.1, 6.0)
        /// </summary>
        /// <returns></returns>
        private bool ValidateCMSAssemblyVersion()
        {
            // Built from the trimmed site path, e.g. C:\Sites\Mail gives
            // C:\Sites\Mail\bin\EPiServer.dll.
            string cmsFile = SitePathTextBoxControl.Text.Trim() + "\\bin\\EPiServer.dll";
            // A site without EPiServer.dll passes this check; only an existing assembly is
            // version-checked.
            bool exists = File.Exists(cmsFile);
            if (!exists)
                return true;

            try
            {
                // Reads the assembly's metadata without running its code. A file that cannot be
                // loaded throws and ends up in the catch below.
                string cmsAssemblyVersion = System.Reflection.Assembly.ReflectionOnlyLoadFrom(cmsFile).GetName().Version.ToString();
                //minVersion is 5.1 and maxVersion is 6.0
                if (!MatchAssembly(new Version(cmsAssemblyVersion), new Version("5.1"), new Version("6.0")))
                {
                    // The error is attached to the site path box and shows the version that was
                    // found.
                    this.ErrorProviderControl.SetError(SitePathTextBoxControl, string.Format(Properties.Resources.InvalidAssemblyVersion, cmsAssemblyVersion));
                    return false;
                }
            }
            catch (Exception)
            {
                this.ErrorProviderControl.SetError(SitePathTextBoxControl, Properties.Resources.FailureReadingAssemblyVersion);
                return false;
            }

            return true;
        }

        public static bool MatchAssembly(Version currentVersion, Version minVersion, Version maxVersion)
        {
            return currentVersion >= minVersion && currentVersion < maxVersion;
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
