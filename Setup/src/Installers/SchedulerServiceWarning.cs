/*
 * Runs an installer step that records at construction whether the EPiServerSchedulerService
 * Windows service exists. On Install it scans again and shows a notice only if the service existed
 * then but is gone now. The notice can appear only when this object was created before the service
 * was removed.
 */
using System.ServiceProcess;
using System.Collections;

namespace Setup.Installers
{
    public class SchedulerServiceWarning : System.Configuration.Install.Installer
    {
        UserInteraction _user;
        bool _serviceExists;

        public SchedulerServiceWarning(UserInteraction user)
        {
            _user = user;
            // Takes a snapshot at construction time, which Install compares with a fresh scan.
            _serviceExists = ServiceExists();
        }

        private static bool ServiceExists()
        {
            foreach(ServiceController sc in ServiceController.GetServices())
            {
                if(sc.ServiceName == "EPiServerSchedulerService")
                {
                    return true;
                }
            }
            return false;
        }

        public override void Install(IDictionary stateSaver)
        {
            // Shows nothing if the service still exists or never existed.
            if(!ServiceExists() && _serviceExists)
            {
                _user.ShowMessage(
                    "EPiServer Scheduler Service was uninstalled, it is no longer required on upgraded sites."
                    + "\n\r\n\rIf you plan on running CMS 6 R2 or CMS 7.0 sites you should install EPiServerSchedulerLegacy7.msi which"                    
                    + " is available on EPiServer World as a separate download.");
            }
        }
    }
}
