/*
 * Starts the example host under mono as a child process, feeds it a fixed command script on
 * standard input, and checks its whole output. Every line of the script is run in order, and
 * errors must not stop the ones after them.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Thorlabs.Device.Plugin.Tests
{
    public class ConsoleHostTests
    {
        [Fact]
        public void HostListsConnectsRunsModelCommandsAndGoesOnAfterErrors()
        {
            // Closes any unit this test process still holds from an earlier test, before the child
            // host connects to one.
            PluginHost.Plugin.DataService.TryCloseDevice();
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExampleHost.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };

            string output;
            using (var host = Process.Start(start))
            {
                // Lists, connects the first entry, then tries an unknown word, an unparsable value
                // and a valid one, and quits.
                host.StandardInput.Write("list\nconnect 1\nFooBar\nPumpPower abc\nPumpPower 3\nquit\n");
                // Reads until the host closes its output, which happens after quit.
                output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
            }

            Assert.Contains("1: ", output);
            Assert.Contains("5 units", output);
            Assert.Contains("connected: ", output);
            Assert.Contains("error: unknown command or wrong number of values: FooBar", output);
            Assert.Contains("error: Input string was not in a correct format.", output);
            // The change printout followed by "ok" must be the last output, so nothing is printed
            // after quit.
            Assert.EndsWith("PumpPower = 3\nok\n", output);
        }
    }
}
