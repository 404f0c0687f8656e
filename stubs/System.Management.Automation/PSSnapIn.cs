// Stand-in for PowerShell's PSSnapIn: the installer class that names a snap-in.
using System.Configuration.Install;

namespace System.Management.Automation
{
    public abstract class PSSnapIn : Installer
    {
        public abstract string Name { get; }

        public abstract string Vendor { get; }

        public abstract string Description { get; }

        public virtual string DescriptionResource
        {
            get { return null; }
        }

        public virtual string VendorResource
        {
            get { return null; }
        }
    }
}
