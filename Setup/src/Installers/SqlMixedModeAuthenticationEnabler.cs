/*
 * Finds the installed SQL Server instances in the registry, reads each one's LoginMode, and for
 * any not already mixed asks the user, writes 2 as a DWORD and restarts the service with net stop
 * and net start. The previous mode of each changed instance is kept in _changed, which Rollback
 * walks to write the old value back and restart again. On 64-bit systems the 32-bit registry view
 * is scanned as well, and GetServerKey picks the matching root for each instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;

namespace Setup.Installers
{
    /// <summary>
    /// Offers to turn on Mixed Mode authentication (SQL Server logins) on each local SQL Server
    /// instance that has Windows authentication only, as the example site needs, and restarts the
    /// instance; Rollback sets back the mode it changed.
    /// </summary>
    public class SqlMixedModeAuthenticationEnabler : InstallerBase
    {
        /// <summary>
        /// Appended to a SOFTWARE root; the value names under it are passed to DatabaseInfo.Create
        /// as instance types.
        /// </summary>
        internal const string InstanceNamesKey = @"\Microsoft\Microsoft SQL Server\Instance Names\SQL";
        /// <summary>
        /// LoginMode values; a missing LoginMode is read as 1, so such an instance is offered the
        /// change.
        /// </summary>
        internal const int WindowsAuthentication = 1;
        internal const int MixedModeAuthentication = 2;

        private UserInteraction _interaction;
        /// <summary>
        /// Each instance changed by Install, mapped to the LoginMode it had before; Rollback
        /// restores these and then empties it.
        /// </summary>
        private Dictionary<DatabaseInfo, int> _changed = new Dictionary<DatabaseInfo, int>();

        public SqlMixedModeAuthenticationEnabler(UserInteraction interaction)
        {
            _interaction = interaction;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            foreach (DatabaseInfo database in GetInstances())
            {
                string key = GetServerKey(database);
                int loginMode = SystemInfo.TryGetRegistryValue<int>(key, "LoginMode", WindowsAuthentication);
                Context.LogMessage("SQL Server instance " + database + " (" + database.InstanceType + ") has LoginMode " + loginMode + ".");
                if (loginMode == MixedModeAuthentication)
                    continue;
                if (!_interaction.UserConfirms(string.Format(Settings.UpdateSqlServerAuthenticationFormat, database.InstanceType)))
                {
                    Context.LogMessage("Mixed Mode authentication left off on " + database.InstanceType + ".");
                    continue;
                }
                Registry.SetValue(key, "LoginMode", MixedModeAuthentication, RegistryValueKind.DWord);
                // Recorded before Restart, which logs but never throws when the service fails to
                // start, so the change stays undoable.
                _changed[database] = loginMode;
                Restart(database);
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            foreach (KeyValuePair<DatabaseInfo, int> change in _changed)
            {
                Context.LogMessage("Setting LoginMode of " + change.Key + " back to " + change.Value + ".");
                Registry.SetValue(GetServerKey(change.Key), "LoginMode", change.Value, RegistryValueKind.DWord);
                Restart(change.Key);
            }
            _changed.Clear();
        }

        /// <summary>
        /// The installed instances the registry lists: the 64-bit ones and, on a 64-bit system,
        /// the 32-bit ones too.
        /// </summary>
        private static List<DatabaseInfo> GetInstances()
        {
            SystemInfo systemInfo = SystemInfo.Current;
            var instances = new List<DatabaseInfo>();
            // The native SOFTWARE key counts as 64-bit only on a 64-bit system; on a 32-bit one it
            // holds the 32-bit instances.
            AddInstances(instances, @"HKEY_LOCAL_MACHINE\SOFTWARE" + InstanceNamesKey, systemInfo.Is64Bit);
            if (systemInfo.Is64Bit)
                AddInstances(instances, systemInfo.SoftwareKey32 + InstanceNamesKey, false);
            return instances;
        }

        private static void AddInstances(List<DatabaseInfo> instances, string keyName, bool isx64)
        {
            // OpenSubKey wants a path below LocalMachine, so keyName must begin with the hive
            // prefix for Substring to leave the right subpath.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName.Substring(@"HKEY_LOCAL_MACHINE\".Length)))
            {
                if (key == null)
                    return;
                foreach (string instanceType in key.GetValueNames())
                {
                    DatabaseInfo database = DatabaseInfo.Create(keyName, instanceType, isx64);
                    if (database.IsInstalled)
                        instances.Add(database);
                }
            }
        }

        /// <summary>
        /// The instance's server settings key, which holds its LoginMode.
        /// </summary>
        private static string GetServerKey(DatabaseInfo database)
        {
            // Instances found as not 64-bit keep their settings in the 32-bit view; all others use
            // the native SOFTWARE root.
            string software = database.IsX64 == false ? SystemInfo.Current.SoftwareKey32 : @"HKEY_LOCAL_MACHINE\SOFTWARE";
            return software + @"\Microsoft\Microsoft SQL Server\" + database.InstanceName + @"\MSSQLServer";
        }

        /// <summary>
        /// Restarts the instance's service (MSSQLSERVER, or MSSQL$ and the name), so the mode
        /// takes effect.
        /// </summary>
        private void Restart(DatabaseInfo database)
        {
            // Example: a default instance runs as MSSQLSERVER, while a named instance SQLEXPRESS
            // runs as MSSQL$SQLEXPRESS.
            string service = database.InstanceType == "MSSQLSERVER" ? database.InstanceType : "MSSQL$" + database.InstanceType;
            Context.LogMessage("Restarting " + service + ".");
            // The stop result is ignored, so an already stopped service does not block the start;
            // only a failed start is logged.
            new ProcessStartInfo("net.exe", "stop \"" + service + "\"").RunProcessWithResponsiveUI();
            int exitCode = new ProcessStartInfo("net.exe", "start \"" + service + "\"").RunProcessWithResponsiveUI().ExitCode;
            if (exitCode != 0)
                Context.LogMessage(service + " did not start (exit code " + exitCode + ").");
        }

        public override string ToString()
        {
            return "Checking SQL Server authentication mode";
        }
    }
}
