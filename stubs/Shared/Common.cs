// Stand-in for the host application's shared library (its device records), which can't be had:
// only the members that the plug-in and its host use.
namespace Thorlabs.Device.Shared.Common
{
    /// <summary>
    /// Device information record; the plug-in only creates one.
    /// </summary>
    public class DeviceInfo
    {
    }

    /// <summary>
    /// One entry of the device list, as the host hands it to ConnectDeviceEvent.
    /// </summary>
    public class DeviceDetail
    {
        public string SerialNumber { get; set; }

        public string ProductName { get; set; }

        public string PortName { get; set; }
    }
}
