using System;
using System.IO;
using Online.ServiceWrappers;

namespace WindowsServiceHost.Tests
{
    /// <summary>
    /// Runs the service, as its start does, in a domain that reads the service's own configuration.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        readonly AppDomain domain;
        readonly HostedService hosted;

        public ServiceFixture()
        {
            hosted = Create(out domain);
            hosted.Begin();

            // The first look at the probes fills the service's table; later tests then see only their own changes.
            LocalServiceClient client = DevicesManagerTests.Connect(new LocalServiceClientSubscriber());
            client.GetDeviceList();
            client.Abort();
        }

        internal static HostedService Create(out AppDomain domain)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            domain = AppDomain.CreateDomain("service", null, new AppDomainSetup
            {
                ApplicationBase = dir,
                ConfigurationFile = Path.Combine(dir, "WindowsServiceHost.exe.config")
            });
            return (HostedService)domain.CreateInstanceAndUnwrap(typeof(HostedService).Assembly.FullName, typeof(HostedService).FullName);
        }

        public void Dispose()
        {
            hosted.End();
            AppDomain.Unload(domain);
        }
    }

    /// <summary>
    /// The service, started and stopped as the service control manager does (a service is already
    /// marshalled by reference, so the test's domain drives it in the service's domain).
    /// </summary>
    public class HostedService : syvoZoProbeMonitoringService
    {
        public void Begin() { OnStart(new string[0]); }
        public void End() { OnStop(); }
    }
}
