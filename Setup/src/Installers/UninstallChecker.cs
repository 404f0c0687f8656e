/*
 * Looks in the registry for an install path recorded for the given version and, when one exists,
 * asks the user whether to continue; declining cancels the installation by throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.Win32;


namespace Setup.Installers
{
	/// <summary>
	/// This class checks the registry for an existing installation of Relate
	/// </summary>
	public class UninstallChecker : Installer
	{
		const string AlreadyInstalledMessage = 
"EPiServer Relate appears to be installed on this machine. Use 'Add/Remove programs' in the Control Panel to uninstall the product.\r\n\r\n" +
"- Yes will install or repair an existing installation\r\n" +
"- No will abort this installation\r\n\r\n" +
"Continue installing EPiServer Relate?";

		UserInteraction _interaction;
		SystemInfo _info;
		string _relateVersion;

        public UninstallChecker(UserInteraction interaction, string relateVersion)
		{
            _relateVersion = relateVersion;
			_interaction = interaction;
			// Captured once at construction; Install uses it to build the registry key it reads.
			_info = SystemInfo.Current;
		}

		public override void Install(System.Collections.IDictionary stateSaver)
		{
			base.Install(stateSaver);

            // The key includes the exact version, so only an installation of that version counts,
            // and a missing value falls back to the empty default.
            var installPath = SystemInfo.TryGetRegistryValue<string>(_info.SoftwareKey32 + @"\EPiServer\RelatePlus\" + _relateVersion, "InstallPath", "");
            // The user is prompted only when a path was found; a refusal throws instead of
            // returning, after base.Install has already run.
            if (!String.IsNullOrEmpty(installPath) && !_interaction.UserConfirms(AlreadyInstalledMessage))
			{
				throw new CancelInstallationException("EPiServer Relate already insatlled, exiting.");
			}
		}
	}
}
