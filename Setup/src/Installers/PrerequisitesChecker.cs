/*
 * Runs before the rest of installation, collects every unmet environment requirement into one
 * message, and asks the user whether to continue. The OS and .NET checks each append lines to a
 * shared StringBuilder. The user is prompted only if something was appended, and declining throws
 * CancelInstallationException to stop the install. Accepting lets installation go ahead on the
 * unsupported environment.
 */
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.Text;

namespace Setup.Installers
{
    /// <summary>
    /// Installer that checks that server has supported environment
    /// before calling rest of installation process.
    /// </summary>
    public class PrerequisitesChecker : InstallerBase
    {
        /// <summary>
        /// Taken from SystemInfo.Current at construction; both checks read OS, service pack and
        /// .NET levels from it.
        /// </summary>
        private SystemInfo _systemInfo;
        private UserInteraction _interaction;

        /// <summary>
        /// Creates new PrerequisitesChecker
        /// </summary>
        public PrerequisitesChecker(UserInteraction interaction)
        {
            _systemInfo = SystemInfo.Current;
            _interaction = interaction;
        }

        /// <summary>
        /// Checks prerequisites.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            StringBuilder errors = new StringBuilder();
            CheckOsVersion(errors);
            CheckDotNetFrameworkVersion(errors);

            if (errors.Length > 0)
            {
                // The accumulated error lines are inserted into the Settings.MissingComponents
                // template as its first argument.
                string question = string.Format(Settings.MissingComponents, errors);
                if (!_interaction.UserConfirms(question))
                    throw new CancelInstallationException(Settings.InstallationCancelled);
            }
        }

        private void CheckDotNetFrameworkVersion(StringBuilder errors)
        {
            int servicePack = _systemInfo.DotNet35ServicePackLevel();
            // Requires at least service pack 1 of .NET Framework 3.5; a reported level of 0, for
            // example, adds the DotNetVersion message.
            if (servicePack < 1)
            {
                Trace.WriteLine("Unsupported .NET Framework 3.5 SP level: " + servicePack);
                errors.AppendLine(Settings.DotNetVersion);
            }
        }

        private void CheckOsVersion(StringBuilder errors)
        {
            // Each older OS listed here has its own minimum service pack: XP needs 3, 2003 needs 2
            // and Vista needs 1. For example, XP SP2 appends the header followed by the
            // XP-specific line.
            if (_systemInfo.OS == SystemInfo.OSVersion.WindowsXP)
            {
                if (_systemInfo.ServicePack < 3)
                    errors.AppendLine(Settings.UnsupportedOsVersionHeader).AppendLine(Settings.UnsupportedOsVersionXP);
            }
            else if (_systemInfo.OS == SystemInfo.OSVersion.Windows2003)
            {
                if (_systemInfo.ServicePack < 2)
                    errors.AppendLine(Settings.UnsupportedOsVersionHeader).AppendLine(Settings.UnsupportedOsVersion2003);
            }
            else if (_systemInfo.OS == SystemInfo.OSVersion.WindowsVista)
            {
                if (_systemInfo.ServicePack < 1)
                    errors.AppendLine(Settings.UnsupportedOsVersionHeader).AppendLine(Settings.UnsupportedOsVersionVista);
            }
            else if (_systemInfo.OS == SystemInfo.OSVersion.Windows2008 ||
                _systemInfo.OS == SystemInfo.OSVersion.Windows2008R2 ||
                _systemInfo.OS == SystemInfo.OSVersion.Windows7)
            {
                //All service packs are supported.
            }
            else
            {
                // Any OS value not matched above is reported as unknown, so it always triggers the
                // user prompt.
                errors.AppendLine(Settings.UnknownOSVersion);
            }
        }

        /// <summary>
        /// Gets installation state name.
        /// </summary>
        public override string ToString()
        {
            return "Checking Pre-Requisites";
        }
    }
}
