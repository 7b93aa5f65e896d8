using System;
using System.Globalization;
using CommonServiceLocator;
using Prism.Events;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.Example;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Services;
using Thorlabs.Device.Shared.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Thorlabs.Device.Plugin.Tests
{
    /// <summary>
    /// The host's part: one EventAggregator in the ServiceLocator, then one start class.
    /// </summary>
    internal static class PluginHost
    {
        /// <summary>
        /// The stand-in units that the test command starts.
        /// </summary>
        public const string Spdc810Port = "/dev/ttyUSB0";
        public const string Spdc810NPort = "/dev/ttyUSB1";
        public const string FaultPort = "/dev/ttyUSB2";
        public const string SlowPort = "/dev/ttyUSB3";
        public const string NoValuePort = "/dev/ttyUSB4";

        public static readonly EventAggregator Events = new EventAggregator();

        public static readonly PluginService Plugin;

        static PluginHost()
        {
            var locator = new HostServiceLocator(Events);
            ServiceLocator.SetLocatorProvider(() => locator);
            Plugin = new PluginService();
        }

        /// <summary>
        /// Runs the steps with every thread's culture one that writes a decimal comma, as on such a
        /// machine, and returns their model.
        /// </summary>
        public static SPDC810Model UnderCommaCulture(Func<SPDC810Model> steps)
        {
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                return steps();
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        /// <summary>
        /// Publishes ConnectDeviceEvent as the host does and returns the model it leaves.
        /// </summary>
        public static SPDC810Model Connect(string productName, string portName)
        {
            Events.GetEvent<ConnectDeviceEvent>().Publish(new DeviceDetail { ProductName = productName, PortName = portName });
            return Plugin.Model;
        }
    }
}
