#pragma warning disable 1591

namespace Online.DevicesManager {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DevicesManager.IDeviceNotificationContract", CallbackContract=typeof(IDeviceNotificationContractCallback))]
    public interface IDeviceNotificationContract {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/GetDeviceList", ReplyAction="http://tempuri.org/IDeviceNotificationContract/GetDeviceListResponse")]
        Online.DevicesManager.DeviceDetails[] GetDeviceList();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/GetDeviceList", ReplyAction="http://tempuri.org/IDeviceNotificationContract/GetDeviceListResponse")]
        System.Threading.Tasks.Task<Online.DevicesManager.DeviceDetails[]> GetDeviceListAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/SubscribeEvent", ReplyAction="http://tempuri.org/IDeviceNotificationContract/SubscribeEventResponse")]
        void SubscribeEvent(int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/SubscribeEvent", ReplyAction="http://tempuri.org/IDeviceNotificationContract/SubscribeEventResponse")]
        System.Threading.Tasks.Task SubscribeEventAsync(int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/UnSubscribeEvent", ReplyAction="http://tempuri.org/IDeviceNotificationContract/UnSubscribeEventResponse")]
        void UnSubscribeEvent(int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/UnSubscribeEvent", ReplyAction="http://tempuri.org/IDeviceNotificationContract/UnSubscribeEventResponse")]
        System.Threading.Tasks.Task UnSubscribeEventAsync(int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/LockDevices", ReplyAction="http://tempuri.org/IDeviceNotificationContract/LockDevicesResponse")]
        Online.DevicesManager.ErrorInfo LockDevices(Online.DevicesManager.DeviceDetails[] devices, int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/LockDevices", ReplyAction="http://tempuri.org/IDeviceNotificationContract/LockDevicesResponse")]
        System.Threading.Tasks.Task<Online.DevicesManager.ErrorInfo> LockDevicesAsync(Online.DevicesManager.DeviceDetails[] devices, int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/UnLockDevices", ReplyAction="http://tempuri.org/IDeviceNotificationContract/UnLockDevicesResponse")]
        void UnLockDevices(Online.DevicesManager.DeviceDetails[] devices, int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/UnLockDevices", ReplyAction="http://tempuri.org/IDeviceNotificationContract/UnLockDevicesResponse")]
        System.Threading.Tasks.Task UnLockDevicesAsync(Online.DevicesManager.DeviceDetails[] devices, int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/UnLockAllDevices", ReplyAction="http://tempuri.org/IDeviceNotificationContract/UnLockAllDevicesResponse")]
        void UnLockAllDevices(int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/UnLockAllDevices", ReplyAction="http://tempuri.org/IDeviceNotificationContract/UnLockAllDevicesResponse")]
        System.Threading.Tasks.Task UnLockAllDevicesAsync(int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/ForceFirmwareUpdateForDevice", ReplyAction="http://tempuri.org/IDeviceNotificationContract/ForceFirmwareUpdateForDeviceResponse")]
        Online.DevicesManager.ErrorInfo ForceFirmwareUpdateForDevice(Online.DevicesManager.DeviceDetails selectedDevice, int PID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceNotificationContract/ForceFirmwareUpdateForDevice", ReplyAction="http://tempuri.org/IDeviceNotificationContract/ForceFirmwareUpdateForDeviceResponse")]
        System.Threading.Tasks.Task<Online.DevicesManager.ErrorInfo> ForceFirmwareUpdateForDeviceAsync(Online.DevicesManager.DeviceDetails selectedDevice, int PID);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IDeviceNotificationContractCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IDeviceNotificationContract/DeviceCollectionUpdatedEventHandler")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Online.DevicesManager.DeviceDetails[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Online.DevicesManager.DeviceDetails))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Online.DevicesManager.Settings_Base))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Online.DevicesManager.ErrorInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Online.DevicesManager.DeviceModeType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Online.DevicesManager.DeviceType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.EventArgs))]
        void DeviceCollectionUpdatedEventHandler(object sender, System.EventArgs e);
    }
}

#pragma warning restore 1591
