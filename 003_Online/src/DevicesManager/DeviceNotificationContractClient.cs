namespace Online.DevicesManager
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DeviceNotificationContractClient : System.ServiceModel.DuplexClientBase<Online.DevicesManager.IDeviceNotificationContract>, Online.DevicesManager.IDeviceNotificationContract
    {
        
        public DeviceNotificationContractClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance)
        {
        }
        
        public DeviceNotificationContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName)
        {
        }
        
        public DeviceNotificationContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public DeviceNotificationContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public DeviceNotificationContractClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress)
        {
        }
        public Online.DevicesManager.DeviceDetails[] GetDeviceList()
        {
            return base.Channel.GetDeviceList();
        }
        
        public System.Threading.Tasks.Task<Online.DevicesManager.DeviceDetails[]> GetDeviceListAsync()
        {
            return base.Channel.GetDeviceListAsync();
        }
        
        public void SubscribeEvent(int PID)
        {
            base.Channel.SubscribeEvent(PID);
        }
        
        public System.Threading.Tasks.Task SubscribeEventAsync(int PID)
        {
            return base.Channel.SubscribeEventAsync(PID);
        }
        
        public void UnSubscribeEvent(int PID)
        {
            base.Channel.UnSubscribeEvent(PID);
        }
        
        public System.Threading.Tasks.Task UnSubscribeEventAsync(int PID)
        {
            return base.Channel.UnSubscribeEventAsync(PID);
        }
        
        public Online.DevicesManager.ErrorInfo LockDevices(Online.DevicesManager.DeviceDetails[] devices, int PID)
        {
            return base.Channel.LockDevices(devices, PID);
        }
        
        public System.Threading.Tasks.Task<Online.DevicesManager.ErrorInfo> LockDevicesAsync(Online.DevicesManager.DeviceDetails[] devices, int PID)
        {
            return base.Channel.LockDevicesAsync(devices, PID);
        }
        
        public void UnLockDevices(Online.DevicesManager.DeviceDetails[] devices, int PID)
        {
            base.Channel.UnLockDevices(devices, PID);
        }
        
        public System.Threading.Tasks.Task UnLockDevicesAsync(Online.DevicesManager.DeviceDetails[] devices, int PID)
        {
            return base.Channel.UnLockDevicesAsync(devices, PID);
        }
        
        public void UnLockAllDevices(int PID)
        {
            base.Channel.UnLockAllDevices(PID);
        }
        
        public System.Threading.Tasks.Task UnLockAllDevicesAsync(int PID)
        {
            return base.Channel.UnLockAllDevicesAsync(PID);
        }
        
        public Online.DevicesManager.ErrorInfo ForceFirmwareUpdateForDevice(Online.DevicesManager.DeviceDetails selectedDevice, int PID)
        {
            return base.Channel.ForceFirmwareUpdateForDevice(selectedDevice, PID);
        }
        
        public System.Threading.Tasks.Task<Online.DevicesManager.ErrorInfo> ForceFirmwareUpdateForDeviceAsync(Online.DevicesManager.DeviceDetails selectedDevice, int PID)
        {
            return base.Channel.ForceFirmwareUpdateForDeviceAsync(selectedDevice, PID);
        }
    }
}
