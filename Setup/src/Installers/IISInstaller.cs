/*
 * Runs an installer step that checks for IIS 7 or later, ASP.NET, and the IIS management assembly.
 * If any is missing, it asks the user through UserInteraction whether to install IIS features with
 * pkgmgr.exe. Install reads SystemInfo.Current, and InstallOnIIS tests the three conditions in
 * order, stopping at the first failure with a prompt specific to it. AskInstallIIS runs InstallIIS
 * only if the user confirms, and InstallIIS chooses a feature list based on the Windows version. A
 * non-zero pkgmgr exit code is logged but not thrown.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using System.Reflection;

namespace Setup.Installers
{
    /// <summary>
    /// Installs IIS7 or IIS8
    /// </summary>
    public class IISInstaller : InstallerBase
    {
        private UserInteraction _interaction;
                
        public IISInstaller(UserInteraction interaction)
        {
            _interaction = interaction;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // An IISVersion above 6 counts as installed. A value of 6 (IIS 6) or lower leads to
            // the IIS install prompt.
            var iisInstalled = SystemInfo.Current.IISVersion > 6;
            var aspnetInstalled = SystemInfo.Current.AspNetEnabled;
            InstallOnIIS(iisInstalled, aspnetInstalled);
        }

        /// <summary>
        /// Checks for IIS and ASP.NET status, and offers to install any missing features.
        /// </summary>
        private void InstallOnIIS(bool iisInstalled, bool aspnetInstalled)
        {
            //IIS 7 or 8
            Context.LogMessage("Checking IIS and ASP.NET status on Vista/Win7 or WS2008.");

            // Each failed check returns at once, so a machine lacking both IIS and ASP.NET sees
            // only the IIS prompt. Whichever prompt is confirmed, the same full feature install
            // runs.
            if (!iisInstalled)
            {
                Context.LogMessage("IIS is not installed.");
                AskInstallIIS(Settings.InstallIIS7);
                return;
            }
            if (!aspnetInstalled)
            {
                Context.LogMessage("ASPNET is not enabled.");
                AskInstallIIS(Settings.InstallASPNETonIIS7);
                return;
            }
            // Probes for the management assembly by its full strong name. Any load failure counts
            // as not available.
            if (!IsAvailable("Microsoft.Web.Administration, Version=7.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"))
            {
                Context.LogMessage("IIS Management components are not installed.");
                AskInstallIIS(Settings.ReinstallIIS7);
                return;
            }

            Context.LogMessage("IIS and ASP.NET are installed.");
        }

        private void AskInstallIIS(string message)
        {
            if (_interaction.UserConfirms(message))
            {
                InstallIIS();
            }
        }

        private bool IsAvailable(string assemblyString)
        {
            try
            {
                // ReflectionOnlyLoad reads metadata without running code. If the assembly cannot
                // be found it throws, and the catch returns false without logging.
                var assemblyFound = Assembly.ReflectionOnlyLoad(assemblyString) != null;
                Context.LogMessage("'" + assemblyString + "' is " + (assemblyFound ? "" : "not ") + "available.");

                return assemblyFound;
            }
            catch
            {
                return false;
            }
        }

        private void InstallIIS()
        {
            // Use IIS 8 components for Windows 8 (or later)
            if(Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2))
            {
                // Reached for Windows version 6.2 and later, for example 6.3 or 10.0. Versions 6.0
                // and 6.1 take the IIS 7 branch.
                InternalInstallIIS8();
            }
            else // IIS 7.0
            {
                InternalInstallIIS7();
            }
        }

        private void InternalInstallIIS7()
        {
            // pkgmgr /iu installs every semicolon-separated feature named after the colon.
            ProcessStartInfo pkgStart = new ProcessStartInfo("pkgmgr.exe",
            "/iu:IIS-WebServerRole;IIS-WebServer;IIS-CommonHttpFeatures;IIS-StaticContent;IIS-DefaultDocument;"
            + "IIS-HttpErrors;IIS-HttpRedirect;IIS-ApplicationDevelopment;IIS-ASPNET;IIS-NetFxExtensibility;IIS-ISAPIExtensions;IIS-ISAPIFilter;"
            + "IIS-HealthAndDiagnostics;IIS-HttpLogging;IIS-RequestMonitor;IIS-HttpTracing;IIS-Security;"
            + "IIS-BasicAuthentication;IIS-WindowsAuthentication;IIS-URLAuthorization;IIS-RequestFiltering;"
            + "IIS-Performance;IIS-HttpCompressionStatic;IIS-WebServerManagementTools;IIS-ManagementConsole;"
            + "IIS-ManagementScriptingTools;WAS-WindowsActivationService;WAS-ProcessModel;WAS-NetFxEnvironment;IIS-IIS6ManagementCompatibility;"
            + "WAS-ConfigurationAPI;IIS-Metabase;IIS-WindowsAuthentication");

            Context.LogMessage("Installing IIS with executable: " + pkgStart.FileName);
            Context.LogMessage("Installing IIS with arguments: " + pkgStart.Arguments);

            // Process.ExitCode throws unless the process has exited, so the next line relies on
            // this call returning a process that has finished.
            Process process = pkgStart.RunProcessWithResponsiveUI();

            if (process.ExitCode != 0)
                Context.LogMessage("IIS installation exited with status " + process.ExitCode);
        }

        private void InternalInstallIIS8()
        {
            // Differs from the IIS 7 list in using the .NET 4.5 ASP.NET features and in adding the
            // WCF HTTP, TCP and Pipe activation features.
            ProcessStartInfo pkgStart = new ProcessStartInfo("pkgmgr.exe",
            "/iu:IIS-WebServerRole;IIS-WebServer;IIS-CommonHttpFeatures;IIS-StaticContent;IIS-DefaultDocument;"
            + "IIS-HttpErrors;IIS-HttpRedirect;IIS-ApplicationDevelopment;NetFx4Extended-ASPNET45;IIS-ASPNET45;IIS-NetFxExtensibility45;"
            + "IIS-ISAPIExtensions;IIS-ISAPIFilter;"
            + "IIS-HealthAndDiagnostics;IIS-HttpLogging;IIS-RequestMonitor;IIS-HttpTracing;IIS-Security;"
            + "IIS-BasicAuthentication;IIS-WindowsAuthentication;IIS-URLAuthorization;IIS-RequestFiltering;"
            + "IIS-Performance;IIS-HttpCompressionStatic;IIS-WebServerManagementTools;IIS-ManagementConsole;"
            + "IIS-ManagementScriptingTools;WAS-WindowsActivationService;WAS-ProcessModel;WAS-NetFxEnvironment;IIS-IIS6ManagementCompatibility;"
            + "WAS-ConfigurationAPI;IIS-Metabase;IIS-WindowsAuthentication;WCF-HTTP-Activation45;WCF-TCP-Activation45;WCF-Pipe-Activation45;");

            Context.LogMessage("Installing IIS with executable: " + pkgStart.FileName);
            Context.LogMessage("Installing IIS with arguments: " + pkgStart.Arguments);

            Process process = pkgStart.RunProcessWithResponsiveUI();

            if (process.ExitCode != 0)
                Context.LogMessage("IIS installation exited with status " + process.ExitCode);
        }

        public override string ToString()
        {
            // Returns progress text for users rather than an identifier.
            return "Updating Internet Information Services. This may take several minutes.";
        } 
    }
}
