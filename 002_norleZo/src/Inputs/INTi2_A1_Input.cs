/*
 * Builds an i2 input with a fake device package and an amps-only channel whose configuration
 * stores a turns count instead of a sensitivity. The shared input setup runs last, with the
 * channel index lowered by one.
 */
using System;
using System.Collections.Generic;
using GeneralItems.Enums;
using SharedOnlineAndViewer.Configurations.INTi2_A1;
using SharedOnlineAndViewer.DeviceWide.INTi2_A1;
using SharedOnlineAndViewer.Helpers;
using norleZo.ApplicationWide;
using norleZo.FakeHelpers;

namespace norleZo.Inputs
{
    [Serializable()]
    public class INTi2_A1_Input : Input
    {
		[NonSerialized()]
		private static string shortName = "i2", name="INTi2-A1";
		
        public INTi2_A1_Input(AppResources myAppResources, SourceInfo info)
            : base()
        {

            InitializeFakeDevicePackage(info);


            List<string> lst_units = new List<string> {"A"};


            // Turns is the inverse multiplier rounded to a whole number, e.g. 0.001 gives 1000,
            // and 0.003 gives 333.3, which rounds to 333.
            MyInputConfiguration = new ChannelConfiguration(lst_units)
                                       {
                                           Turns = (uint)Math.Round(1 / info.MyDataMultiplier),
                                           IsEditable = false
                                       };

            MyUnits = (MyInputConfiguration as ChannelConfiguration).Units;
            MyDataMultiplier = info.MyDataMultiplier;


            InitializeInputClass(myAppResources, info, info.DeviceChannelIndex - 1, info.DeviceID);

        }

        


        protected override void InitializeFakeDevicePackage(SourceInfo info)
        {
            base.InitializeFakeDevicePackage(info);

            DevicePackage.MyInfo = new INTi2_A1_Info();
            DevicePackage.ID = info.DeviceID;
            // The ID is set first because the fake communicator's serial number copies it.
            DevicePackage.MyCommunicator = new FakeCommunicator() { MySrNo = DevicePackage.ID };
            DevicePackage.MyShortName = shortName;
            DevicePackage.MyDeviceName = DeviceType.INTi2_A1.GetEnumDescription();

        }
	}
}
