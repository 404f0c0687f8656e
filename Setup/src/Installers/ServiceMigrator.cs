/*
 * Provides a base class that resolves the EPiServer shared service folder under 32-bit Program
 * Files. It also provides a step that copies a backed-up Indexing Service config into that folder
 * after ServiceUninstaller has made a backup. When WasBackuped is false, the step does nothing.
 */
using System.IO;
using Setup.Installers;

namespace Setup.Installers
{
    public abstract class ServiceMigrator : InstallerBase
    {
        /// <summary>
        /// Gets the service directory used by EPiServer services.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        protected string GetServiceDirectory(string serviceName)
        {
            //Windows 64bits ($env:ProgramFiles (x86)) : C:\Program Files (x86)\EPiServer\Shared\Services
            return Path.Combine(SystemInfo.Current.ProgramFiles32, @"EPiServer\Shared\Services\" + serviceName);
        }
    }

    public class IndexingServiceMigrator : ServiceMigrator
    {
        private ServiceUninstaller _serviceUninstaller;

        public IndexingServiceMigrator(ServiceUninstaller serviceUninstaller)
        {
            _serviceUninstaller = serviceUninstaller;
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (_serviceUninstaller.WasBackuped)
            {
                string sourceDirectory = _serviceUninstaller.BackupDirectory;
                // Gives ProgramFiles32 followed by "EPiServer\Shared\Services\Indexing Service".
                string serviceDirectory = GetServiceDirectory("Indexing Service");
                Context.LogMessage("Migrating Indexing Service config from '" + sourceDirectory + "' to '" + serviceDirectory + "'.");
                // Overwrite is true, so the backed-up config replaces any file already at the
                // target. If the source file or target folder is missing, File.Copy throws and the
                // exception leaves Install.
                File.Copy(Path.Combine(sourceDirectory, "EPiServer.IndexingService.exe.config"), Path.Combine(serviceDirectory, "EPiServer.IndexingService.exe.config"), true);
                Context.LogMessage("Migrating Indexing Service config done.");
            }
        }

        public override string ToString()
        {
            return "Migrating EPiServer.IndexingService.exe.config";
        }
    }
}
