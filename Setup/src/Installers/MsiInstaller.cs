using System.Collections;
using System.Diagnostics;
using System.IO;

namespace Setup.Installers
{
    /// <summary>
    /// How much of its own UI msiexec shows.
    /// </summary>
    public enum MsiInteractionMode
    {
        /// <summary>A progress bar with a cancel button (/qb).</summary>
        Basic,
        /// <summary>A progress bar only (/passive).</summary>
        Passive,
        /// <summary>No UI at all (/quiet).</summary>
        Quiet
    }

    /// <summary>
    /// Whether the package is installed, upgraded over an installed version, or either; and
    /// whether a failure ends the installation.
    /// </summary>
    public enum MsiUpgradeMode
    {
        /// <summary>Installs the package; a failure aborts.</summary>
        Install,
        /// <summary>Reinstalls over the installed version; a failure (not installed) goes on.</summary>
        Upgrade,
        /// <summary>Installs, or upgrades when another version is installed; a failure aborts.</summary>
        InstallOrUpgrade,
        /// <summary>As InstallOrUpgrade, but a failure goes on.</summary>
        AllowContinueOnFailure
    }

    /// <summary>
    /// Installs one MSI package with msiexec, writing msiexec's own log to the given file.
    /// </summary>
    public class MsiInstaller : InstallerBase
    {
        internal const int ErrorSuccessRebootRequired = 3010;
        /// <summary>
        /// msiexec's exit code when another version of the product is installed.
        /// </summary>
        internal const int ErrorProductVersion = 1638;

        private string _msiPath;
        private string _abortMessage;
        private MsiInteractionMode _interactionMode;
        private MsiUpgradeMode _upgradeMode;
        private string _logFile;
        private bool _reboot;
        private bool _wait;
        private UserInteraction _interaction;
        private string _installFailedFormat;

        public MsiInstaller(string msiPath, string abortMessage, MsiInteractionMode interactionMode, MsiUpgradeMode upgradeMode,
            string logFile, bool reboot, bool wait, UserInteraction interaction, string installFailedFormat)
        {
            // Written with backslashes; on Windows this changes nothing.
            _msiPath = msiPath.Replace('\\', Path.DirectorySeparatorChar);
            _abortMessage = abortMessage;
            _interactionMode = interactionMode;
            _upgradeMode = upgradeMode;
            _logFile = logFile;
            _reboot = reboot;
            _wait = wait;
            _interaction = interaction;
            _installFailedFormat = installFailedFormat;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (!File.Exists(_msiPath))
            {
                string missing = string.Format(Settings.FailedToLocateMsiFormat, _msiPath);
                Context.LogMessage(missing);
                _interaction.ShowErrorMessage(missing);
                throw new CancelInstallationException(missing);
            }

            int exitCode = RunMsiexec(_upgradeMode == MsiUpgradeMode.Upgrade);
            if (exitCode == ErrorProductVersion &&
                (_upgradeMode == MsiUpgradeMode.InstallOrUpgrade || _upgradeMode == MsiUpgradeMode.AllowContinueOnFailure))
            {
                Context.LogMessage("Another version of '" + _msiPath + "' is installed; upgrading it.");
                exitCode = RunMsiexec(true);
            }

            if (exitCode == ErrorSuccessRebootRequired)
            {
                RebootMonitor.RequestReboot(Context);
            }
            else if (exitCode != 0)
            {
                Context.LogMessage(string.Format(_installFailedFormat, _msiPath, exitCode, _logFile));
                if (_upgradeMode == MsiUpgradeMode.Upgrade || _upgradeMode == MsiUpgradeMode.AllowContinueOnFailure)
                {
                    Context.LogMessage("Continuing the installation.");
                    return;
                }
                _interaction.ShowErrorMessage(_abortMessage);
                throw new CancelInstallationException(_abortMessage);
            }
        }

        /// <summary>
        /// Runs msiexec and gives its exit code; 0 when it is not waited for.
        /// </summary>
        private int RunMsiexec(bool upgrade)
        {
            var startInfo = new ProcessStartInfo("msiexec.exe", GetArguments(upgrade));
            Context.LogMessage("Running: " + startInfo.FileName + " " + startInfo.Arguments);
            if (!_wait)
            {
                startInfo.UseShellExecute = false;
                Process.Start(startInfo);
                return 0;
            }
            return startInfo.RunProcessWithResponsiveUI().ExitCode;
        }

        /// <summary>
        /// The msiexec command line: the package, the UI level, the verbose log file, and on an
        /// upgrade the reinstall of all features over the installed version.
        /// </summary>
        internal string GetArguments(bool upgrade)
        {
            string arguments = "/i \"" + _msiPath + "\" " + GetInteractionSwitch(_interactionMode);
            if (upgrade)
                arguments += " REINSTALL=ALL REINSTALLMODE=vomus";
            if (!string.IsNullOrEmpty(_logFile))
                arguments += " /l*v \"" + _logFile + "\"";
            if (!_reboot)
                arguments += " /norestart";
            return arguments;
        }

        private static string GetInteractionSwitch(MsiInteractionMode mode)
        {
            switch (mode)
            {
                case MsiInteractionMode.Basic:
                    return "/qb";
                case MsiInteractionMode.Passive:
                    return "/passive";
                default:
                    return "/quiet";
            }
        }

        public override string ToString()
        {
            return string.Format(Settings.InstallingMsiFormat, Path.GetFileName(_msiPath));
        }
    }
}
