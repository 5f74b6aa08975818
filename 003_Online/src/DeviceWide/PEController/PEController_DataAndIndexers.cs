/*
 * Data-and-index holder for the PE controller, allocating one input-data slot per input reported
 * by the device info.
 */
using Online.ApplicationWide;
using Online.Inputs;


using System.Windows;
using System.Windows.Threading;
using Online.Helpers;
using Online.DevicesManager;

namespace Online.DeviceWide.PEController
{
    public class PEController_DataAndIndexers:DevDataAndIndexrers
    {       
        public PEController_DataAndIndexers(SharedOnlineAndViewer.DeviceWide.DevInfo info)
        {
             this.InputsData = new double[info.NoOfInputs][];
        }
    }
}
