using System.Reflection;
using System.Runtime.Serialization;
using DeviceCommunicationModule.HelperClasses;
using Online.DeviceWide;
using Online.DeviceWide.INT_DAQ;
using Online.DeviceWide.PEController;
using SharedOnlineAndViewer.DeviceWide;
using SharedOnlineAndViewer.DeviceWide.INT_DAQ;
using SharedOnlineAndViewer.DeviceWide.PEController;
using SolutionWideEnums.Device;
using Xunit;

namespace Online.Tests
{
    /// <summary>
    /// Device selection: the rate each ticked probe asks for, the group's peak, and the rate each
    /// probe then runs at (HardwareSettingsViewModel.ComputeClosestSamplingRateSynched); the
    /// connect goes on only when the slowest and the peak agree.
    /// </summary>
    public class HardwareSelectionTests
    {
        /// <summary>
        /// A ticked package as the device list builds it. Its constructor needs the running
        /// program, so the rate passes run on a bare one that holds its probe's communicator.
        /// </summary>
        private static DevPackage Ticked<T>(DevInfo info, DeviceType type, decimal requiredRate) where T : DevPackage
        {
            T package = (T)FormatterServices.GetUninitializedObject(typeof(T));
            package.MyInfo = info;
            package.MyCommunicator = DeviceCommunicationModule.Selector.Selector.GetDeviceCommunicator(
                new DeviceIdentifier { SrNo = "X/1", Type = type }, package, new PEController_DataAndIndexers(info));
            typeof(DevPackage).GetField("_IsActivated", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(package, true);
            typeof(DevPackage).GetField("_MyRequiredSamplingRate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(package, requiredRate);
            return package;
        }

        /// <summary>
        /// The slowest rate among the packages after each is set to the peak.
        /// </summary>
        private static decimal Slowest(decimal peak, params DevPackage[] packages)
        {
            decimal slowest = peak;
            foreach (DevPackage package in packages)
            {
                Assert.True(package.SetPossibleSamplingRate(peak));
                if (package.MyPossibleSamplingRate < slowest)
                    slowest = package.MyPossibleSamplingRate;
            }
            return slowest;
        }

        [Fact]
        public void ProbesAskingDifferentRatesAgreeOnlyAtOneRate()
        {
            // The DAQ asks for 500 kS/s and the PE controller for 125 kS/s: the peak is 500 kS/s, which
            // the controller runs at a quarter of, so the slowest and the peak differ and the connect
            // is refused.
            DevPackage daq = Ticked<INT_DAQ_PackageAsync>(new INT_DAQ_Info(), DeviceType.INTEGRATED_DAQ__VERSION_A1P0, 500000);
            DevPackage controller = Ticked<PEController_PackageAsync>(new PEController_Info(), DeviceType.PE_CONTROLLER__VERSION_A1P0, 125000);
            decimal peak = System.Math.Max(daq.GetDesiredandPossibleSamplingRate(), controller.GetDesiredandPossibleSamplingRate());
            Assert.Equal(500000, peak);
            Assert.Equal(125000, Slowest(peak, daq, controller));
            Assert.Equal(4u, controller.MyDataRateMultiplier);

            // The DAQ asked for 125 kS/s: both run at it.
            typeof(DevPackage).GetField("_MyRequiredSamplingRate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(daq, 125000m);
            peak = System.Math.Max(daq.GetDesiredandPossibleSamplingRate(), controller.GetDesiredandPossibleSamplingRate());
            Assert.Equal(125000, Slowest(peak, daq, controller));
            Assert.Equal(125000, daq.MyPossibleSamplingRate);
        }
    }
}
