/*
 * Runs a prerequisite step that sorts SystemInfo's OS into three outcomes. Windows XP and Server
 * 2003 show an error and cancel at once. Vista without a service pack, or any OS outside the
 * accepted list, adds error text, after which Install asks whether to go on and cancels if the
 * user refuses. Vista SP1 or later, Server 2008, 2008 R2, 7, 8 and Server 2012 pass silently.
 */
using System.Text;

namespace Setup.Installers
{
    public class OsVersionPrerequisiteChecker : InstallerBase
    {
        private SystemInfo _systemInfo;
        private UserInteraction _interaction;

        public OsVersionPrerequisiteChecker(UserInteraction interaction)
        {
            _systemInfo = SystemInfo.Current;
            _interaction = interaction;
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            var errors = new StringBuilder();

            //OS Version
            CheckOsVersion(errors);

            if (errors.Length > 0)
            {
                var message = string.Format(Settings.MissingComponents, errors);
                if (!_interaction.UserConfirms(message))
                {
                    throw new CancelInstallationException(Settings.InstallationCancelled);
                }
            }
        }

        /// <summary>
        /// Check OS
        /// * XP and WS2003 not supported by .NET 4.5
        /// * Vista needs SP1
        /// * Windows 2008, Windows 7, Windows 2008 R2, Windows 8 and Windows 2012 are accepted.
        /// </summary>
        private void CheckOsVersion(StringBuilder errors)
        {
            if (_systemInfo.OS == SystemInfo.OSVersion.WindowsXP || _systemInfo.OS == SystemInfo.OSVersion.Windows2003)
            {
                Context.LogMessage("Not supported WinXP and WS2003.");
                _interaction.ShowErrorMessage(Settings.UnsupportedOSVersion);
                // Throwing here, inside CheckOsVersion, means the confirmation prompt in Install
                // is never shown for these systems.
                throw new CancelInstallationException(Settings.UnsupportedOSVersion);
            }

            if (_systemInfo.OS == SystemInfo.OSVersion.WindowsVista) {
                // Service pack 0 appends two lines, the header and the Vista text. Service pack 1
                // or later returns with no error.
                if (_systemInfo.ServicePack < 1) {
                    errors.AppendLine(Settings.UnsupportedOsVersionHeader)
                    .AppendLine(Settings.UnsupportedOsVersionVista);
                }
                return;
            }

            if(_systemInfo.OS == SystemInfo.OSVersion.Windows2008) {
                return;
            }
            if (_systemInfo.OS == SystemInfo.OSVersion.Windows2008R2)
            {
                return;
            }
            if (_systemInfo.OS == SystemInfo.OSVersion.Windows7)
            {
                return;
            }
            if(_systemInfo.OS == SystemInfo.OSVersion.Windows8) {
                return;
            }
            if (_systemInfo.OS == SystemInfo.OSVersion.Windows2012)
            {
                return;
            }

            // Any OS value not matched above, including later Windows releases, ends here. The
            // user is warned but may continue.
            Context.LogMessage("Unknown OS " + _systemInfo.OS);

            errors.AppendLine(Settings.UnknownOSVersion);
        }

        public override string ToString()
        {
            return "Checking OS Version";
        }
    }
}
