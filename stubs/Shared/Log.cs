// Stand-in for the host application's shared library (its log), which can't be had: only the
// members that the plug-in calls.
using System;

namespace Thorlabs.Device.Shared
{
    /// <summary>
    /// Writes one timestamped line per message to standard error.
    /// </summary>
    public static class Log
    {
        public static void WriteLog(string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message);
        }
    }
}
