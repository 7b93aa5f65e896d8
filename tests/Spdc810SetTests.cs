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
            dataService.TryCloseDevice();
            string result = null;

            Assert.Equal(3, dataService.List(ref result));

            Assert.Equal(10 * 1024, result.Length);
            var entries = result.TrimEnd('\0');
            Assert.EndsWith(",", entries);
            Assert.Equal(
                new[] { "54321&SPDC810N&Thorlabs&/dev/ttyUSB1", "SN12345&SPDC810&Thorlabs&/dev/ttyUSB0", "SN67890&SPDC810&Thorlabs&/dev/ttyUSB2" },
                entries.TrimEnd(',').Split(',').OrderBy(entry => entry, StringComparer.Ordinal));
        }

        [Fact]
        public void InitReadsTheSavedPumpPowerAndLeavesChannelOneOnAndTheLaserOff()
        {
            var model = PluginHost.Connect("SPDC810", PluginHost.Spdc810Port);
            model.PumpPower = 12.5;
            model.DisableChannel(1);
            model.TurnLaserOn();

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

            model.UpdateStatus();
            model.TurnLaserOff();

            Assert.Equal(200, model.Current);
            Assert.Equal(20, model.ReportedPower);
            Assert.Equal(25, model.TempDiode);
            Assert.Equal(35, model.TempCrystal);
            Assert.False(model.HaveError);
            Assert.Equal("", model.DeviceStatusStr);
        }

        [Fact]
        public void StatusWordInFaultShowsAsError()
        {
            var model = PluginHost.Connect("SPDC810", PluginHost.FaultPort);

            model.UpdateStatus();

            Assert.True(model.HaveError);
            Assert.Equal("Supply Voltage Error", model.DeviceStatusStr);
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
            Assert.Matches(@"^\d+s$", model.PowerUP);
            Assert.Matches(@"^\d\dh:\d\dm:\d\ds$", model.LaserUP);
            Assert.Equal(new[] { "20", "10", "200", "150" }, new[] { model.WARN, model.SOFT, model.CLIP, model.POTI });
        }
    }
}
