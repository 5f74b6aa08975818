/*
 * Builds a DAQ input with two output quantities, voltage then current, and wraps them in a DAQ
 * channel configuration. The input takes its units from that configuration. The configuration must
 * exist before the units and multiplier are read, and the base initialization runs last.
 */
using System.Collections.Generic;
using Online.ApplicationWide;
using Online.DeviceWide;

namespace Online.Inputs
{
    [System.Serializable]
    public class DAQ_Input : Input
    {
        public DAQ_Input(AppResources myAppResources, DevPackage myDevicePackage, int inputNo, string serialNo) 
        {
            List<string> output = new List<string>();

            // Input Voltage
            output.Add("V");

            // Input Current
            output.Add("A");

            // Configure Input Structures
            MyInputConfiguration = new SharedOnlineAndViewer.Configurations.DAQ.ChannelConfiguration(output);
            // Update Units
            MyUnits = ((MyInputConfiguration as SharedOnlineAndViewer.Configurations.DAQ.ChannelConfiguration).Units);
            // The multiplier is the reciprocal of the configured sensitivity; for example, a
            // sensitivity of 0.5 gives a multiplier of 2.
            MyDataMultiplier = 1d / ((MyInputConfiguration as SharedOnlineAndViewer.Configurations.DAQ.ChannelConfiguration).Sensitivity);
            InitializeInputClass(myAppResources, myDevicePackage, inputNo, serialNo);            
        }
		
    }
}
