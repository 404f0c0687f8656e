using System.Collections;
using System.Configuration.Install;

namespace Setup.Installers
{
    /// <summary>
    /// Last step: tells the user to restart when a step asked for a restart (through the shared
    /// context) or Windows has file operations waiting for one.
    /// </summary>
    public class RebootMonitor : InstallerBase
    {
        internal const string RebootRequiredParameter = "rebootrequired";

        private UserInteraction _interaction;

        public RebootMonitor() : this(new UserInteraction())
        {
        }

        public RebootMonitor(UserInteraction interaction)
        {
            _interaction = interaction;
        }

        /// <summary>
        /// Called by a step whose work needs a restart to finish.
        /// </summary>
        public static void RequestReboot(InstallContext context)
        {
            context.Parameters[RebootRequiredParameter] = "true";
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            bool pendingFileOperations = SystemInfo.TryGetRegistryValue<string[]>(
                @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager", "PendingFileRenameOperations", null) != null;
            if (Context.IsParameterTrue(RebootRequiredParameter) || pendingFileOperations)
            {
                Context.LogMessage(Settings.RebootRequired);
                _interaction.ShowMessage(Settings.RebootRequired);
            }
        }

        public override string ToString()
        {
            return "Checking for a pending restart";
        }
    }
}
