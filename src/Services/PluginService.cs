using CommonServiceLocator;
using Prism.Events;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.EventHandler;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;

namespace Thorlabs.Device.Plugin.Services
{
    /// <summary>
    /// Starts the plug-in: the host creates it once the EventAggregator is in the ServiceLocator.
    /// It connects the unit that ConnectDeviceEvent names and holds its model.
    /// </summary>
    public class PluginService
    {
        private readonly RibbonContentEventHandler _ribbonContentEventHandler = new RibbonContentEventHandler();

        public PluginService()
        {
            ServiceLocator.Current.GetInstance<EventAggregator>().GetEvent<ConnectDeviceEvent>().Subscribe(OnConnectDevice);
        }

        public SPDC810DataService DataService { get; } = new SPDC810DataService();

        /// <summary>
        /// The model of the connected unit; null while none is connected.
        /// </summary>
        public SPDC810Model Model { get; private set; }

        private void OnConnectDevice(DeviceDetail detail)
        {
            Model = null;
            DataService.TryCloseDevice();
            ThorlabsProduct.ProductName = detail.ProductName;
            if (DataService.TryOpenDevice(detail.PortName) == SPDC810DataService.SUCCESS)
            {
                Model = new SPDC810Model(DataService);
                Model.Init();
            }
        }
    }
}
