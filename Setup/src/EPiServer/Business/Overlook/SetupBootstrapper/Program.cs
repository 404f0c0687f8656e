using System;
using System.Configuration.Install; // Installer
using System.Windows.Forms; // Form, Application

using Setup; // UserInteraction, Settings
using Setup.Forms; // LicenseForm
using Setup.Installers; // MsiInstaller and the other installers

namespace EPiServer.Business.Overlook.SetupBootstrapper
{
    /// <summary>
    /// Entry point for the setup bootstrapper: builds one ordered installer chain and hands it to
    /// the splash screen, which runs it.
    /// </summary>
    internal static class Program
    {
        static InstallationLogger logger = new InstallationLogger();

        /// <summary>
        /// Windows Forms dialogs such as the licence form and splash need a single-threaded
        /// apartment thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Used in headers in install log.
            Settings.CurrentProduct = "EPiServer Overlook";
            // Started before any installer is built, since the context and every per-package log
            // file below come from this logger.
            logger.Begin();

            Installer chain = BuildChain(new UserInteraction());

            // The splash screen is given the chain rather than the chain being run here, so the
            // form drives the run.
            Splash splash = new Splash(chain, Properties.Resources.episerver_overlook__splash);
            // Blocks until the splash form closes, which ends the setup process.
            Application.Run(splash);
        }

        /// <summary>
        /// The installer chain, in the order its steps run.
        /// </summary>
        internal static Installer BuildChain(UserInteraction ui)
        {
            Installer chain = new Installer();
            // All child installers share this context, so their output goes to the same install
            // log.
            chain.Context = logger.GetInstallerContext();

            LicenseForm licenseForm = new LicenseForm();
            // The licence is the first step, so nothing is changed on the machine before it has
            // been shown.
            chain.Installers.Add(new LicenseDisplayer(ui, licenseForm));
            // Environment steps come before any package, so each MSI finds the certificate,
            // prerequisites, PowerShell, web server and SQL mixed-mode login already in place.
            chain.Installers.Add(new InsertCertificate());
            chain.Installers.Add(new PrerequisitesChecker(ui));
            chain.Installers.Add(new PowershellInstaller(ui));
            chain.Installers.Add(new IISInstaller(ui));
            chain.Installers.Add(new SqlMixedModeAuthenticationEnabler(ui));

            // EPiServerShared
            chain.Installers.Add(new MsiInstaller(
                "CMS\\EPiServerShared.msi", // msi path
                Settings.EPiSharedAbortMessage, // abort message
                MsiInteractionMode.Basic,
                MsiUpgradeMode.AllowContinueOnFailure, // install or upgrade, continue on fail
                logger.GetLogFile("EPiServerShared.msi"), // logfile
                false, // reboot
                true, // wait until installation finishes
                ui,// UserInteraction reference for latest error messages
                Settings.InstallFailedFormat));

            // Correct order of execution:
            // Just upgrade the CMS.
            chain.Installers.Add(new MsiInstaller("CMS\\EPiServerCMS.msi",
                Settings.AbortMessage,
                MsiInteractionMode.Passive,
                MsiUpgradeMode.Upgrade,
                logger.GetLogFile("EPiServerCMS.msi-upgrade"),
                false, true, ui, Settings.InstallFailedFormat));
            // If CMS is not installed, then install it.
            chain.Installers.Add(new MsiInstaller("CMS\\EPiServerCMS.msi",
                Settings.AbortMessage,
                MsiInteractionMode.Passive,
                MsiUpgradeMode.Install,
                logger.GetLogFile("install_EPiServerCMS.msi-install"),
                false, true, ui, Settings.InstallFailedFormat));

            // Each remaining package uses its own log file, named after the MSI, so a failure can
            // be traced to one package.
            chain.Installers.Add(new MsiInstaller("CMS\\EPiServer.Framework.msi", // msi path
                Settings.AbortMessage, // abort message
                MsiInteractionMode.Passive,
                MsiUpgradeMode.InstallOrUpgrade,// install or upgrade
                logger.GetLogFile("EPiServer.Framework.msi"), // logfile
                false, // reboot
                true,
                ui, // UserInteraction reference for latest error messages
                Settings.InstallFailedFormat));
            chain.Installers.Add(new MsiInstaller("TalriLio.msi", // msi path
                Settings.AbortMessage, // abort message
                MsiInteractionMode.Passive,
                MsiUpgradeMode.InstallOrUpgrade,// install or upgrade
                logger.GetLogFile("TalriLio.msi"), // logfile
                false, // reboot
                true,
                ui, // UserInteraction reference for latest error messages
                Settings.InstallFailedFormat));
            chain.Installers.Add(new MsiInstaller("EPiServerMail.msi", // msi path
                Settings.AbortMessage, // abort message
                MsiInteractionMode.Passive,
                MsiUpgradeMode.InstallOrUpgrade,// install or upgrade
                logger.GetLogFile("EPiServerMail.msi"), // logfile
                false, // reboot
                true,
                ui, // UserInteraction reference for latest error messages
                Settings.InstallFailedFormat));
            // Quiet mode shows no installer UI for this package, unlike the passive packages
            // around it.
            chain.Installers.Add(new MsiInstaller("EPiServer Composer 4.1.msi", // msi path
                Settings.AbortMessage, // abort message
                MsiInteractionMode.Quiet,
                MsiUpgradeMode.InstallOrUpgrade,// install or upgrade
                logger.GetLogFile("EPiServer Composer 4.1.msi"), // logfile
                false, // reboot
                true,
                ui, // UserInteraction reference for latest error messages
                Settings.InstallFailedFormat));

            chain.Installers.Add(new MsiInstaller("EPiServerCMO.msi", // msi path
                Settings.AbortMessage, // abort message
                MsiInteractionMode.Passive,
                MsiUpgradeMode.InstallOrUpgrade,// install or upgrade
                logger.GetLogFile("EPiServerCMO.msi"), // logfile
                false, // reboot
                true,
                ui, // UserInteraction reference for latest error messages
                Settings.InstallFailedFormat));
            // The product package is added after the packages listed above it, because the chain
            // runs them in the order they were added.
            chain.Installers.Add(new MsiInstaller("EPiServer Overlook.msi", // msi path
                Settings.AbortMessage, // abort message
                MsiInteractionMode.Quiet,
                MsiUpgradeMode.InstallOrUpgrade,// install or upgrade
                logger.GetLogFile("EPiServer Overlook.msi"), // logfile
                false, // reboot
                true,
                ui, // UserInteraction reference for latest error messages
                Settings.InstallFailedFormat));
            // Kept last so it checks for a pending restart only after every package step has had
            // its chance to request one.
            chain.Installers.Add(new RebootMonitor());
            return chain;
        }
    }
}
