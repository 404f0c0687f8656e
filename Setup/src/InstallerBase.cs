using System.Collections;
using System.Configuration.Install;

namespace Setup
{
    /// <summary>
    /// Base of the setup's installer steps: each step writes its start and its rollback to the
    /// install log through the shared context.
    /// </summary>
    public abstract class InstallerBase : Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Context.LogMessage("Step: " + ToString());
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            Context.LogMessage("Rolling back: " + ToString());
        }
    }
}
