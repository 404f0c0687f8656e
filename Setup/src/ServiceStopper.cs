/*
 * Stops the listed Windows services that are running as one installer step, and on rollback starts
 * again the ones it stopped. Install filters the machine's services by the Services array, stops
 * each running one, waits until it reports Stopped and records its name in StoppedServices.
 * Rollback reads that same list, so both calls must be made on the same instance. When a service
 * fails to stop, a message box reports it and the exception is rethrown, which ends Install;
 * services stopped before then remain in the list for Rollback to restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Setup
{
    public class ServiceStopper : InstallerBase
    {
        #region Properties
        /// <summary>
        /// Names are compared with ServiceName by exact, case-sensitive equality, and a null array
        /// makes Install throw when the query runs.
        /// </summary>
        public string[] Services { get; set; }
        public bool EnableLogging { get; set; }

        protected List<string> StoppedServices { get; set; }
        #endregion

        #region Constructor
        public ServiceStopper(string[] services, bool enableLogging)
        {
            this.Services = services;
            this.EnableLogging = enableLogging;
            this.StoppedServices = new List<string>();
        }
        #endregion

        #region InstallerBase methods
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Names that no installed service has are ignored, and services that are paused,
            // pending or already stopped are skipped by the status check below.
            var services = from svc in ServiceController.GetServices()
                           where Services.Contains(svc.ServiceName)
                           select svc;

            foreach (var svc in services)
            {
                if (svc.Status == ServiceControllerStatus.Running)
                {
                    Context.LogMessage("Stopping service " + svc.ServiceName);
                    try
                    {
                        svc.Stop();
                        // With no timeout this call blocks until the service reports Stopped.
                        svc.WaitForStatus(ServiceControllerStatus.Stopped);
                        // Recorded only once the service has stopped.
                        StoppedServices.Add(svc.ServiceName);
                        Context.LogMessage(svc.ServiceName + " successfully stopped.");
                    }
                    catch
                    {
                        Context.LogMessage("Failed stopping service " + svc.ServiceName);
                        MessageBox.Show(String.Format("The installation could not stop service '{0}'. This service must be stopped in order for the installation to succeed. Try stopping it manually and restart the installation.", svc.ServiceName),
                                    Constants.messageBoxCaption,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                        // Rethrowing makes the surrounding Install fail, so Splash then calls
                        // Rollback, which restarts only the services already recorded.
                        throw;
                    }
                }
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // Both lists must contain the name, so only services this run stopped, and that are
            // still stopped, are restarted.
            var services = from svc in ServiceController.GetServices()
                           where StoppedServices.Contains(svc.ServiceName)
                              && Services.Contains(svc.ServiceName)
                           select svc;

            foreach (var svc in services)
            {
                // Start does not wait for Running, so the loop moves on as soon as each start
                // request is accepted.
                if (svc.Status == ServiceControllerStatus.Stopped)
                {
                    try
                    {
                        Context.LogMessage("Starting service " + svc.ServiceName);
                        svc.Start();
                        Context.LogMessage(svc.ServiceName + " successfully started.");
                    }
                    catch
                    {
                        Context.LogMessage("Failed starting service " + svc.ServiceName);
                        // Rethrowing leaves any remaining recorded services unstarted.
                        throw; 
                    }
                }
            }
        }

        public override string ToString()
        {
            // Splash shows this text in its status label just before this step runs.
            return "Stopping services";
        }
        #endregion
    }
}
