using System;

namespace Setup
{
    /// <summary>
    /// The texts and names the setup uses; each one that Constants holds is read from there.
    /// </summary>
    public static class Settings
    {
        private static readonly string[] osVersionLines = Constants.osVersion.Split(new[] { "\r\n" }, StringSplitOptions.None);

        /// <summary>
        /// Product name written in the headers of the install log.
        /// </summary>
        public static string CurrentProduct { get; set; }

        public static string MessageBoxCaption { get { return Constants.messageBoxCaption; } }
        public static string EPiSharedAbortMessage { get { return Constants.epiSharedAbortMessage; } }
        public static string AbortMessage { get { return Constants.epiCMSAbortMessage; } }
        public static string SetupComplete { get { return Constants.setupComplete; } }
        public static string PowershellConfirmMessage { get { return Constants.powershellConfirmMessage; } }
        public static string PowershellAbortMessage { get { return Constants.powershellAbortMessage; } }
        public static string UnsupportedOsMessage { get { return Constants.unsupportedOsMessage; } }
        public static string CannotContinueWithoutPowershell { get { return Constants.cannotContinueWithoutPowershellMessage; } }
        public static string PowershellRequiredOnWindows2008 { get { return Constants.powershellRequiredOnWindows2008; } }
        public static string CannotDetermineVersionNumber { get { return Constants.cannotDetermineVersionNumber; } }
        public static string PowershellInstallKey { get { return Constants.powershellInstallKey; } }
        public static string RedistFolder { get { return Constants.redistFolder; } }
        public static string LogFile { get { return Constants.logFile; } }
        public static string LogFileMsi { get { return Constants.logFileMsi; } }

        /// <summary>
        /// Format string whose {0} is the list of "- " reason lines; asked as a yes/no question.
        /// </summary>
        public static string MissingComponents { get { return Constants.cannotInstall + "{0}\r\nDo you want to continue anyway?"; } }
        public static string DotNetVersion { get { return Constants.dotNetVersion; } }

        /// <summary>
        /// The heading line of the supported-versions text, and its line for each version.
        /// </summary>
        public static string UnsupportedOsVersionHeader { get { return osVersionLines[0]; } }
        public static string UnsupportedOsVersionXP { get { return osVersionLines[1]; } }
        public static string UnsupportedOsVersion2003 { get { return osVersionLines[2]; } }
        public static string UnsupportedOsVersionVista { get { return osVersionLines[3]; } }

        /// <summary>
        /// An unlisted system gets the whole list of supported versions.
        /// </summary>
        public static string UnknownOSVersion { get { return Constants.osVersion; } }

        /// <summary>
        /// The unsupported-system message for the system this runs on.
        /// </summary>
        public static string UnsupportedOSVersion { get { return string.Format(Constants.unsupportedOsMessage, SystemInfo.Current.OS); } }

        public static string UpdateSqlServerAuthenticationFormat { get { return Constants.updateSqlServerAuthenticationFormat; } }
        public static string InstallIIS7 { get { return Constants.installIIS7; } }
        public static string ReinstallIIS7 { get { return Constants.reinstallIIS7; } }
        public static string InstallASPNETonIIS7 { get { return Constants.installASPNETonIIS7; } }
        public static string InstallIIS6 { get { return Constants.installIIS6; } }
        public static string InstallASPNETonIIS6 { get { return Constants.installASPNETonIIS6; } }
        public static string InstallationCancelled { get { return Constants.installationCancelled; } }
        public static string FailedToLocateMsiFormat { get { return Constants.failedToLocateMsiFormat; } }
        public static string InstallingMsiFormat { get { return Constants.installingMsiFormat; } }
        public static string FailedToLocatePowershellFormat { get { return Constants.failedToLocatePowershellFormat; } }
        public static string InstallingPowershell { get { return Constants.installingPowershell; } }
        public static string RebootRequired { get { return Constants.rebootRequired; } }

        /// <summary>
        /// Format string whose {0} is the MSI, {1} the exit code of msiexec and {2} its log file.
        /// </summary>
        public static string InstallFailedFormat { get { return "'{0}' failed to install (exit code {1}). See the log file '{2}'."; } }
    }
}
