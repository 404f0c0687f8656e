using System;
using System.Management.Automation;
using EPiServer.Install.SqlServer;

namespace EPiServer.Mail.Install.Cmdlets
{
    /// <summary>
    /// Exposed as Get-EPiCommonDbVersion. Unlike the base command, it may adjust the version it
    /// reads before writing it.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "EPiCommonDbVersion")]
    public class GetCommonDbVersionCmdlet : GetDbVersionCmdlet
    {
        public GetCommonDbVersionCmdlet()
        {
            VersionKeyName = "EPiServerCommon_version";
            OldVersionKeyName = "starsuite_version";
        }

        protected override void ProcessRecord()
        {
            SqlServerConnectionFactory connectionFactory = GetSqlConnectionFactory();
            Version oldVersion = Utilities.GetDbVersion(connectionFactory, VersionKeyName, OldVersionKeyName);

            if (Utilities.EPiServerCommonFrameworkInstalled(connectionFactory, true))
            {
                // When upgrading from MOSS 2007 (2.2.XXX) there are no upgrade scripts in CMSR2 SP2 for MOSS, 
                // so Common FW must be directly upgraded from 2.2.x.x to 2.3.0.0
                if (oldVersion.Major == 2 && oldVersion.Minor == 2)
                {
                    oldVersion = new Version(2, 3, 0, 0);
                }
            }

            WriteObject(oldVersion);
        }
    }
}
