/*
 * Wraps a duplex WCF channel: LocalServiceClient forwards each device-list, subscription, lock,
 * unlock and firmware request to Channel, in blocking and Task-returning pairs, and
 * LocalServiceClientSubscriber is the callback object that records that the device collection
 * changed. Callers can check IsServiceRunning first, then build the client around an
 * InstanceContext that holds the subscriber, so service notifications reach it. PID identifies the
 * calling process in every subscription and lock call.
 */
using Online.DevicesManager;
using System;
using System.ServiceModel;
using System.ServiceProcess;
using System.Linq;

namespace Online.ServiceWrappers
{
    public class LocalServiceClientSubscriber : IDeviceNotificationContractCallback
    {
        /// <summary>
        /// Starts true, so the first check treats the device list as changed. Each notification
        /// sets it true again, and nothing here clears it.
        /// </summary>
        public volatile bool IsUpdated = true;
        public object locker = new object();

        public void DeviceCollectionUpdatedEventHandler()
        {
            lock (locker)
            {
                IsUpdated = true;
            }
        }
        /// <summary>
        /// Has the standard event-handler shape and forwards to the other overload, so both entry
        /// points set the flag under the same lock.
        /// </summary>
        public void DeviceCollectionUpdatedEventHandler(object sender, EventArgs e)
        {
            DeviceCollectionUpdatedEventHandler();
        }
    }

    public class LocalServiceClient : DuplexClientBase<IDeviceNotificationContract>, IDeviceNotificationContract
    {
        public const string SERVICENAME = "syvoZo Probe Monitoring Service";
        public const string ServiceAbsentCaption = "Windows Service Interrupted";
        public const string ServiceAbsentMessage = "syvoZo Probe Monitoring Service is currently inactive.\r\nInitiate this service from windows service to communicate with syvoZo probes\r\nIn case of any ambiguity contact support";

        /// <summary>
        /// Matches installed services by exact service name. It returns true only when a match is
        /// found in the Running state, and false when the service is absent, in any other state, or
        /// when the lookup throws.
        /// </summary>
        public static bool IsServiceRunning()
        {
            try
            {
                ServiceController sc = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == SERVICENAME);

                if (sc != null)
                    return (sc.Status == ServiceControllerStatus.Running);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The InstanceContext carries the callback object that receives the service's
        /// notifications over this duplex channel.
        /// </summary>
        public LocalServiceClient(InstanceContext eventCntx) : base(eventCntx) { }

        public DeviceDetails[] GetDeviceList()
        {
            return Channel.GetDeviceList();
        }
        public System.Threading.Tasks.Task<DeviceDetails[]> GetDeviceListAsync()
        {
            return Channel.GetDeviceListAsync();
        }

        public void SubscribeEvent(Int32 PID)
        {
            Channel.SubscribeEvent(PID);
        }
        public System.Threading.Tasks.Task SubscribeEventAsync(Int32 PID)
        {
            return Channel.SubscribeEventAsync(PID);
        }

        public void UnSubscribeEvent(Int32 PID)
        {
            Channel.UnSubscribeEvent(PID);
        }
        public System.Threading.Tasks.Task UnSubscribeEventAsync(Int32 PID)
        {
            return Channel.UnSubscribeEventAsync(PID);
        }

        public ErrorInfo LockDevices(DeviceDetails[] devices, Int32 PID)
        {
            return Channel.LockDevices(devices, PID);
        }
        public System.Threading.Tasks.Task<ErrorInfo> LockDevicesAsync(DeviceDetails[] devices, Int32 PID)
        {
            return Channel.LockDevicesAsync(devices, PID);
        }

        public void UnLockDevices(DeviceDetails[] devices, Int32 PID)
        {
            // Logs the seconds since midnight before the call. UnLockAllDevices does the same, and
            // the Task versions log nothing.
            Console.WriteLine("UnLock Devices @ " + DateTime.Now.TimeOfDay.TotalSeconds.ToString());
            Channel.UnLockDevices(devices, PID);
        }
        public System.Threading.Tasks.Task UnLockDevicesAsync(DeviceDetails[] devices, Int32 PID)
        {
            return Channel.UnLockDevicesAsync(devices, PID);
        }

        public void UnLockAllDevices(Int32 PID)
        {
            Console.WriteLine("UnLock All Devices @ " + DateTime.Now.TimeOfDay.TotalSeconds.ToString());
            Channel.UnLockAllDevices(PID);
        }
        public System.Threading.Tasks.Task UnLockAllDevicesAsync(Int32 PID)
        {
            return Channel.UnLockAllDevicesAsync(PID);
        }

        public ErrorInfo ForceFirmwareUpdateForDevice(DeviceDetails selectedDevice, Int32 PID)
        {
            return Channel.ForceFirmwareUpdateForDevice(selectedDevice, PID);
        }
        public System.Threading.Tasks.Task<ErrorInfo> ForceFirmwareUpdateForDeviceAsync(DeviceDetails selectedDevice, Int32 PID)
        {
            return Channel.ForceFirmwareUpdateForDeviceAsync(selectedDevice, PID);
        }
    }
}
