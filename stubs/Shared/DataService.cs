// Stand-in for the host application's shared library (the base of device data services), which
// can't be had: only the members that the plug-in calls.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Thorlabs.Device.Shared.DeviceDataService
{
    /// <summary>
    /// Base of a device data service: one device handle, and one worker thread that runs the
    /// device commands in turn.
    /// </summary>
    public abstract class DataService
    {
        /// <summary>
        /// -1 while no device is open.
        /// </summary>
        protected int deviceHandle = -1;

        private BlockingCollection<Task<int>> queue;
        private Thread queueThread;

        public bool IsConnected
        {
            get { return deviceHandle >= 0; }
        }

        public string SerialNO { get; set; }

        public abstract int TryOpenDevice(string serialNo);

        public abstract int TryCloseDevice();

        protected void StartQueueThread()
        {
            var commands = new BlockingCollection<Task<int>>();
            queueThread = new Thread(() =>
            {
                foreach (var command in commands.GetConsumingEnumerable())
                {
                    command.RunSynchronously();
                }
            });
            queueThread.IsBackground = true;
            queueThread.Start();
            queue = commands;
        }

        protected void StopQueueThread()
        {
            if (queue == null)
            {
                return;
            }
            queue.CompleteAdding();
            queueThread.Join();
            queue = null;
            queueThread = null;
        }

        /// <summary>
        /// Runs the function on the worker thread and returns its result, or throws its exception;
        /// -1 when no worker runs.
        /// </summary>
        protected int Invoke(Func<int> function)
        {
            var commands = queue;
            if (commands == null)
            {
                return -1;
            }
            var command = new Task<int>(function);
            commands.Add(command);
            return command.GetAwaiter().GetResult();
        }
    }
}
