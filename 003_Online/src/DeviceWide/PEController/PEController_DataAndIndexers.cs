using DeviceCommunicationModule.Selector;
using HidSharp;
using Online.ApplicationWide;
using Online.Inputs;
using SharedOnlineAndViewer.DeviceWide.PEController;
using SolutionWideEnums.Device;


using GeneralItems.Classes;
using DeviceCommunicationModule.HelperInterfaces.Devices;
using DeviceCommunicationModule.HelperClasses;
using DeviceCommunicationModule.EventArguments;
using GeneralItems.Classes.HardwareUtilities;
using System.Windows;
using System.Windows.Threading;
using Online.Helpers;
using Online.DevicesManager;

namespace Online.DeviceWide.PEController
{
    public class PEController_DataAndIndexers:DevDataAndIndexrers
    {       
        public PEController_DataAndIndexers(DevInfo info)
        {
             this.InputsData = new double[info.NoOfInputs][];
        }
    }
}
