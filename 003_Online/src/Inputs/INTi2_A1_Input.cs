/*
 * Builds an input with a single output quantity and wraps it in this device's channel
 * configuration. The input takes both its units and its data multiplier from that configuration.
 * The configuration is assigned first because every later step reads from it, and the base input
 * initialization receives the application and device context last.
 */
using System.Collections.Generic;
using Online.ApplicationWide;
using Online.DeviceWide;

namespace Online.Inputs
{
    [System.Serializable]
    public class INTi2_A1_Input : Input   
    {
        public INTi2_A1_Input(AppResources myAppResources, DevPackage myDevicePackage, int inputNo, string serialNo) 
        {
            List<string> output = new List<string>();

            // Input Audio       
            output.Add("A");

            // Acceleration Characteristics
            // Configure Input Structures
            MyInputConfiguration = new SharedOnlineAndViewer.Configurations.INTi2_A1.ChannelConfiguration(output);
            // Update Units
            MyUnits = ((MyInputConfiguration as SharedOnlineAndViewer.Configurations.INTi2_A1.ChannelConfiguration).Units);
            // Here the multiplier comes from the configuration's own method rather than from a
            // reciprocal of sensitivity.
            MyDataMultiplier = (MyInputConfiguration as SharedOnlineAndViewer.Configurations.INTi2_A1.ChannelConfiguration).GetMultilplier();

            InitializeInputClass(myAppResources, myDevicePackage, inputNo, serialNo);
        }
    }
}
