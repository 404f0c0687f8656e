using System.IO;
using System.Management.Automation;
using EPiServer.Install.Common.SubCommands;

namespace EPiServer.Mail.Install.Cmdlets
{
    /// <summary>
    /// Base for cmdlets that report the version of one assembly in a site's bin folder. Subclasses
    /// set AssemblyFileName in their constructors. It has no Cmdlet attribute, so only the
    /// subclasses are exposed as commands.
    /// </summary>
    public class GetApplicationVersionCmdlet : Cmdlet
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected internal GetApplicationVersionCmdlet()
        {
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Gets or sets the web root of which to get the application version
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string WebRoot { get; set; }

        #endregion

        #region Protected/internal properties and fields

        /// <summary>
        /// Gets or sets the name of the assembly to get the version from.
        /// </summary>
        protected internal string AssemblyFileName { get; set; }

        #endregion

        #region Protected/internal methods

        /// <summary>
        /// Performs execution of the command.
        /// </summary>
        protected override void ProcessRecord()
        {
            // The assembly is looked up relative to WebRoot. For example, a WebRoot of
            // C:\Sites\Mail gives C:\Sites\Mail\bin\EPiServer.Mail.Core.dll.
            string assemblyPath = Path.Combine(WebRoot, @"bin\" + AssemblyFileName);

            WriteObject(Utilities.GetAssemblyVersion(assemblyPath));
        }

        #endregion
    }
}
