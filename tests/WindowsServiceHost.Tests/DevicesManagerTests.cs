using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Online.DevicesManager;
using Online.ServiceWrappers;
using Xunit;

namespace WindowsServiceHost.Tests
{
    /// <summary>
    /// The online program's client against the service on localhost.
    /// </summary>
    public class DevicesManagerTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// Opens a proxy within a bounded wait. Mono's listener now and then leaves a new
        /// connection waiting until the next one arrives, so a proxy that does not open in time is
        /// dropped and another connects.
        /// </summary>
        internal static LocalServiceClient Connect(LocalServiceClientSubscriber events)
        {
            for (int attempt = 0; ; attempt++)
            {
                LocalServiceClient proxy = new LocalServiceClient(new InstanceContext(events));
                Task open = Task.Run(() => proxy.Open());
                if (open.Wait(5000))
                    return proxy;
                proxy.Abort();
                if (attempt == 2)
                    throw new TimeoutException("The service did not accept the connection");
            }
        }

        /// <summary>
        /// One process's proxy. Mono's duplex channel mixes up a notice that arrives while a
        /// request on the same channel waits for its reply, so only clients that wait for their
        /// notices subscribe.
        /// </summary>
        class Client : IDisposable
        {
            public readonly LocalServiceClientSubscriber Events = new LocalServiceClientSubscriber();
            public readonly LocalServiceClient Proxy;
            public readonly int PID;
            bool isSubscribed;

            public Client(int pid)
            {
                PID = pid;
                Proxy = Connect(Events);
            }

            public void Subscribe()
            {
                Proxy.SubscribeEvent(PID);
                isSubscribed = true;
                Events.IsUpdated = false;
            }

            public bool WaitForCallback()
            {
                Stopwatch sw = Stopwatch.StartNew();
                while (!Events.IsUpdated && sw.ElapsedMilliseconds < 10000)
                    Thread.Sleep(20);
                return Events.IsUpdated;
            }

            public DeviceDetails Probe(int number)
            {
                return Proxy.GetDeviceList().Single(x => x.Settings.SrNo.EndsWith("/SIM-000" + number));
            }

            public void Dispose()
            {
                if (isSubscribed)
                    Proxy.UnSubscribeEvent(PID);
                Proxy.UnLockAllDevices(PID);
                // Mono does not finish closing a duplex channel.
                Proxy.Abort();
            }
        }

        [Fact]
        public void ASecondProcessIsRefusedAProbeTheFirstHasLockedAndBothSubscribersAreTold()
        {
            using (Client a = new Client(2101))
            using (Client b = new Client(2102))
            {
                DeviceDetails probe = a.Probe(1);
                a.Subscribe();
                b.Subscribe();

                Assert.True(a.Proxy.LockDevices(new[] { probe }, a.PID).IsNotFaulted);
                Assert.True(a.WaitForCallback());
                Assert.True(b.WaitForCallback());

                ErrorInfo refused = b.Proxy.LockDevices(new[] { probe }, b.PID);
                Assert.False(refused.IsNotFaulted);
                Assert.NotEmpty(refused.Error);
                Assert.Equal(a.PID, b.Probe(1).PIDOfLockingProcess);
            }
        }

        [Fact]
        public void ALockOfSeveralThatIncludesATakenProbeTakesNone()
        {
            using (Client a = new Client(2201))
            using (Client b = new Client(2202))
            {
                Assert.True(a.Proxy.LockDevices(new[] { a.Probe(1) }, a.PID).IsNotFaulted);

                Assert.False(b.Proxy.LockDevices(new[] { b.Probe(2), b.Probe(1) }, b.PID).IsNotFaulted);
                Assert.Null(b.Probe(2).PIDOfLockingProcess);
            }
        }

        [Fact]
        public void UnlockingSomeOrAllOfAProcessFreesItsProbes()
        {
            using (Client a = new Client(2301))
            {
                Assert.True(a.Proxy.LockDevices(new[] { a.Probe(1), a.Probe(2) }, a.PID).IsNotFaulted);

                a.Proxy.UnLockDevices(new[] { a.Probe(1) }, a.PID);
                Assert.Null(a.Probe(1).PIDOfLockingProcess);
                Assert.Equal(a.PID, a.Probe(2).PIDOfLockingProcess);

                a.Proxy.UnLockAllDevices(a.PID);
                Assert.Null(a.Probe(2).PIDOfLockingProcess);
            }
        }

        [Fact]
        public void TheFirmwareUpdateAnswersForAProbeAndRefusesOneHeldOrAbsent()
        {
            using (Client a = new Client(2401))
            using (Client b = new Client(2402))
            {
                ErrorInfo updated = a.Proxy.ForceFirmwareUpdateForDevice(a.Probe(3), a.PID);
                Assert.True(updated.IsNotFaulted);
                Assert.Equal(DeviceModeType.Device, a.Probe(3).Settings.Mode);

                Assert.True(a.Proxy.LockDevices(new[] { a.Probe(1) }, a.PID).IsNotFaulted);
                Assert.False(b.Proxy.ForceFirmwareUpdateForDevice(b.Probe(1), b.PID).IsNotFaulted);

                DeviceDetails absent = new DeviceDetails { Settings = new Settings_Base { Path = "SIM/INTi2_A1/9", SrNo = "INTi2_A1/SIM-0009" } };
                Assert.False(b.Proxy.ForceFirmwareUpdateForDevice(absent, b.PID).IsNotFaulted);
            }
        }

        /// <summary>
        /// A service whose endpoint cannot open, here because the running one holds the port, fails
        /// its start instead of reporting that it runs.
        /// </summary>
        [Fact]
        public void AServiceThatCannotOpenItsEndpointFailsToStart()
        {
            AppDomain domain;
            HostedService second = ServiceFixture.Create(out domain);
            try
            {
                Assert.ThrowsAny<Exception>(() => second.Begin());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
