/*
 * Groups a DevInfo value, a FakeCommunicator and several descriptive strings into one object. It
 * has no behaviour beyond its property accessors, and the constructor leaves every property unset.
 */
using SharedOnlineAndViewer.DeviceWide;
namespace norleZo.FakeHelpers
{
    public class FakeDevicePackage
    {
        public string ModelAndNameWithConnectionIndex { get; set; }
        public DevInfo MyInfo { get; set; }
        public string ID { get; set; }
        public FakeCommunicator MyCommunicator { get; set; }

        public string MyShortName { get; set; }
        public string MyDeviceName { get; set; }
        public FakeDevicePackage()
        {
        }
    }
}
