/*
 * Hosts the probe monitoring Windows service until the service control manager stops it.
 */
using System.ServiceProcess;

namespace WindowsServiceHost
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new syvoZoProbeMonitoringService());
        }
    }
}
