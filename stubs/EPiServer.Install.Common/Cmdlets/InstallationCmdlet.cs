// Stand-in for the installer framework's InstallationCmdlet: a cmdlet that runs under an
// InstallationManager, which commits the database work of the cmdlet when it ends.
using System.Management.Automation;
using EPiServer.Install.Common.SubCommands;

namespace EPiServer.Install.Common.Cmdlets
{
    public abstract class InstallationCmdlet : Cmdlet
    {
        protected InstallationCmdlet()
        {
            InstallationManager = new InstallationManager();
        }

        public InstallationManager InstallationManager { get; private set; }

        protected override void EndProcessing()
        {
            InstallationManager.Commit();
        }
    }
}
