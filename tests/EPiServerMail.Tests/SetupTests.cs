/*
 * Tests the setup bootstrapper's steps on Mono, with stubs for the programs, dialogs and system
 * information those steps rely on. Every test class is in one collection with parallel runs turned
 * off, because the tests change process-wide state. SetupTestBase gives each test a temp folder
 * that becomes the current directory, with its bin folder placed first on PATH. Program writes
 * shell scripts there that log their name and arguments to a "calls" file and exit with a chosen
 * code. Message boxes are answered from Answer and recorded in Questions or Messages. Registry
 * keys are tracked for removal. Tests set SystemInfo.Current to an invented system, call Run, and
 * then assert on the calls, questions, messages and registry values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using EPiServer.Business.Overlook.SetupBootstrapper;
using Microsoft.Win32;
using Setup;
using Setup.Forms;
using Setup.Installers;
using Xunit;

namespace EPiServerMail.Tests
{
    /// <summary>
    /// The setup's steps, each run directly with a context of its own (Mono's Installer.Install
    /// runs no child installer). They share the current system, directory, PATH and registry, so
    /// they run one at a time. Forms need an X display (DISPLAY, e.g. Xvfb :99).
    /// </summary>
    [CollectionDefinition("Setup", DisableParallelization = true)]
    public class SetupCollection { }

    /// <summary>
    /// A working folder with programs of the test's own on PATH, which record their arguments and
    /// exit with the code the test gives; answers the user's questions; sets registry values and
    /// takes them away again.
    /// </summary>
    public abstract class SetupTestBase : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body changes the directory and PATH, so
        /// these hold the values Dispose must restore.
        /// </summary>
        private readonly string _oldDirectory = Environment.CurrentDirectory;
        private readonly string _oldPath = Environment.GetEnvironmentVariable("PATH");
        /// <summary>
        /// Every key set or cleaned goes here, so Dispose can remove it.
        /// </summary>
        private readonly List<string> _registryKeys = new List<string>();

        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> Questions = new List<string>();
        protected readonly List<string> Messages = new List<string>();
        protected bool Answer = true;
        protected readonly UserInteraction Ui = new UserInteraction();
        /// <summary>
        /// One context is shared by every Run in a test, so a step can see what an earlier step
        /// left in it, such as a reboot request.
        /// </summary>
        protected readonly InstallContext Context = new InstallContext();

        protected SetupTestBase()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "bin"));
            // Relative paths such as "Package.msi" or the package files then resolve inside the
            // test folder.
            Environment.CurrentDirectory = Folder;
            // Putting bin first lets the test's scripts take the place of any real program with
            // the same name.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Folder, "bin") + Path.PathSeparator + _oldPath);
            Ui.ShowMessageBox = (text, caption, buttons, icon) =>
            {
                // Yes/No boxes count as questions and are answered from Answer; any other kind is
                // recorded as a message and answered OK.
                if (buttons == MessageBoxButtons.YesNo)
                {
                    Questions.Add(text);
                    return Answer ? DialogResult.Yes : DialogResult.No;
                }
                Messages.Add(text);
                return DialogResult.OK;
            };
        }

        protected static SystemInfo System(uint major, uint minor, bool workstation, ushort servicePack = 0, bool is64Bit = false)
        {
            // A workstation maps to product type 1, anything else to 3 (server); only the fields
            // the steps read are set.
            return new SystemInfo(new OSVERSIONINFOEX
            {
                dwMajorVersion = major,
                dwMinorVersion = minor,
                wProductType = (byte)(workstation ? 1 : 3),
                wServicePackMajor = servicePack
            }, is64Bit);
        }

        /// <summary>
        /// Puts a program in the folder (relative path) or on PATH (bare name).
        /// </summary>
        protected void Program(string name, int exitCode = 0)
        {
            // For example, "Powershell Redist/x.exe" goes under Folder, while "msiexec.exe" goes
            // into bin on PATH.
            string path = name.Contains("/") ? Path.Combine(Folder, name) : Path.Combine(Folder, "bin", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each run appends one line: the script's name, then each argument in brackets, so
            // "msiexec.exe /i a.msi" is logged as "msiexec.exe [/i] [a.msi]". The shell keeps only
            // the low 8 bits of the exit code, so 1603 arrives as 67, which is still non-zero.
            File.WriteAllText(path, "#!/bin/sh\nprintf '%s' \"$(basename \"$0\")\" >> \"" + Folder + "/calls\"\nfor a in \"$@\"; do printf ' [%s]' \"$a\" >> \"" + Folder + "/calls\"; done\necho >> \"" + Folder + "/calls\"\nexit " + exitCode + "\n");
            // Waits for chmod so the script can be run as soon as this method returns.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        protected string[] Calls
        {
            // Gives an empty array when no script has run, since the calls file is created on the
            // first call.
            get { return File.Exists(Path.Combine(Folder, "calls")) ? File.ReadAllLines(Path.Combine(Folder, "calls")) : new string[0]; }
        }

        protected void SetRegistry(string key, string name, object value)
        {
            // SetValue creates any missing keys along the path under HKEY_LOCAL_MACHINE.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + key, name, value);
            _registryKeys.Add(key);
        }

        /// <summary>
        /// Removes the key now and again when the test ends.
        /// </summary>
        protected void CleanRegistry(string key)
        {
            // Passing false means a key that does not exist causes no error.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            _registryKeys.Add(key);
        }

        protected void Run(Installer step)
        {
            step.Context = Context;
            // Install is called directly with an empty state dictionary, so each step runs alone.
            step.Install(new Hashtable());
        }

        public virtual void Dispose()
        {
            // Clearing the invented system lets the next test start without it.
            SystemInfo.Current = null;
            Environment.CurrentDirectory = _oldDirectory;
            Environment.SetEnvironmentVariable("PATH", _oldPath);
            // Distinct is needed because a key can be added both by CleanRegistry and by
            // SetRegistry.
            foreach (string key in _registryKeys.Distinct())
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Directory.Delete(Folder, true);
        }
    }

    [Collection("Setup")]
    public class SetupProgramTests : SetupTestBase
    {
        /// <summary>
        /// These relative paths are created as empty files under Folder, in the order the chain
        /// installs them.
        /// </summary>
        private static readonly string[] Packages =
        {
            "CMS/EPiServerShared.msi", "CMS/EPiServerCMS.msi", "CMS/EPiServer.Framework.msi", "TalriLio.msi", "EPiServerMail.msi",
            "EPiServer Composer 4.1.msi", "EPiServerCMO.msi", "EPiServer Overlook.msi"
        };

        private List<Installer> PackageSteps(int exitCode)
        {
            foreach (string package in Packages)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder, package)));
                // The relative path resolves against the current directory, which is Folder.
                File.WriteAllText(package, "");
            }
            // The same exit code applies to every msiexec call made by these steps.
            Program("msiexec.exe", exitCode);
            List<Installer> steps = EPiServer.Business.Overlook.SetupBootstrapper.Program.BuildChain(Ui).Installers.Cast<Installer>().ToList();
            // Skip(6) drops the six licence and environment steps; Take(Count - 7) also drops the
            // final RebootMonitor, leaving only the package steps.
            return steps.Skip(6).Take(steps.Count - 7).ToList();
        }

        private static string Call(string msi, string switches, string log)
        {
            // Builds the line the msiexec script is expected to log, with the package log placed
            // in the temp directory as Setup.<log>.log.
            return "msiexec.exe [/i] [" + msi + "] " + switches + " [/l*v] [" + Path.Combine(Path.GetTempPath(), "Setup." + log + ".log") + "] [/norestart]";
        }

        [Fact]
        public void Chain_RunsLicenceAndEnvironmentSteps_ThenEachPackageInOrder_ThenRebootMonitor()
        {
            Installer chain = EPiServer.Business.Overlook.SetupBootstrapper.Program.BuildChain(Ui);
            List<Installer> steps = chain.Installers.Cast<Installer>().ToList();
            Assert.NotNull(chain.Context);
            Assert.Equal(new[] { typeof(LicenseDisplayer), typeof(InsertCertificate), typeof(PrerequisitesChecker), typeof(PowershellInstaller), typeof(IISInstaller), typeof(SqlMixedModeAuthenticationEnabler) },
                steps.Take(6).Select(s => s.GetType()));
            Assert.IsType<RebootMonitor>(steps.Last());

            foreach (Installer step in PackageSteps(0))
                Run(step);

            // The CMS package is called twice, first as an upgrade with REINSTALL switches and
            // then as an install, and each call has its own log name.
            Assert.Equal(new[]
            {
                Call("CMS/EPiServerShared.msi", "[/qb]", "EPiServerShared.msi"),
                Call("CMS/EPiServerCMS.msi", "[/passive] [REINSTALL=ALL] [REINSTALLMODE=vomus]", "EPiServerCMS.msi-upgrade"),
                Call("CMS/EPiServerCMS.msi", "[/passive]", "install_EPiServerCMS.msi-install"),
                Call("CMS/EPiServer.Framework.msi", "[/passive]", "EPiServer.Framework.msi"),
                Call("TalriLio.msi", "[/passive]", "TalriLio.msi"),
                Call("EPiServerMail.msi", "[/passive]", "EPiServerMail.msi"),
                Call("EPiServer Composer 4.1.msi", "[/quiet]", "EPiServer Composer 4.1.msi"),
                Call("EPiServerCMO.msi", "[/passive]", "EPiServerCMO.msi"),
                Call("EPiServer Overlook.msi", "[/quiet]", "EPiServer Overlook.msi"),
            }, Calls);
        }

        [Fact]
        public void Chain_FailingPackages_SharedAndCmsUpgradeGoOn_CmsInstallAborts()
        {
            List<Installer> steps = PackageSteps(1603);

            // The shared package and the CMS upgrade steps both get a failing exit code but let
            // the chain go on; only the CMS install step throws.
            Run(steps[0]);
            Run(steps[1]);
            var ex = Assert.Throws<CancelInstallationException>(() => Run(steps[2]));

            Assert.Equal(Constants.epiCMSAbortMessage, ex.Message);
            // Only the CMS install's failure reaches the user, so the two earlier steps showed
            // nothing.
            Assert.Equal(new[] { Constants.epiCMSAbortMessage }, Messages);
        }

        [Fact]
        public void Logger_WritesTraceAndHeaderToSetupLog_AndNamesPackageLogs()
        {
            Settings.CurrentProduct = "Test Product";
            var logger = new InstallationLogger(Folder);
            // Begin adds a FileTraceListener writing to the setup log and writes the header using
            // Settings.CurrentProduct.
            logger.Begin();
            try
            {
                Trace.WriteLine("a traced line");
            }
            finally
            {
                // Trace.Listeners is shared by the whole process, so the listener is removed to
                // keep later traces out of a folder that Dispose deletes.
                Trace.Listeners.Remove(Trace.Listeners.OfType<FileTraceListener>().Single(l => l.LogFile == logger.LogFile));
            }

            string log = File.ReadAllText(Path.Combine(Folder, "Setup.log"));
            Assert.Contains("Test Product setup started", log);
            Assert.Contains("a traced line", log);
            // Package logs go in the same folder, named Setup.<package>.log.
            Assert.Equal(Path.Combine(Folder, "Setup.TalriLio.msi.log"), logger.GetLogFile("TalriLio.msi"));
        }

        private class FailingChain : Installer
        {
            /// <summary>
            /// Records the order of the calls so the test can check that rollback followed the
            /// failed install.
            /// </summary>
            public readonly List<string> Steps = new List<string>();

            public override void Install(IDictionary stateSaver)
            {
                Steps.Add("Install");
                // Always fails, so the splash screen has to deal with an install error.
                throw new InvalidOperationException("The disk is full.");
            }

            public override void Rollback(IDictionary savedState)
            {
                Steps.Add("Rollback");
            }
        }

        [Fact]
        public void Splash_AFailingChainIsShownToTheUser_AndRolledBack()
        {
            var chain = new FailingChain();
            // The splash runs the chain in a real message loop, so it needs an X display; the
            // helper's result is compared with the setup's message box caption.
            Assert.Equal(Constants.messageBoxCaption, InstallWizardTests.ClosingMessageBox(() => Application.Run(new Splash(chain, null))));
            // The failed Install must be followed by Rollback on the same chain.
            Assert.Equal(new[] { "Install", "Rollback" }, chain.Steps);
        }
    }

    [Collection("Setup")]
    public class SystemInfoTests
    {
        [Theory]
        [InlineData(5, 1, true, SystemInfo.OSVersion.WindowsXP)]
        [InlineData(5, 2, true, SystemInfo.OSVersion.WindowsXP)]
        [InlineData(5, 2, false, SystemInfo.OSVersion.Windows2003)]
        [InlineData(6, 0, true, SystemInfo.OSVersion.WindowsVista)]
        [InlineData(6, 0, false, SystemInfo.OSVersion.Windows2008)]
        [InlineData(6, 1, true, SystemInfo.OSVersion.Windows7)]
        [InlineData(6, 1, false, SystemInfo.OSVersion.Windows2008R2)]
        [InlineData(6, 2, true, SystemInfo.OSVersion.Windows8)]
        [InlineData(6, 2, false, SystemInfo.OSVersion.Windows2012)]
        [InlineData(5, 0, true, SystemInfo.OSVersion.Unknown)]
        [InlineData(10, 0, true, SystemInfo.OSVersion.Unknown)]
        public void OS_FromVersionAndProductType(uint major, uint minor, bool workstation, SystemInfo.OSVersion expected)
        {
            // The service pack comes from wServicePackMajor; versions 5.0 and 10.0 match no known
            // system and map to Unknown.
            var info = new SystemInfo(new OSVERSIONINFOEX { dwMajorVersion = major, dwMinorVersion = minor, wProductType = (byte)(workstation ? 1 : 3), wServicePackMajor = 2 }, false);
            Assert.Equal(expected, info.OS);
            Assert.Equal(2, info.ServicePack);
        }
    }

    [Collection("Setup")]
    public class PrerequisitesCheckerTests : SetupTestBase
    {
        /// <summary>
        /// Holds the SP value that the prerequisites check reads for .NET 3.5.
        /// </summary>
        private const string NetFx35 = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";

        public PrerequisitesCheckerTests()
        {
            // Runs after the base constructor, so the key is tracked and removed again after the
            // test.
            CleanRegistry(NetFx35);
        }

        [Theory]
        [InlineData(5, 1, true, 2, "Windows XP with Service Pack 3")]
        [InlineData(5, 1, true, 3, null)]
        [InlineData(5, 2, false, 1, "Windows Server 2003 with Service Pack 2")]
        [InlineData(5, 2, false, 2, null)]
        [InlineData(6, 0, true, 0, "Windows Vista with Service Pack 1")]
        [InlineData(6, 0, true, 1, null)]
        [InlineData(6, 0, false, 0, null)]
        [InlineData(6, 1, true, 0, null)]
        [InlineData(6, 1, false, 0, null)]
        [InlineData(6, 2, true, 0, "Windows Server 2008")]
        public void OsAndServicePack_AskOnlyWhenUnsupported(uint major, uint minor, bool workstation, ushort servicePack, string expectedLine)
        {
            // Setting SP to 1 makes the .NET check pass, so any question can only be about the
            // operating system.
            SetRegistry(NetFx35, "SP", 1);
            SystemInfo.Current = System(major, minor, workstation, servicePack);

            Run(new PrerequisitesChecker(Ui));

            if (expectedLine == null)
            {
                Assert.Empty(Questions);
                return;
            }
            // Exactly one question is asked; it begins with the cannot-install prefix and names
            // what is required.
            string question = Assert.Single(Questions);
            Assert.StartsWith(Constants.cannotInstall + "- The installation is not supported", question);
            Assert.Contains(expectedLine, question);
            Assert.DoesNotContain(".NET Framework", question);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(null)]
        public void DotNet35WithoutServicePack_IsAskedAbout_AndNoCancels(int? servicePack)
        {
            // Both a zero and a missing SP value count as .NET 3.5 without a service pack.
            if (servicePack.HasValue)
                SetRegistry(NetFx35, "SP", servicePack.Value);
            // A 6.1 workstation passes the system check, so the only question is about .NET.
            SystemInfo.Current = System(6, 1, true);
            Answer = false;

            // Answering No turns the question into a cancellation.
            var ex = Assert.Throws<CancelInstallationException>(() => Run(new PrerequisitesChecker(Ui)));

            Assert.Equal(Constants.installationCancelled, ex.Message);
            Assert.Contains(Constants.dotNetVersion, Assert.Single(Questions));
        }
    }

    [Collection("Setup")]
    public class MsiInstallerTests : SetupTestBase
    {
        private MsiInstaller Msi(MsiInteractionMode interaction, MsiUpgradeMode upgrade, string msi = "Package.msi")
        {
            // The package log goes into the test folder, so the expected msiexec line can name it.
            return new MsiInstaller(msi, "Package failed, aborting.", interaction, upgrade, Path.Combine(Folder, "package.log"), false, true, Ui, Settings.InstallFailedFormat);
        }

        [Theory]
        [InlineData(MsiInteractionMode.Basic, MsiUpgradeMode.Install, "[/qb]")]
        [InlineData(MsiInteractionMode.Passive, MsiUpgradeMode.InstallOrUpgrade, "[/passive]")]
        [InlineData(MsiInteractionMode.Quiet, MsiUpgradeMode.AllowContinueOnFailure, "[/quiet]")]
        [InlineData(MsiInteractionMode.Passive, MsiUpgradeMode.Upgrade, "[/passive] [REINSTALL=ALL] [REINSTALLMODE=vomus]")]
        public void RunsMsiexec_WithModeAndLogFile(MsiInteractionMode interaction, MsiUpgradeMode upgrade, string switches)
        {
            // An empty file is enough for the step to find the package and call msiexec.
            File.WriteAllText("Package.msi", "");
            Program("msiexec.exe");

            Run(Msi(interaction, upgrade));

            // The package name is passed as given, while the log path is the full path.
            Assert.Equal("msiexec.exe [/i] [Package.msi] " + switches + " [/l*v] [" + Path.Combine(Folder, "package.log") + "] [/norestart]", Assert.Single(Calls));
            Assert.Empty(Messages);
        }

        [Fact]
        public void MissingMsi_IsReported_AndNothingRuns()
        {
            Program("msiexec.exe");

            // The step stops before calling msiexec and shows the same text as a message.
            var ex = Assert.Throws<CancelInstallationException>(() => Run(Msi(MsiInteractionMode.Quiet, MsiUpgradeMode.AllowContinueOnFailure, "Missing.msi")));

            Assert.Equal("Failed to locate installer MSI 'Missing.msi'", ex.Message);
            Assert.Equal(new[] { ex.Message }, Messages);
            Assert.Empty(Calls);
        }

        [Theory]
        [InlineData(MsiUpgradeMode.Install, true)]
        [InlineData(MsiUpgradeMode.InstallOrUpgrade, true)]
        [InlineData(MsiUpgradeMode.Upgrade, false)]
        [InlineData(MsiUpgradeMode.AllowContinueOnFailure, false)]
        public void FailingExitCode_AbortsWithItsMessage_UnlessTheModeContinues(MsiUpgradeMode upgrade, bool aborts)
        {
            File.WriteAllText("Package.msi", "");
            // A non-zero exit for every mode; whether it aborts depends only on the upgrade mode.
            Program("msiexec.exe", 1603);

            Exception ex = Record.Exception(() => Run(Msi(MsiInteractionMode.Passive, upgrade)));

            if (aborts)
            {
                // Aborting both throws and tells the user with the step's own abort text.
                Assert.Equal("Package failed, aborting.", Assert.IsType<CancelInstallationException>(ex).Message);
                Assert.Equal(new[] { "Package failed, aborting." }, Messages);
            }
            else
            {
                // In these modes a failure is ignored without a message.
                Assert.Null(ex);
                Assert.Empty(Messages);
            }
        }

        // msiexec's 1638 (another version installed) and 3010 (restart needed) can't be given by a
        // program on Linux, whose exit codes stop at 255; the restart request is tried here.
        [Fact]
        public void RebootRequested_RebootMonitorTellsTheUser()
        {
            var monitor = new RebootMonitor(Ui);

            // Nothing is shown without a reboot request in the shared context.
            Run(monitor);
            Assert.Empty(Messages);
            // The request is stored in the shared Context, which the second Run reads.
            RebootMonitor.RequestReboot(Context);
            Run(monitor);

            Assert.Equal(new[] { Constants.rebootRequired }, Messages);
        }
    }

    [Collection("Setup")]
    public class PowershellInstallerTests : SetupTestBase
    {
        private const string PowershellKey = @"SOFTWARE\Microsoft\PowerShell\1";

        public PowershellInstallerTests()
        {
            // Makes sure PowerShell starts out missing unless a test sets the key itself.
            CleanRegistry(PowershellKey);
        }

        [Fact]
        public void Installed_AsksNothing()
        {
            // Install = 1 marks PowerShell as already installed, so the step must ask nothing and
            // run nothing.
            SetRegistry(PowershellKey, "Install", 1);
            SystemInfo.Current = System(5, 1, true, 3);

            Run(new PowershellInstaller(Ui));

            Assert.Empty(Questions);
            Assert.Empty(Calls);
        }

        /// <summary>
        /// The .exe redistributables run directly with /quiet /norestart, while the Vista .msu is
        /// passed by full path under Folder to wusa.exe; {0} becomes Folder.
        /// </summary>
        [Theory]
        [InlineData(5, 1, true, false, "WindowsXP-KB926139-x86-ENU.exe [/quiet] [/norestart]")]
        [InlineData(5, 2, false, true, "WindowsServer2003.WindowsXP-KB926139-x64-ENU.exe [/quiet] [/norestart]")]
        [InlineData(6, 0, true, true, "wusa.exe [{0}/Powershell Redist/Windows6.0-KB928439-x64.msu] [/quiet] [/norestart]")]
        public void Missing_AsksAndRunsTheRedistributableOfTheSystem(uint major, uint minor, bool workstation, bool is64Bit, string call)
        {
            SystemInfo.Current = System(major, minor, workstation, 3, is64Bit);
            // The file name comes from the step's own choice for this system, so the script is
            // placed exactly where the step looks.
            string redist = PowershellInstaller.GetRedistributable(SystemInfo.Current);
            Program("Powershell Redist/" + redist);
            Program("wusa.exe");

            Run(new PowershellInstaller(Ui));

            Assert.Equal(new[] { Constants.powershellConfirmMessage }, Questions);
            // The logged name is the script's base name, which is why the .exe calls start with
            // the redistributable's name.
            Assert.Equal(string.Format(call, Folder), Assert.Single(Calls));
        }

        [Fact]
        public void Missing_No_Cancels()
        {
            SystemInfo.Current = System(5, 1, true, 3);
            // Answering No cancels before any redistributable is looked for.
            Answer = false;

            var ex = Assert.Throws<CancelInstallationException>(() => Run(new PowershellInstaller(Ui)));

            Assert.Equal(Constants.cannotContinueWithoutPowershellMessage, ex.Message);
        }

        [Fact]
        public void Missing_OnWindows2008_TellsHowToAddTheFeature_AndCancels()
        {
            // A 6.0 server has no redistributable to run; the user is told how to add the feature,
            // with no question asked.
            SystemInfo.Current = System(6, 0, false);

            var ex = Assert.Throws<CancelInstallationException>(() => Run(new PowershellInstaller(Ui)));

            Assert.Equal(Constants.cannotContinueWithoutPowershellMessage, ex.Message);
            Assert.Equal(new[] { Constants.powershellRequiredOnWindows2008 }, Messages);
            Assert.Empty(Questions);
        }

        /// <summary>
        /// Windows 7 gets its own unsupported message, and the unknown 10.0 system gets the
        /// cannot-determine message; both are shown and thrown.
        /// </summary>
        [Theory]
        [InlineData(6, 1, "Windows7 is not a supported operating system for EPiServer CMS")]
        [InlineData(10, 0, Constants.cannotDetermineVersionNumber)]
        public void Missing_OnSystemWithoutRedistributable_Cancels(uint major, uint minor, string message)
        {
            SystemInfo.Current = System(major, minor, true);

            var ex = Assert.Throws<CancelInstallationException>(() => Run(new PowershellInstaller(Ui)));

            Assert.Equal(message, ex.Message);
            Assert.Equal(new[] { message }, Messages);
        }

        [Fact]
        public void RedistributableNotInFolder_IsReported()
        {
            SystemInfo.Current = System(5, 1, true, 3);

            // With no file in the Powershell Redist folder, the missing file's name goes into the
            // cancellation.
            var ex = Assert.Throws<CancelInstallationException>(() => Run(new PowershellInstaller(Ui)));

            Assert.Equal("Failed to locate powershell redist 'WindowsXP-KB926139-x86-ENU.exe'", ex.Message);
        }

        [Fact]
        public void RedistributableFails_Aborts()
        {
            SystemInfo.Current = System(5, 1, true, 3);
            // A failing exit code from the redistributable aborts with the PowerShell abort
            // message.
            Program("Powershell Redist/" + Constants.xp_32Bit, 1603);

            var ex = Assert.Throws<CancelInstallationException>(() => Run(new PowershellInstaller(Ui)));

            Assert.Equal(Constants.powershellAbortMessage, ex.Message);
        }
    }

    [Collection("Setup")]
    public class IISInstallerTests : SetupTestBase
    {
        private const string InetStp = @"SOFTWARE\Microsoft\InetStp";

        public IISInstallerTests()
        {
            // Starts each test with no IIS keys, so a test without settings sees IIS as missing.
            CleanRegistry(InetStp);
            // A pkgmgr.exe script on PATH for every test, so a Yes answer can run it.
            Program("pkgmgr.exe");
        }

        /// <summary>
        /// A major version below 7 asks to install IIS 7; version 7 with ASPNET 0 asks for ASP.NET;
        /// version 7 with ASPNET 1 asks to reinstall; only the first missing part is asked about.
        /// </summary>
        [Theory]
        [InlineData(0, 0, Constants.installIIS7)]
        [InlineData(6, 1, Constants.installIIS7)]
        [InlineData(7, 0, Constants.installASPNETonIIS7)]
        [InlineData(7, 1, Constants.reinstallIIS7)]
        public void AsksForTheFirstMissingPart_AndYesRunsPkgmgr(int iisVersion, int aspnet, string question)
        {
            SetRegistry(InetStp, "MajorVersion", iisVersion);
            SetRegistry(InetStp + @"\Components", "ASPNET", aspnet);

            Run(new IISInstaller(Ui));

            Assert.Equal(new[] { question }, Questions);
            // Only the beginning of the feature list is checked.
            Assert.StartsWith("pkgmgr.exe [/iu:IIS-WebServerRole;IIS-WebServer;", Assert.Single(Calls));
        }

        [Fact]
        public void No_RunsNothing_AndGoesOn()
        {
            // Answering No skips the install without cancelling the setup, so no exception is
            // expected.
            Answer = false;

            Run(new IISInstaller(Ui));

            Assert.Single(Questions);
            Assert.Empty(Calls);
        }
    }

    [Collection("Setup")]
    public class SqlMixedModeAuthenticationEnablerTests : SetupTestBase
    {
        private const string SqlServer = @"SOFTWARE\Microsoft\Microsoft SQL Server";

        public SqlMixedModeAuthenticationEnablerTests()
        {
            // Each test starts from a registry that holds only the instance set up below.
            CleanRegistry(SqlServer);
            SystemInfo.Current = System(6, 1, true);
            // One instance, SQLEXPRESS, whose settings live under MSSQL10.SQLEXPRESS with
            // LoginMode 1.
            SetRegistry(SqlServer + @"\Instance Names\SQL", "SQLEXPRESS", "MSSQL10.SQLEXPRESS");
            SetRegistry(SqlServer + @"\MSSQL10.SQLEXPRESS\MSSQLServer", "LoginMode", 1);
            Program("net.exe");
        }

        private static int LoginMode
        {
            // Reads the instance's login mode back from the same key the step writes.
            get { return (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + SqlServer + @"\MSSQL10.SQLEXPRESS\MSSQLServer", "LoginMode", 0); }
        }

        [Fact]
        public void Yes_EnablesMixedMode_RestartsTheInstance_AndRollbackSetsItBack()
        {
            var step = new SqlMixedModeAuthenticationEnabler(Ui);

            Run(step);

            Assert.Equal(new[] { string.Format(Constants.updateSqlServerAuthenticationFormat, "SQLEXPRESS") }, Questions);
            Assert.Equal(2, LoginMode);
            // The service name is MSSQL$ followed by the instance name; it is stopped and then
            // started, in that order.
            Assert.Equal(new[] { "net.exe [stop] [MSSQL$SQLEXPRESS]", "net.exe [start] [MSSQL$SQLEXPRESS]" }, Calls);

            // Rollback puts LoginMode back to 1 and restarts the service again, which adds two
            // more calls.
            step.Rollback(new Hashtable());

            Assert.Equal(1, LoginMode);
            Assert.Equal(4, Calls.Length);
        }

        [Fact]
        public void No_LeavesTheMode()
        {
            Answer = false;

            Run(new SqlMixedModeAuthenticationEnabler(Ui));

            Assert.Single(Questions);
            Assert.Equal(1, LoginMode);
            Assert.Empty(Calls);
        }

        [Fact]
        public void MixedModeAlready_AsksNothing()
        {
            // LoginMode 2 is already mixed mode, so no question is needed.
            SetRegistry(SqlServer + @"\MSSQL10.SQLEXPRESS\MSSQLServer", "LoginMode", 2);

            Run(new SqlMixedModeAuthenticationEnabler(Ui));

            Assert.Empty(Questions);
        }
    }

    [Collection("Setup")]
    public class LicenseAndCertificateTests : SetupTestBase
    {
        [Theory]
        [InlineData("acceptButton", false)]
        [InlineData("declineButton", true)]
        public void Licence_DeclinedCancels(string button, bool cancels)
        {
            using (var form = new LicenseForm())
            {
                // Clicks the named button as soon as the dialog appears, so the modal form closes
                // without a user.
                form.Shown += (s, e) => ((Button)form.Controls[button]).PerformClick();
                // The licence text is in the form before it is shown.
                Assert.Contains("LICENCE AGREEMENT", form.Controls["licenseText"].Text);

                // Record.Exception returns null when the step completes normally.
                Exception ex = Record.Exception(() => Run(new LicenseDisplayer(Ui, form)));

                // Only Decline cancels; Accept lets the step finish.
                Assert.Equal(cancels, ex is CancelInstallationException);
            }
        }

        [Fact]
        public void Certificate_IsTrustedAfterInstall_AndRollbackTakesItOut()
        {
            var step = new InsertCertificate();

            // Install adds the certificate to the local machine's TrustedPublisher store, and
            // Rollback removes it again.
            Run(step);
            Assert.Equal(1, TrustedPublishers("CN=Setup Publisher (stand-in)"));
            step.Rollback(new Hashtable());

            Assert.Equal(0, TrustedPublishers("CN=Setup Publisher (stand-in)"));
        }

        private static int TrustedPublishers(string subject)
        {
            var store = new X509Store(StoreName.TrustedPublisher, StoreLocation.LocalMachine);
            // The store is opened read-only and closed in finally, even when Find throws.
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // Passing false counts a certificate even if its chain would not validate.
                return store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, subject, false).Count;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
