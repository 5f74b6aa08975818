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
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            domain = AppDomain.CreateDomain("service", null, new AppDomainSetup
            {
                ApplicationBase = dir,
                ConfigurationFile = Path.Combine(dir, "WindowsServiceHost.exe.config")
            });
            hosted = (HostedService)domain.CreateInstanceAndUnwrap(typeof(HostedService).Assembly.FullName, typeof(HostedService).FullName);
            hosted.Start();

            // The first look at the probes fills the service's table; later tests then see only their own changes.
            LocalServiceClient client = DevicesManagerTests.Connect(new LocalServiceClientSubscriber());
            client.GetDeviceList();
            client.Abort();
        }

        public void Dispose()
        {
            hosted.Stop();
            AppDomain.Unload(domain);
        }
    }

    public class HostedService : MarshalByRefObject
    {
        class Service : syvoZoProbeMonitoringService
        {
            public void Begin() { OnStart(new string[0]); }
            public void End() { OnStop(); }
        }

        Service service;

        public void Start()
        {
            service = new Service();
            service.Begin();
        }

        public void Stop()
        {
            service.End();
        }
    }
}
