/*
 * Duplex WCF contract through which a client, identified by a PID, lists devices, subscribes to
 * change notices, locks and unlocks devices and asks for a forced firmware update. The service
 * reports changes back through IDeviceNotificationCallback. The lock and update requests answer
 * with an ErrorInfo.
 */
using System;
using System.ServiceModel;
using DeviceManagmentLibrary.Classes;

namespace DeviceManagmentLibrary.Interfaces
{
    [ServiceContract(CallbackContract = typeof(IDeviceNotificationCallback))]
    public interface IDeviceNotificationContract
    {
        [OperationContract]
        DeviceDetails[] GetDeviceList();

        [OperationContract]
        void SubscribeEvent(int PID);

        [OperationContract]
        void UnSubscribeEvent(int PID);

        [OperationContract]
        ErrorInfo LockDevices(DeviceDetails[] devices, int PID);

        [OperationContract]
        void UnLockDevices(DeviceDetails[] devices, int PID);

        [OperationContract]
        void UnLockAllDevices(int PID);

        [OperationContract]
        ErrorInfo ForceFirmwareUpdateForDevice(DeviceDetails selectedDevice, int PID);
    }

    /// <summary>
    /// The callback's one method is one-way, so the service does not wait for the client to handle
    /// a notice.
    /// </summary>
    public interface IDeviceNotificationCallback
    {
        /// <summary>
        /// The probes, a mode or a lock changed; the service sends no sender.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DeviceCollectionUpdatedEventHandler(object sender, EventArgs e);
    }
}
