/*
 * Builds an input for a DAQ channel that has no real device behind it. The constructor first fills
 * a device package with a fake communicator. It then sets a fixed, non-editable channel
 * configuration with V and A units, and last hands the source info to the shared input setup.
 */
using System;
using System.Collections.Generic;
using GeneralItems.Enums;
using SharedOnlineAndViewer.Configurations.DAQ;
using SharedOnlineAndViewer.Helpers;
using norleZo.ApplicationWide;
using norleZo.FakeHelpers;

namespace norleZo.Inputs
{
    [Serializable()]
    public class DAQ_Input : Input
    {
		[NonSerialized()]
		private static string shortName = "DAQ", name="INT-DAQ";
		
        public DAQ_Input(AppResources myAppResources, SourceInfo info)
            : base()
        {

            InitializeFakeDevicePackage(info);

            List<string> lst_units = new List<string> {"V", "A"};


            // Sensitivity is the inverse of the data multiplier, e.g. a multiplier of 0.5 gives a
            // sensitivity of 2.
            MyInputConfiguration = new ChannelConfiguration(lst_units)
                                       {
                                           Sensitivity = 1 / info.MyDataMultiplier,
                                           IsEditable = false
                                       };

            MyUnits = (MyInputConfiguration as ChannelConfiguration).Units;
            MyDataMultiplier = info.MyDataMultiplier;


            // The channel index passed on is one less than the one in the source info, e.g.
            // channel 3 becomes 2.
            InitializeInputClass(myAppResources, info, info.DeviceChannelIndex - 1, info.DeviceID);

            

        }
        protected override void InitializeFakeDevicePackage(SourceInfo info)
        {
            base.InitializeFakeDevicePackage(info);

            DevicePackage.MyInfo = new SharedOnlineAndViewer.DeviceWide.INT_DAQ.INT_DAQ_Info();
            DevicePackage.ID = info.DeviceID;
            // The communicator's serial number is read from DevicePackage.ID, so the ID must be
            // set on the line before.
            DevicePackage.MyCommunicator = new FakeCommunicator() { MySrNo = DevicePackage.ID };
            DevicePackage.MyShortName = shortName;
            DevicePackage.MyDeviceName = DeviceType.INT_DAQ.GetEnumDescription();

        }
	}
}
