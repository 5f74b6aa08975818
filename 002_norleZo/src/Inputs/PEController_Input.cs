/*
 * Builds a PEController input with a fake device package and a fixed, non-editable V/A channel
 * configuration. It then runs the shared input setup with the channel index lowered by one, e.g.
 * channel 1 becomes 0.
 */
using System;
using System.Collections.Generic;
using GeneralItems.Enums;
using SharedOnlineAndViewer.Configurations.PEController;
using SharedOnlineAndViewer.Helpers;
using norleZo.ApplicationWide;
using norleZo.FakeHelpers;

namespace norleZo.Inputs
{
    [Serializable()]
    public class PEController_Input : Input
    {
		[NonSerialized()]
		private static string shortName = "PEC", name="PEController";
		
        public PEController_Input(AppResources myAppResources, SourceInfo info)
            : base()
        {

            InitializeFakeDevicePackage(info);

            List<string> lst_units = new List<string> {"V", "A"};


            // Sensitivity is the inverse of the data multiplier, so 0.1 gives 10.
            MyInputConfiguration = new ChannelConfiguration(lst_units)
                                       {
                                           Sensitivity = 1 / info.MyDataMultiplier,
                                           IsEditable = false
                                       };

            // The as cast cannot yield null here, because the configuration was just created as a
            // ChannelConfiguration.
            MyUnits = (MyInputConfiguration as ChannelConfiguration).Units;
            MyDataMultiplier = info.MyDataMultiplier;


            InitializeInputClass(myAppResources, info, info.DeviceChannelIndex - 1, info.DeviceID);

        }
        protected override void InitializeFakeDevicePackage(SourceInfo info)
        {
            base.InitializeFakeDevicePackage(info);

            DevicePackage.MyInfo = new SharedOnlineAndViewer.DeviceWide.PEController.PEController_Info();
            DevicePackage.ID = info.DeviceID;
            // Uses the ID set just above as the communicator's serial number, so these two lines
            // must keep their order.
            DevicePackage.MyCommunicator = new FakeCommunicator() { MySrNo = DevicePackage.ID };
            DevicePackage.MyShortName = shortName;
            DevicePackage.MyDeviceName = DeviceType.Piezo.GetEnumDescription();

        }
	}
}
