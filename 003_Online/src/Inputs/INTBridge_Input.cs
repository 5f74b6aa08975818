using System.Collections.Generic;
using Online.ApplicationWide;
using Online.DeviceWide;
using System.Reflection;
using System;
using GeneralItems.Classes;
using System.Windows;
using SharedOnlineAndViewer.SingleInstance;
using Online.Channels;
using SharedOnlineAndViewer.Configurations.INTBridge;

namespace Online.Inputs
{
    [Serializable]
    public class INTBridge_Input : Input
    {
        [NonSerialized]
        private DeviceCommunicationModule.HelperInterfaces.Devices.IINT_Bridge_Communicator communicator;
        
        private TwoStateSingleSelectableCollection _MyRanges;
        
        [NonSerialized]
        private bool avoidRangeChange = false;

        public INTBridge_Input(AppResources myAppResources, DevPackage myDevicePackage, int inputNo, string serialNo) 
        {
            List<string> output = new List<string>();

            // Input Voltage
            output.Add("V");

            // Input Current
            output.Add("A");

            // Configure Input Structures
            MyInputConfiguration = new ChannelConfiguration(output);
            // Update Units
            MyUnits = ((MyInputConfiguration as ChannelConfiguration).Units);
            // Converts raw values using the reciprocal of the sensitivity; a sensitivity of 0.5
            // gives a multiplier of 2.
            MyDataMultiplier = 1d/((MyInputConfiguration as ChannelConfiguration).Sensitivity);
            
            InitializeInputClass(myAppResources, myDevicePackage, inputNo, serialNo);

            // Range requires the InitializeInputClass to have been called firstly, as it contains
            // the communication module 
            InitializeRanges();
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

        /// <summary>
        /// Initialize Ranges from the Communication Module
        /// </summary>
        private void InitializeRanges()
        {
            MyRanges = new TwoStateSingleSelectableCollection(Application.Current.Dispatcher);
            communicator = DevicePackage.MyCommunicator as DeviceCommunicationModule.HelperInterfaces.Devices.IINT_Bridge_Communicator;

            for (int i = 0; i < communicator.MyRanges.Length; i++)
            {
                MyRanges.AddItem(new DoublePrePostFormat() { MyPreFix = '±'.ToString(), MyPostFix = "V", MyValue = communicator.MyRanges[i] });
            }
            MyRanges.SelectionUpdated += new System.EventHandler<System.EventArgs>(MyRanges_SelectionUpdated);
            // Selecting the first range raises SelectionUpdated, which sends that range to the
            // device when it is connected, so the device matches the shown selection at start.
            MyRanges.MyItems[0].IsSelected = true;
            // Subscribed last so device changes only reach a list that is already filled.
            communicator.SetRange += new System.EventHandler<System.EventArgs>(communicator_SetRange);
        }

        /// <summary>
        /// Handles Range Setting of the device, thereafter updating the user interface
        /// </summary>
        void communicator_SetRange(object sender, System.EventArgs e)
        {
            // Only updates the UI when it differs from the device; selecting it raises
            // SelectionUpdated, which sends the range back to the device.
            if(communicator.MyRangeIndex != MyRanges.MySelectedIndex)
            {   // The User Interface is not of the same value as in the device
                MyRanges.MyItems[communicator.MyRangeIndex].IsSelected = true;
            }
        }

        void MyRanges_SelectionUpdated(object sender, System.EventArgs e)
        {
            if (avoidRangeChange == false)
            {   // The number is the same because the new range has not been set yet
                // So only attempt to change the range when the device is connected
                if (SharedFlags.Instance.IsConnected)
                {
                    // The index is cast to byte, so only the first 256 ranges can be addressed.
                    communicator.SetNewRange((byte)MyRanges.MySelectedIndex, false);                    
                }
            }
        }

        public override void DeSerialize(Channel source)
        {
            inLockMode = true;
            try
            {   // If Source is an INT Bridge Channel, assign the settings
                // A source of any other type resets the ranges to their defaults.
                if (source is INTBridge_Input && (source != null))
                {
                    INTBridge_Input theSource = (source as INTBridge_Input);
                    MyRanges.DeSerialize(theSource.MyRanges);                    
                }
                else
                {   // if not, reset the settings
                    MyRanges.DeSerialize(null);                    
                }

                base.DeSerialize(source);
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
            inLockMode = false;
        }
    }
}
