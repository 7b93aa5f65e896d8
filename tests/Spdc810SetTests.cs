/*
 * Exercises the SPDC810 command set through the shared PluginHost plugin: listing units,
 * connecting, and then reading and writing pump power, laser and channel state, status, identity,
 * up-times and limits. Every test after the listing goes through PluginHost.Connect and then calls
 * model methods before asserting model properties. The tests share one
 * PluginHost.Plugin.DataService, so connecting or closing in one test changes the connection state
 * the others see.
 */
using System;
using System.Linq;
using Xunit;

namespace Thorlabs.Device.Plugin.Tests
{
    /// <summary>
    /// The device jobs on the SPDC810 command set, against the stand-in units.
    /// </summary>
    public class Spdc810SetTests
    {
        [Fact]
        public void ListFindsEveryUnitWithSerialProductAndPort()
        {
            var dataService = PluginHost.Plugin.DataService;
            // Closes any device left open by another test, so List runs with no connection held.
            dataService.TryCloseDevice();
            string result = null;

            // List returns the unit count and fills result through the ref argument.
            Assert.Equal(5, dataService.List(ref result));

            // Each entry ends with a comma, so the trailing one is trimmed before Split; otherwise
            // Split would add an empty last entry.
            Assert.EndsWith(",", result);
            // The entries are sorted ordinally so discovery order does not matter; each one is
            // serial&product&maker&port.
            Assert.Equal(
                new[]
                {
                    "54321&SPDC810N&Thorlabs&/dev/ttyUSB1", "97531&SPDC810N&Thorlabs&/dev/ttyUSB4", "SN12345&SPDC810&Thorlabs&/dev/ttyUSB0",
                    "SN24680&SPDC810&Thorlabs&/dev/ttyUSB3", "SN67890&SPDC810&Thorlabs&/dev/ttyUSB2",
                },
                result.TrimEnd(',').Split(',').OrderBy(entry => entry, StringComparer.Ordinal));
        }

        [Fact]
        public void InitReadsTheSavedPumpPowerAndLeavesChannelOneOnAndTheLaserOff()
        {
            var model = PluginHost.Connect("SPDC810", PluginHost.Spdc810Port);
            // Changes power, channel and laser before reconnecting, so the next Connect has
            // something to restore.
            model.PumpPower = 12.5;
            model.DisableChannel(1);
            model.TurnLaserOn();

            // Reconnecting must read back the saved 12.5 but turn channel 1 back on and the laser
            // off.
            model = PluginHost.Connect("SPDC810", PluginHost.Spdc810Port);

            Assert.True(PluginHost.Plugin.DataService.IsConnected);
            Assert.Equal(12.5, model.PumpPower);
            model.GetStatusChannel();
            Assert.Equal("ON", model.ChannelStatus);
            model.GetStatusLaser();
            Assert.False(model.LaserStatus);

            PluginHost.Plugin.DataService.TryCloseDevice();
            Assert.False(PluginHost.Plugin.DataService.IsConnected);
            model.TurnLaserOff();
        }

        [Fact]
        public void StatusPollReadsCurrentPowerAndTemperatures()
        {
            var model = PluginHost.Connect("SPDC810", PluginHost.Spdc810Port);
            model.PumpPower = 20;
            model.TurnLaserOn();

            // The poll runs while the laser is on, and the values it captured are checked after
            // the laser is turned off.
            model.UpdateStatus();
            model.TurnLaserOff();

            // The current is ten times the pump power here, as in the comma-culture test (12.25
            // gives 122.5).
            Assert.Equal(200, model.Current);
            Assert.Equal(20, model.ReportedPower);
            Assert.Equal(25, model.TempDiode);
            Assert.Equal(35, model.TempCrystal);
            Assert.False(model.HaveError);
            // With no error, the status text is empty.
            Assert.Equal("", model.DeviceStatusStr);
        }

        [Fact]
        public void NumbersKeepTheirDecimalPointUnderACommaCulture()
        {
            // The lambda runs under a culture that writes decimals with a comma, and the model it
            // returns is checked afterwards.
            var model = PluginHost.UnderCommaCulture(() =>
            {
                // One connection writes the power and a second reads it back, so the value is
                // saved and parsed under that culture.
                PluginHost.Connect("SPDC810", PluginHost.Spdc810Port).PumpPower = 12.25;
                var connected = PluginHost.Connect("SPDC810", PluginHost.Spdc810Port);
                connected.TurnLaserOn();
                connected.UpdateStatus();
                connected.TurnLaserOff();
                return connected;
            });

            Assert.Equal(12.25, model.PumpPower);
            Assert.Equal(122.5, model.Current);
        }

        [Fact]
        public void UnitThatAnswersLateIsConnectedAndReadInFull()
        {
            // This port answers late; the connection must still finish and every field must be
            // read.
            var model = PluginHost.Connect("SPDC810", PluginHost.SlowPort);

            model.UpdateStatus();

            // 10 is read back even though this test sets no power on the port.
            Assert.Equal(10, model.PumpPower);
            Assert.Equal(25, model.TempDiode);
            Assert.Equal(35, model.TempCrystal);
            Assert.False(model.HaveError);
        }

        [Fact]
        public void UnitWithAStatusFaultAndNoSavedLevelIsInitialisedAndShowsTheError()
        {
            // This unit reports a supply fault and has no saved level, yet Connect still returns a
            // model.
            var model = PluginHost.Connect("SPDC810", PluginHost.FaultPort);

            model.UpdateStatus();
            model.GetStatusChannel();

            Assert.True(model.HaveError);
            Assert.Equal("Supply Voltage Error", model.DeviceStatusStr);
            // Initialisation turns channel 1 on despite the fault.
            Assert.Equal("ON", model.ChannelStatus);
        }

        [Fact]
        public void LaserAndChannelsFollowTheirCommands()
        {
            var model = PluginHost.Connect("SPDC810", PluginHost.Spdc810Port);

            model.TurnLaserOn();
            model.GetStatusLaser();
            Assert.True(model.LaserStatus);
            Assert.True(model.PumpDiodeDriverState);
            model.TurnLaserOff();
            model.GetStatusLaser();
            Assert.False(model.LaserStatus);

            model.DisableChannel(1);
            model.GetStatusChannel();
            Assert.Equal("OFF", model.ChannelStatus);
            model.EnableChannel(1);
            model.GetStatusChannel();
            Assert.Equal("ON", model.ChannelStatus);
        }

        [Fact]
        public void UnitInformationUpTimersAndLimits()
        {
            var model = PluginHost.Connect("SPDC810", PluginHost.Spdc810Port);

            model.GetFirmwareVersion();
            model.GetID();
            model.GetSerialNumber();
            model.GetStatusSupply();
            model.GetUpTime();
            model.GetLimits();

            Assert.Equal("N/A", model.FirmwareVersion);
            Assert.Equal("iBEAM-SMART-12345", model.ID);
            Assert.Equal("12345", model.SerialNumber);
            Assert.Equal("GOOD", model.SupplyStatus);
            // Power-on time is whole seconds with an s suffix, while laser time is two-digit
            // hh:mm:ss.
            Assert.Matches(@"^\d+s$", model.PowerUP);
            Assert.Matches(@"^\d\dh:\d\dm:\d\ds$", model.LaserUP);
            // The four limits are compared as strings in WARN, SOFT, CLIP, POTI order.
            Assert.Equal(new[] { "20", "10", "200", "150" }, new[] { model.WARN, model.SOFT, model.CLIP, model.POTI });
        }
    }
}
