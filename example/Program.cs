// A console stand-in for the application that loads the plug-in: it does the host's part and no
// more, and takes typed commands (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using Prism.Events;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Services;
using Thorlabs.Device.Shared.Common;

namespace Thorlabs.Device.Plugin.Example
{
    /// <summary>
    /// A service locator that holds the host's one EventAggregator.
    /// </summary>
    public class HostServiceLocator : ServiceLocatorImplBase
    {
        /// <summary>
        /// The one aggregator that every lookup returns; the host and the plug-in share it, so
        /// events one publishes reach the other's subscribers.
        /// </summary>
        private readonly EventAggregator _eventAggregator;

        public HostServiceLocator(EventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// serviceType and key are ignored, so every request gets the same aggregator, including
        /// PluginService's GetInstance&lt;EventAggregator&gt; call.
        /// </summary>
        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _eventAggregator;
        }

        /// <summary>
        /// A one-element sequence holding the same aggregator, whatever type is asked for.
        /// </summary>
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return new object[] { _eventAggregator };
        }
    }

    /// <summary>
    /// Loads the plug-in and runs one typed command a line until quit or the end of input.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Shared by Main's status subscription, the events Run publishes and, through the locator,
        /// the plug-in.
        /// </summary>
        private static readonly EventAggregator EventAggregator = new EventAggregator();
        private static PluginService plugin;
        /// <summary>
        /// The entries of the last list command; it starts empty, so "connect 1" before any "list"
        /// indexes an empty array and is reported as an error.
        /// </summary>
        private static string[] entries = new string[0];

        public static void Main()
        {
            var locator = new HostServiceLocator(EventAggregator);
            // The provider must be set before PluginService is created, because its constructor
            // reads ServiceLocator.Current to subscribe to ConnectDeviceEvent.
            ServiceLocator.SetLocatorProvider(() => locator);
            plugin = new PluginService();
            EventAggregator.GetEvent<UpdateStatusEvent>().Subscribe(text => Console.WriteLine("status: " + text));

            string line;
            // The loop ends at the end of input (ReadLine gives null) or on a line that trims to
            // "quit".
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // Runs of spaces give no empty words: "  connect   1 " gives ["connect", "1"], and
                // a blank line gives no words and is skipped.
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // A failing command prints one error line and the loop goes on with the next line.
                try
                {
                    if (words.Length > 0)
                    {
                        Run(words[0], words.Skip(1).ToArray());
                    }
                }
                catch (Exception e)
                {
                    // Reflection calls in RunModelCommand wrap the model's exceptions in
                    // TargetInvocationException; unwrapping to the innermost one prints the
                    // model's own message.
                    while (e is TargetInvocationException && e.InnerException != null)
                    {
                        e = e.InnerException;
                    }
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Host commands are matched first, so a model member named list, connect, disconnect, save
        /// or load can't be reached; any other word goes to RunModelCommand.
        /// </summary>
        private static void Run(string command, string[] arguments)
        {
            switch (command)
            {
                case "list":
                    string result = "";
                    // List fills result with comma-separated entries; empty entries are dropped,
                    // so "a,b," counts 2 units.
                    plugin.DataService.List(ref result);
                    entries = result.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Numbered from 1, matching the number that connect takes.
                    for (int i = 0; i < entries.Length; i++)
                    {
                        Console.WriteLine("{0}: {1}", i + 1, entries[i]);
                    }
                    Console.WriteLine("{0} units", entries.Length);
                    return;
                case "connect":
                    // "connect 2" picks entries[1] and splits it on '&': field 0 is the serial, 1
                    // the product, 3 the port, and field 2 is not read. A missing or non-numeric
                    // argument throws and is reported by Main.
                    var fields = entries[int.Parse(arguments[0]) - 1].Split('&');
                    var detail = new DeviceDetail { SerialNumber = fields[0], ProductName = fields[1], PortName = fields[3] };
                    // Publish calls the plug-in's handler on this thread before it returns; the
                    // handler clears Model first and sets it only when the port opens, so null
                    // here means the open failed.
                    EventAggregator.GetEvent<ConnectDeviceEvent>().Publish(detail);
                    if (plugin.Model == null)
                    {
                        throw new InvalidOperationException("no unit answered at " + detail.PortName);
                    }
                    Console.WriteLine("connected: {0} {1} at {2}", detail.ProductName, detail.SerialNumber, detail.PortName);
                    // Prints every public property of the new model once.
                    foreach (var property in typeof(SPDC810Model).GetProperties())
                    {
                        Show(plugin.Model, property.Name);
                    }
                    // Later changes are printed as they are raised.
                    plugin.Model.PropertyChanged += (sender, e) => Show(sender, e.PropertyName);
                    return;
                case "disconnect":
                    // Prints the return code of TryCloseDevice.
                    Console.WriteLine("disconnected: {0}", plugin.DataService.TryCloseDevice());
                    return;
                case "save":
                    EventAggregator.GetEvent<SaveProfileEvent>().Publish("");
                    return;
                case "load":
                    EventAggregator.GetEvent<LoadProfileEvent>().Publish("");
                    return;
            }
            RunModelCommand(command, arguments);
        }

        /// <summary>
        /// Calls a public method of the current model, or sets one of its properties, by name.
        /// </summary>
        private static void RunModelCommand(string name, string[] arguments)
        {
            // Only public instance methods declared on SPDC810Model itself count, accessors and
            // other special-name methods are left out, and the parameter count must equal the
            // number of values given.
            var method = typeof(SPDC810Model).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == name && !m.IsSpecialName && m.GetParameters().Length == arguments.Length);
            var property = typeof(SPDC810Model).GetProperty(name);
            // Fails when no method fits and the property is missing, has no public setter or is
            // not given exactly one value. This is checked before the model, so "FooBar" reports
            // an unknown command even with no unit connected.
            if (method == null && (property == null || property.GetSetMethod() == null || arguments.Length != 1))
            {
                throw new ArgumentException("unknown command or wrong number of values: " + name);
            }
            if (plugin.Model == null)
            {
                throw new InvalidOperationException("no unit connected");
            }
            if (method != null)
            {
                var parameters = method.GetParameters();
                // Each word is converted to its parameter's type with the invariant culture, so
                // "7.5" parses on any machine. "abc" for a double throws FormatException.
                var values = arguments.Select((argument, i) => Convert.ChangeType(argument, parameters[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
                method.Invoke(plugin.Model, values);
            }
            else
            {
                // "PumpPower 3" converts "3" to the property's type and sets it.
                property.SetValue(plugin.Model, Convert.ChangeType(arguments[0], property.PropertyType, CultureInfo.InvariantCulture));
            }
            // When the setter raises PropertyChanged, the handler attached at connect prints the
            // new value before this line.
            Console.WriteLine("ok");
        }

        /// <summary>
        /// Looks the property up on the model's runtime type and prints with the invariant culture,
        /// so decimals keep a point.
        /// </summary>
        private static void Show(object model, string propertyName)
        {
            var value = model.GetType().GetProperty(propertyName).GetValue(model);
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} = {1}", propertyName, value));
        }
    }
}
