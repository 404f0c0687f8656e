/*
 * Registers Get-EPiMailDbVersion; the inherited ProcessRecord queries the database version using
 * the two keys set here.
 */
using System.Management.Automation;

namespace EPiServer.Mail.Install.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "EPiMailDbVersion")]
    public class GetMailDbVersionCmdlet : GetDbVersionCmdlet
    {
        public GetMailDbVersionCmdlet()
        {
            VersionKeyName = "EPiServerMail_version";
            OldVersionKeyName = "episervermail_version";
        }
    }
}
