/*
 * Builds a bridge input backed by a fake device package, with a fixed V/A channel configuration
 * and a one-entry range list. The constructor fills the device package first, then the
 * configuration and multiplier, then the shared input setup. Only after that does it build the
 * ranges, whose setter raises a change notification for bindings.
 */
using System;
using System.Collections.Generic;
using GeneralItems.Classes;
using GeneralItems.Enums;
using Microsoft.Win32;
using SharedOnlineAndViewer.Configurations.INTBridge;
using SharedOnlineAndViewer.DeviceWide.INT_Bridge;
using SharedOnlineAndViewer.Helpers;
using norleZo.ApplicationWide;
using DoublePrePostFormat = GeneralItems.Classes.DoublePrePostFormat;
using norleZo.FakeHelpers;

namespace norleZo.Inputs
{
    [Serializable()]
    public class INTBridge_Input : Input
    {
        private TwoStateSingleSelectableCollection _MyRanges;
		[NonSerialized()]
		private static string shortName = "Bridge", name="INT-Bridge";
		
        public INTBridge_Input(AppResources myAppResources, SourceInfo info)
            : base()
        {


            InitializeFakeDevicePackage(info);


            List<string> lst_units = new List<string> { "V", "A" };


            // Sensitivity is the inverse of the data multiplier, e.g. 0.25 gives 4.
            MyInputConfiguration = new ChannelConfiguration(lst_units)
            {
                Sensitivity = 1 / info.MyDataMultiplier,
                IsEditable = false
            };

            MyUnits = (MyInputConfiguration as ChannelConfiguration).Units;
            MyDataMultiplier = info.MyDataMultiplier;


            InitializeInputClass(myAppResources, info, info.DeviceChannelIndex - 1, info.DeviceID);
            InitializeRanges(info);


        }

        protected override void InitializeFakeDevicePackage(SourceInfo info)
        {
            base.InitializeFakeDevicePackage(info);

            DevicePackage.MyInfo = new INT_Bridge_Info();
            DevicePackage.ID = info.DeviceID;
            // The serial number is read from DevicePackage.ID, so the ID must be set on the line
            // before.
            DevicePackage.MyCommunicator = new FakeCommunicator() { MySrNo = DevicePackage.ID };
            DevicePackage.MyShortName = shortName;
            DevicePackage.MyDeviceName = DeviceType.INT_Bridge.GetEnumDescription();

        }

        public TwoStateSingleSelectableCollection MyRanges
        {
            get { return _MyRanges; }
            set
            {
                _MyRanges = value;
                OnPropertyChanged("MyRanges");
            }
        }

        private void InitializeRanges(SourceInfo info)
        {
            // The collection is tied to the application dispatcher, so this needs
            // Application.Current to be set.
            MyRanges = new TwoStateSingleSelectableCollection(System.Windows.Application.Current.Dispatcher);
            // The only range is ±MyRange volts, e.g. MyRange 10 shows as ±10 V. It is selected at
            // once, so the list starts with its one item chosen.
            MyRanges.AddItem(new DoublePrePostFormat() { MyPreFix = '±'.ToString(), MyPostFix = "V", MyValue = info.MyRange });
            MyRanges.MyItems[0].IsSelected = true;

        }

    }
}
