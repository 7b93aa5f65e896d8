/*
 * Prism pub-sub event whose subscribers receive a DeviceDetail payload when it is published.
 */
using Prism.Events;
using Thorlabs.Device.Shared.Common;

namespace Thorlabs.Device.Plugin.Event
{
    public class ConnectDeviceEvent : PubSubEvent<DeviceDetail> { }
}
