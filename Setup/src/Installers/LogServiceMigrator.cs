/*
 * After the base install step, copies a saved Log Service configuration file from the
 * uninstaller's backup directory into the newly installed service directory. It does nothing
 * unless the shared ServiceUninstaller reports that a backup was taken and the backed-up file
 * exists. The uninstaller must therefore have made its backup before this Install is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;

namespace Setup.Installers
{
    public class LogServiceMigrator : ServiceMigrator
    {
        private ServiceUninstaller _serviceUninstaller;

        public LogServiceMigrator(ServiceUninstaller serviceUninstaller)
        {
            _serviceUninstaller = serviceUninstaller;
        }
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (!_serviceUninstaller.WasBackuped)
                return;

            string backupDir = _serviceUninstaller.BackupDirectory;
            string serviceDir = GetServiceDirectory("Log Service");

            string source = Path.Combine(backupDir, "EPiServer.LogService.exe.config");
            string target = Path.Combine(serviceDir, "EPiServer.LogService.exe.config");

            if (!File.Exists(source))
                return;

            Context.LogMessage(String.Concat("Migrating Log Service config from '", source, "' to '", target, "'."));
            // Overwrite is true, so any config file already in the service directory is replaced
            // by the backed-up one.
            File.Copy(source, target, true);
            Context.LogMessage("Migrating Log Service config done.");
        }

        public override string ToString()
        {
            return "Migrating EPiServer.LogService.exe.config";
        }
    }
}
