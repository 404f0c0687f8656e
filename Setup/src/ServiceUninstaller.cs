/*
 * Removes an existing Windows service whose executable path does not contain "Shared\Services" and
 * moves the folder holding that executable into a backup folder, reversing both steps on rollback.
 * Install finds the service by name and reads its executable path from the registry. It leaves the
 * service alone if that file is missing or the path already contains Shared\Services; otherwise it
 * stops the service, uninstalls it through a ServiceProcessInstaller and then moves the folder.
 * The flags _wasUninstalled and _wasBackuped, together with the installer objects and paths kept
 * in fields, tell Rollback which steps to reverse, so Rollback must run on the same instance as
 * Install.
 */
using System;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using System.Collections;
using System.ServiceProcess;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

namespace Setup
{
    public class ServiceUninstaller : InstallerBase
    {
        #region Fields
        private bool _wasUninstalled;
        private bool _wasBackuped;
        private string _logFile;
        private string _serviceName;
        /// <summary>
        /// Parent folder for backups; each service's folder goes into a subfolder named after the
        /// service.
        /// </summary>
        private string _backupContainerDirectory;
        private string _exePath;
        private string _displayName;
        private ServiceProcessInstaller processUninstaller;
        private ServiceInstaller serviceUninstaller;
        #endregion

        #region Constructor

        /// <summary>
        /// finder.BackupDirectory is read only here, so later changes on the finder are not seen.
        /// </summary>
        public ServiceUninstaller(string serviceName, BackupDirectoryFinder finder, string logFile)
        {
            _logFile = logFile;
            _serviceName = serviceName;
            _backupContainerDirectory = finder.BackupDirectory;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Rollback moves the folder back only while this flag is true, so setting it from outside
        /// changes what Rollback does.
        /// </summary>
        public bool WasBackuped
        {
            get { return _wasBackuped; }
            set { _wasBackuped = value; }
        }

        /// <summary>
        /// Changing the name between Install and Rollback makes Rollback look for the backup in a
        /// different subfolder.
        /// </summary>
        public string ServiceName
        {
            get
            {
                return _serviceName;
            }
            set
            {
                _serviceName = value;
            }
        }

        public string BackupDirectory
        {
            get
            {
                // For example, a container of D:\bak and a service named Svc give D:\bak\Svc.
                return Path.Combine(_backupContainerDirectory, ServiceName);
            }
        }

        #endregion

        #region Install

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            ServiceController service = GetService();
            if (service != null)
            {
                _exePath = GetExePath();
                _displayName = service.DisplayName;

                Context.LogMessage("Attempting to uninstall " + _displayName + " at '" + _exePath + "'.");

                // Returning here sets neither flag, so a later Rollback of this step changes
                // nothing.
                if (!File.Exists(_exePath))
                {
                    Context.LogMessage(_serviceName + " doesn't seem to be correctly installed. Cannot find '" + _exePath + "'");
                    return;
                }

                if (IsNewService(_exePath))
                {
                    Context.LogMessage(_serviceName + " seems to be installed in the correct location. Let it be.");
                    return;
                }

                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    Context.LogMessage("Stopping " + _serviceName + ".");
                    service.Stop();
                    // With no timeout this call blocks until the service reports Stopped.
                    service.WaitForStatus(ServiceControllerStatus.Stopped);
                    Context.LogMessage(_serviceName + " stopped.");
                }

                // The service is removed before its folder is moved, and Rollback undoes the two
                // steps in the reverse order.
                UninstallService();

                MoveToBackupDirectory();
            }
        }

        #endregion

        #region Uninstalling

        private void UninstallService()
        {
            // StartType and Account have no effect on the uninstall; they matter only when
            // Rollback reinstalls, which registers the service as Automatic under LocalSystem
            // whatever its settings were before.
            serviceUninstaller = new ServiceInstaller
            {
                ServiceName = _serviceName,
                DisplayName = _displayName,
                StartType = ServiceStartMode.Automatic
            };

            processUninstaller = new ServiceProcessInstaller
            {
                Account = ServiceAccount.LocalSystem,
                Password = null,
                Username = null,
                Context = String.IsNullOrEmpty(_logFile) ? new InstallContext() : new InstallContext(_logFile, new string[0])
            };

            // As a child, serviceUninstaller runs whenever processUninstaller's Uninstall or
            // Install is called, and takes its Context from the parent.
            processUninstaller.Installers.Add(serviceUninstaller);

            Context.LogMessage("Uninstalling " + _serviceName);
            processUninstaller.Uninstall(null);
            Context.LogMessage("Uninstalled " + _serviceName);
            // The flag is set only after Uninstall returns, so if Uninstall throws, Rollback does
            // not try to reinstall.
            _wasUninstalled = true;
        }

        #endregion

        #region Backup

        private void MoveToBackupDirectory()
        {
            // The whole folder that holds the executable is moved, not only the file.
            var exeDirectory = Path.GetDirectoryName(_exePath);

            if (!Directory.Exists(_backupContainerDirectory))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(_backupContainerDirectory);
            }
            Context.LogMessage("Backup " + exeDirectory);
            // Directory.Move throws if BackupDirectory already exists or lies on another volume;
            // _wasBackuped then stays false, so Rollback only reinstalls the service.
            Directory.Move(exeDirectory, BackupDirectory);
            Context.LogMessage("Moved backup to " + _backupContainerDirectory);
            _wasBackuped = true;
        }

        #endregion

        #region Detection methods

        private bool IsNewService(string exePath)
        {
            // A case-insensitive substring test: a path containing ...\shared\services\svc.exe
            // matches, and so does one containing ...\Shared\ServicesOld\....
            return exePath.IndexOf(@"Shared\Services", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #endregion

        #region Rollback

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // The folder is restored first because the reinstall below registers the executable at
            // _exePath, which must exist again by then.
            if (_wasBackuped)
            {
                var exeDirectory = Path.GetDirectoryName(_exePath);
                var backupDirectory = Path.Combine(_backupContainerDirectory, _serviceName);
                Context.LogMessage("Restoring " + backupDirectory);
                Directory.Move(backupDirectory, exeDirectory);
                Context.LogMessage("Restored to " + exeDirectory);
            }

            if (_wasUninstalled)
            {
                Context.LogMessage("Reinstalling " + _serviceName);

                // ServiceInstaller registers the file named by the assemblypath parameter, here
                // the path read from the registry with its quotes removed.
                serviceUninstaller.Context.Parameters["assemblypath"] = _exePath;

                processUninstaller.Install(new Dictionary<object, object>());
                Context.LogMessage("Reinstalled " + _serviceName);
            }
        }

        #endregion

        #region Misc

        private ServiceController GetService()
        {
            foreach (var service in ServiceController.GetServices())
            {
                // Ordinal, case-sensitive comparison; when no service matches, GetService returns
                // null and Install does nothing.
                if (service.ServiceName == _serviceName)
                    return service;
            }
            return null;
        }

        private string GetExePath()
        {
            using (RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(String.Format("System\\CurrentControlSet\\Services\\{0}", _serviceName)))
            {
                // Trim removes quote characters only at the two ends of the value.
                return serviceKey.GetValue("ImagePath").ToString().Trim(new char[] { '"' });
            }
        }

        public override string ToString()
        {
            // Splash shows this text in its status label just before this step runs.
            return "Uninstalling service " + _serviceName;
        }

        #endregion
    }
}
