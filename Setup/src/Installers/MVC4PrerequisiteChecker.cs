/*
 * Runs a prerequisite step that shows an error and throws CancelInstallationException when
 * SystemInfo reports that ASP.NET MVC 4 is not installed. Unlike the OS and runtime checks, it
 * gives the user no option to continue.
 */
namespace Setup.Installers
{
    public class MVC4PrerequisiteChecker : InstallerBase
    {
        private SystemInfo _systemInfo;
        private UserInteraction _interaction;

        public MVC4PrerequisiteChecker(UserInteraction interaction)
        {
            _systemInfo = SystemInfo.Current;
            _interaction = interaction;
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (!_systemInfo.MVC4Installed)
            {
                _interaction.ShowErrorMessage(Settings.MVC4Required);
                throw new CancelInstallationException(Settings.InstallationCancelled);
            }
        }

        public override string ToString()
        {
            return "Checking ASP.NET MVC 4";
        }
    }
}
