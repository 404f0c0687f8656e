/*
 * Collects the setup program's fixed texts as internal compile-time constants: message-box
 * captions and wording, a registry key path, package and folder names, log file names and one
 * Windows product-type value. Because they are const, each value is copied into the code that uses
 * it when the assembly is built, so an edit takes effect only after a rebuild. Entries holding {0}
 * are composite format strings that expect exactly one argument for String.Format.
 */
using System.Linq;

namespace Setup
{
    public static class Constants
    {
        /// <summary>
        /// Caption for every message box that ServiceStopper and Splash show.
        /// </summary>
        internal const string messageBoxCaption = "EPiServer CMS Setup";
        internal const string epiSharedAbortMessage = "EPiServer Shared Services failed to install. Aborting the installation.";
        internal const string epiCMSAbortMessage = "EPiServer CMS failed to install. Aborting the installation.";
        internal const string setupComplete = "EPiServer CMS has been successfully installed";
        internal const string powershellConfirmMessage = "Windows Powershell is not installed on this system. EPiServer CMS setup and configuration is depending on Windows Powershell. Do you want to install Powershell?";
        internal const string powershellAbortMessage = "Windows Powershell failed to install. Aborting the installation.";
        /// <summary>
        /// Format string whose single {0} placeholder receives the operating system name.
        /// </summary>
        internal const string unsupportedOsMessage = "{0} is not a supported operating system for EPiServer CMS";
        internal const string cannotContinueWithoutPowershellMessage = "Cannot continue install, need powershell.";
        /// <summary>
        /// The embedded \r\n pairs are Windows line breaks, so a message box shows this text over
        /// three lines.
        /// </summary>
        internal const string powershellRequiredOnWindows2008 = "The installation requires Windows Powershell. To install Powershell on Windows Server 2008: \r\n- Either use 'Turn Windows features on or off' in the Control Panel \r\n- Or run 'pkgmgr /iu:MicrosoftWindowsPowerShell' from the command line";
        internal const string cannotDetermineVersionNumber = "Failed to determine operating system version, please consult log files.";

        /// <summary>
        /// Includes the hive name, so this is a full key path and not a subkey to open under
        /// Registry.LocalMachine.
        /// </summary>
        internal const string powershellInstallKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\PowerShell\1";

        /// <summary>
        /// Package file names without any folder; the x86 or x64 part of each name marks the
        /// processor architecture, and w2k3Xp_64Bit names two Windows releases in one file.
        /// </summary>
        internal const string vista_32Bit = "Windows6.0-KB928439-x86.msu";
        internal const string vista_64Bit = "Windows6.0-KB928439-x64.msu";
        internal const string xp_32Bit = "WindowsXP-KB926139-x86-ENU.exe";
        internal const string w2k3Xp_64Bit = "WindowsServer2003.WindowsXP-KB926139-x64-ENU.exe";
        internal const string w2k3_32Bit = "WindowsServer2003-KB926139-x86-ENU.exe";

        /// <summary>
        /// Same value as the Windows VER_NT_WORKSTATION product type, which
        /// OSVERSIONINFOEX.wProductType holds on client editions.
        /// </summary>
        internal const int VER_NT_WORKSTATION = 0x0000001;        
        /// <summary>
        /// Relative folder name that contains a space, so a command line built from it needs
        /// quoting.
        /// </summary>
        internal const string redistFolder = "Powershell Redist";
        
        /// <summary>
        /// Bare file names with no directory, so they resolve against whatever folder the program
        /// is using as its current one.
        /// </summary>
        internal const string logFile = "Setup.log";
        internal const string logFileMsi = "Setup.msi.log";

        /// <summary>
        /// Ends in a line break, and dotNetVersion and osVersion begin with "- ", so when they are
        /// appended after it they read as list items.
        /// </summary>
        internal const string cannotInstall = "Cannot continue installation due to: \r\n";
        internal const string dotNetVersion = @"- The installation requires the .NET Framework 3.5 Service Pack 1 to be installed";
        internal const string osVersion = "- The installation is not supported on this version and service pack of Windows. The following versions are supported:  \r\n   Windows XP with Service Pack 3\r\n   Windows Server 2003 with Service Pack 2\r\n   Windows Vista with Service Pack 1\r\n   Windows Server 2008";
        /// <summary>
        /// Worded as a yes/no question; {0} receives the SQL Server instance name.
        /// </summary>
        internal const string updateSqlServerAuthenticationFormat = "SQL Server instance {0} is not configured to use Mixed Mode authentication. In order to run the example site this needs to be enabled. Enable Mixed Mode authentication (SQL Server will be restarted)?";

        /// <summary>
        /// These texts are questions: the IIS7 ones offer an automatic install, while the IIS6 ones
        /// only ask whether to continue without it.
        /// </summary>
        internal const string installIIS7 = "Internet Information Services 7 does not seem to be installed. Install automatically?";
        internal const string reinstallIIS7 = "All required features of Internet Information Services 7 does not seem to be installed. Install automatically?";
        internal const string installASPNETonIIS7 = "ASP.NET does not seem to be installed. Install automatically?";
        internal const string installIIS6 = "Internet Information Services does not seem to be installed. You need to install it manually through 'Add/Remove Windows Components' in the Control Panel. Continue anyway (EPiServer might not work properly)?";
        internal const string installASPNETonIIS6 = "ASP.NET does not seem to be installed. Usually this can be installed with the command line 'aspnet_regiis /i'. Continue anyway (EPiServer might not work properly)?";
        internal const string installationCancelled = "Installation cancelled.";

        /// <summary>
        /// Each {0} receives a file name.
        /// </summary>
        internal const string failedToLocateMsiFormat = "Failed to locate installer MSI '{0}'";
        internal const string installingMsiFormat = "Installing '{0}'...";

        internal const string failedToLocatePowershellFormat = "Failed to locate powershell redist '{0}'";
        internal const string installingPowershell = "Installing Microsoft Windows PowerShell. This might take several minutes.";

        internal const string rebootRequired = "You now need to reboot your computer to finalize the installation.";
    }
}
