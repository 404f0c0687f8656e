using System.ComponentModel;
using System.Management.Automation;

namespace EPiServer.Mail.Install
{
    /// <summary>
    /// Although not actually used as an assembly attribute (see readme.txt accompanying the MSH samples) the attribute is used by this sample to simply show how it is done. 
    /// RunInstaller causes the assembly resource table to contain the RunInstaller attribute value.
    /// This is used by MSH to locate an instance of the PSSnapIn for use during the Add-PSSnapIn, i.e. this is required.
    /// (Although for deployment one would employ the InstallUtil mechanism).
    /// </summary>
    [RunInstaller(true)]
    public class MailPSSnapIn : PSSnapIn
    {
        /// <summary>
        /// Name of the PSSnapIn, this can be used from with-in powershell
        /// by utilizing Add-PSSnapIn and Remove-PSSnapIn
        /// </summary>
        public override string Name
        {
            get
            {
                // The name carries Runtime.Version as a suffix. Each version is registered and
                // added with Add-PSSnapIn under its own full name.
                return "EPiServer.Mail.Install." + Runtime.Version;
            }
        }

        /// <summary>
        /// Name of the Vendor (EPiServer, Microsoft)
        /// </summary>
        public override string Vendor
        {
            get
            {
                // Vendor and Description are the values Get-PSSnapIn reports for the snap-in.
                return "EPiServer";
            }
        }
        /// <summary>
        /// String used in help to describe the PSSnapIn.
        /// </summary>
        public override string Description
        {
            get
            {
                return "PowerShell snap-in for the installation of EPiServer Mail";
            }
        }

        /// <summary>
        /// This returns a reference to a string format for the form "Name,Description"
        /// The format requirements are necessary for Get-PSSnapIn to format correctly.
        /// </summary>
        public override string DescriptionResource
        {
            get
            {
                return Name + "," + Description;
            }
        }
        /// <summary>
        /// This returns a reference to a string format for the form "Vendor,Description"
        /// The format requirements are necessary for Get-PSSnapIn to format correctly.
        /// </summary>
        public override string VendorResource
        {
            get
            {
                return Name + "," + Vendor;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public MailPSSnapIn()
        {
        }

        // IMPLEMENTATION NOTE: This PSSnapIn has no Formatting or Type data.
        // It would be more typical to have these files.
    }
}
