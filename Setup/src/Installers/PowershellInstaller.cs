using System.Collections;
using System.Diagnostics;
using System.IO;

namespace Setup.Installers
{
    /// <summary>
    /// Makes sure Windows PowerShell is installed, which the setup and configuration of the
    /// product depend on: offers to install the redistributable for this system from the
    /// "Powershell Redist" folder, and cancels without it.
    /// </summary>
    public class PowershellInstaller : InstallerBase
    {
        private UserInteraction _interaction;

        public PowershellInstaller(UserInteraction interaction)
        {
            _interaction = interaction;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (SystemInfo.TryGetRegistryValue<int>(Settings.PowershellInstallKey, "Install", 0) == 1)
            {
                Context.LogMessage("Windows PowerShell is installed.");
                return;
            }
            Context.LogMessage("Windows PowerShell is not installed.");

            SystemInfo systemInfo = SystemInfo.Current;
            if (systemInfo.OS == SystemInfo.OSVersion.Unknown)
                Cancel(Settings.CannotDetermineVersionNumber);
            // Windows Server 2008 has PowerShell as a feature of its own, not as a redistributable.
            if (systemInfo.OS == SystemInfo.OSVersion.Windows2008)
            {
                _interaction.ShowErrorMessage(Settings.PowershellRequiredOnWindows2008);
                throw new CancelInstallationException(Settings.CannotContinueWithoutPowershell);
            }
            string redist = GetRedistributable(systemInfo);
            if (redist == null)
                Cancel(string.Format(Settings.UnsupportedOsMessage, systemInfo.OS));

            if (!_interaction.UserConfirms(Settings.PowershellConfirmMessage))
                throw new CancelInstallationException(Settings.CannotContinueWithoutPowershell);

            string path = Path.Combine(Settings.RedistFolder, redist);
            if (!File.Exists(path))
                Cancel(string.Format(Settings.FailedToLocatePowershellFormat, redist));

            Context.LogMessage(Settings.InstallingPowershell);
            // An .msu update package is installed by the Windows Update standalone installer.
            ProcessStartInfo startInfo = path.EndsWith(".msu")
                ? new ProcessStartInfo("wusa.exe", "\"" + Path.GetFullPath(path) + "\" /quiet /norestart")
                : new ProcessStartInfo(Path.GetFullPath(path), "/quiet /norestart");
            int exitCode = startInfo.RunProcessWithResponsiveUI().ExitCode;
            if (exitCode == MsiInstaller.ErrorSuccessRebootRequired)
            {
                RebootMonitor.RequestReboot(Context);
            }
            else if (exitCode != 0)
            {
                Context.LogMessage("The PowerShell installation exited with status " + exitCode);
                Cancel(Settings.PowershellAbortMessage);
            }
        }

        /// <summary>
        /// The redistributable for the system and bitness; null for a system that has none.
        /// </summary>
        internal static string GetRedistributable(SystemInfo systemInfo)
        {
            switch (systemInfo.OS)
            {
                case SystemInfo.OSVersion.WindowsXP:
                    return systemInfo.Is64Bit ? Constants.w2k3Xp_64Bit : Constants.xp_32Bit;
                case SystemInfo.OSVersion.Windows2003:
                    return systemInfo.Is64Bit ? Constants.w2k3Xp_64Bit : Constants.w2k3_32Bit;
                case SystemInfo.OSVersion.WindowsVista:
                    return systemInfo.Is64Bit ? Constants.vista_64Bit : Constants.vista_32Bit;
                default:
                    return null;
            }
        }

        private void Cancel(string message)
        {
            Context.LogMessage(message);
            _interaction.ShowErrorMessage(message);
            throw new CancelInstallationException(message);
        }

        public override string ToString()
        {
            return "Checking Windows PowerShell";
        }
    }
}
