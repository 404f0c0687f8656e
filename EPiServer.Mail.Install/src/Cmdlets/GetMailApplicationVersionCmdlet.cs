/*
 * Registers Get-EPiMailApplicationVersion; the inherited ProcessRecord outputs the version found
 * for WebRoot\bin\EPiServer.Mail.Core.dll, named by the constructor.
 */
using System.Management.Automation;

namespace EPiServer.Mail.Install.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "EPiMailApplicationVersion")]
    public class GetMailApplicationVersionCmdlet : GetApplicationVersionCmdlet
    {
        public GetMailApplicationVersionCmdlet()
        {
            AssemblyFileName = "EPiServer.Mail.Core.dll";
        }
    }
}
