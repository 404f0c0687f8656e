/*
 * Holds a caller-supplied licence form and shows it modally when the step runs; the dialog result
 * alone decides whether the installation goes on.
 */
using System.Collections;
using System.Windows.Forms;
using Setup.Forms;

namespace Setup.Installers
{
    /// <summary>
    /// First step: shows the licence; a declined licence cancels the installation before
    /// anything on the machine is changed.
    /// </summary>
    public class LicenseDisplayer : InstallerBase
    {
        private UserInteraction _interaction;
        private LicenseForm _licenseForm;

        public LicenseDisplayer(UserInteraction interaction, LicenseForm licenseForm)
        {
            _interaction = interaction;
            _licenseForm = licenseForm;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Any result but OK counts as declining, including closing the window, which the form
            // maps to Cancel; the thrown message is the general cancellation text.
            if (_licenseForm.ShowDialog() != DialogResult.OK)
            {
                Context.LogMessage("The licence was declined.");
                throw new CancelInstallationException(Settings.InstallationCancelled);
            }
            Context.LogMessage("The licence was accepted.");
        }

        public override string ToString()
        {
            return "Licence agreement";
        }
    }
}
