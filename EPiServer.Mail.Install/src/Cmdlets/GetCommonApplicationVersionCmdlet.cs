/*
 * Registers Get-EPiCommonApplicationVersion; the inherited ProcessRecord reports the version of
 * WebRoot\bin\EPiServer.Common.Framework.dll, the file named in the constructor.
 */
using System.Management.Automation;

namespace EPiServer.Mail.Install.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "EPiCommonApplicationVersion")]
    public class GetCommonApplicationVersionCmdlet : GetApplicationVersionCmdlet
    {
        public GetCommonApplicationVersionCmdlet()
        {
            AssemblyFileName = "EPiServer.Common.Framework.dll";
        }
    }
}
