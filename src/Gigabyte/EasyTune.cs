/*
 * Checks for, reads, stops and starts the EasyTune engine service. IsInstall scans every installed
 * service for the name, ignoring case. Status, Stop and Start each open and dispose their own
 * controller, so no handle outlives a call.
 */
using System.Linq;
using System.ServiceProcess;

namespace Gigabyte.Resources.EasyTune
{
    /// <summary>
    /// The EasyTune engine's Windows service, whose own BIOS flashing conflicts with the rescue.
    /// </summary>
    public class EasyTuneEngineServiceManagement
    {
        public const string SERVICE_NAME = "EasyTuneEngineService";

        /// <summary>
        /// Reading this while the service is not installed throws InvalidOperationException, so
        /// IsInstall belongs first.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                using (ServiceController service = new ServiceController(SERVICE_NAME))
                {
                    return service.Status;
                }
            }
        }

        public bool IsInstall()
        {
            return ServiceController.GetServices().Any(service => string.Compare(service.ServiceName, SERVICE_NAME, true) == 0);
        }

        public void Stop()
        {
            using (ServiceController service = new ServiceController(SERVICE_NAME))
            {
                service.Stop();
                // Waits with no timeout, so a service stuck in a pending state blocks the caller
                // here.
                service.WaitForStatus(ServiceControllerStatus.Stopped);
            }
        }

        public void Start()
        {
            using (ServiceController service = new ServiceController(SERVICE_NAME))
            {
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running);
            }
        }
    }
}
