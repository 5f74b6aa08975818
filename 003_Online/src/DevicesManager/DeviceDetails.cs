using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Online.DevicesManager
{
    [DebuggerStepThrough()]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable()]
    [DataContract(Name="DeviceDetails", Namespace="http://schemas.datacontract.org/2004/07/DeviceManagmentLibrary.Classes")]
    public class DeviceDetails : IExtensibleDataObject, INotifyPropertyChanged
    {

        [NonSerialized()]
        private ExtensionDataObject extensionDataField;

        [OptionalField()]
        private bool IsNotAvailableForAllocationField;

        [OptionalField()]
        private System.Nullable<int> PIDOfLockingProcessField;

        [OptionalField()]
        private Online.DevicesManager.Settings_Base SettingsField;
        
        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        [DataMember()]
        public bool IsNotAvailableForAllocation
        {
            get
            {
                return this.IsNotAvailableForAllocationField;
            }
            set
            {
                if ((this.IsNotAvailableForAllocationField.Equals(value) != true))
                {
                    this.IsNotAvailableForAllocationField = value;
                    this.RaisePropertyChanged("IsNotAvailableForAllocation");
                }
            }
        }
        
        [DataMember()]
        public System.Nullable<int> PIDOfLockingProcess
        {
            get
            {
                return this.PIDOfLockingProcessField;
            }
            set
            {
                if ((this.PIDOfLockingProcessField.Equals(value) != true))
                {
                    this.PIDOfLockingProcessField = value;
                    this.RaisePropertyChanged("PIDOfLockingProcess");
                }
            }
        }
        
        [DataMember()]
        public Online.DevicesManager.Settings_Base Settings
        {
            get
            {
                return this.SettingsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SettingsField, value) != true))
                {
                    this.SettingsField = value;
                    this.RaisePropertyChanged("Settings");
                }
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [DebuggerStepThrough()]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable()]
    [DataContract(Name="Settings_Base", Namespace="http://schemas.datacontract.org/2004/07/DeviceManagmentLibrary.Classes")]
    public class Settings_Base : IExtensibleDataObject, INotifyPropertyChanged
    {
        
        [NonSerialized()]
        private ExtensionDataObject extensionDataField;

        [OptionalField()]
        private string BootLoaderVersionField;

        [OptionalField()]
        private string FirmwareVersionField;

        [OptionalField()]
        private string HardwareVersionField;

        [OptionalField()]
        private Online.DevicesManager.DeviceModeType ModeField;

        [OptionalField()]
        private string NameField;

        [OptionalField()]
        private string PathField;

        [OptionalField()]
        private string SrNoField;

        [OptionalField()]
        private Online.DevicesManager.DeviceType TypeField;
        
        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        [DataMember()]
        public string BootLoaderVersion
        {
            get
            {
                return this.BootLoaderVersionField;
            }
            set
            {
                if ((object.ReferenceEquals(this.BootLoaderVersionField, value) != true))
                {
                    this.BootLoaderVersionField = value;
                    this.RaisePropertyChanged("BootLoaderVersion");
                }
            }
        }
        
        [DataMember()]
        public string FirmwareVersion
        {
            get
            {
                return this.FirmwareVersionField;
            }
            set
            {
                if ((object.ReferenceEquals(this.FirmwareVersionField, value) != true))
                {
                    this.FirmwareVersionField = value;
                    this.RaisePropertyChanged("FirmwareVersion");
                }
            }
        }
        
        [DataMember()]
        public string HardwareVersion
        {
            get
            {
                return this.HardwareVersionField;
            }
            set
            {
                if ((object.ReferenceEquals(this.HardwareVersionField, value) != true))
                {
                    this.HardwareVersionField = value;
                    this.RaisePropertyChanged("HardwareVersion");
                }
            }
        }
        
        [DataMember()]
        public Online.DevicesManager.DeviceModeType Mode
        {
            get
            {
                return this.ModeField;
            }
            set
            {
                if ((this.ModeField.Equals(value) != true))
                {
                    this.ModeField = value;
                    this.RaisePropertyChanged("Mode");
                }
            }
        }
        
        [DataMember()]
        public string Name
        {
            get
            {
                return this.NameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.NameField, value) != true))
                {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [DataMember()]
        public string Path
        {
            get
            {
                return this.PathField;
            }
            set
            {
                if ((object.ReferenceEquals(this.PathField, value) != true))
                {
                    this.PathField = value;
                    this.RaisePropertyChanged("Path");
                }
            }
        }
        
        [DataMember()]
        public string SrNo
        {
            get
            {
                return this.SrNoField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SrNoField, value) != true))
                {
                    this.SrNoField = value;
                    this.RaisePropertyChanged("SrNo");
                }
            }
        }
        
        [DataMember()]
        public Online.DevicesManager.DeviceType Type
        {
            get
            {
                return this.TypeField;
            }
            set
            {
                if ((this.TypeField.Equals(value) != true))
                {
                    this.TypeField = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [DebuggerStepThrough()]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable()]
    [DataContract(Name = "ErrorInfo", Namespace = "http://schemas.datacontract.org/2004/07/DeviceManagmentLibrary.Classes")]
    public class ErrorInfo : IExtensibleDataObject, INotifyPropertyChanged
    {

        [NonSerialized()]
        private ExtensionDataObject extensionDataField;

        [OptionalField()]
        private string ErrorField;

        [OptionalField()]
        private bool IsNotFaultedField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMember()]
        public string Error
        {
            get
            {
                return this.ErrorField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ErrorField, value) != true))
                {
                    this.ErrorField = value;
                    this.RaisePropertyChanged("Error");
                }
            }
        }

        [DataMember()]
        public bool IsNotFaulted
        {
            get
            {
                return this.IsNotFaultedField;
            }
            set
            {
                if ((this.IsNotFaultedField.Equals(value) != true))
                {
                    this.IsNotFaultedField = value;
                    this.RaisePropertyChanged("IsNotFaulted");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
