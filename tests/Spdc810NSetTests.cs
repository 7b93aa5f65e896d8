/*
 * Drives SPDC810Model on the SPDC810N command set through the shared PluginHost, reconnecting in
 * each test by publishing ConnectDeviceEvent. Tests run one at a time on one process-wide plug-in.
 * Several of them leave the unit's laser and display as they found them, because the unit keeps
 * its state between connections.
 */
using System;
using Xunit;

namespace Thorlabs.Device.Plugin.Tests
{
    /// <summary>
    /// The device jobs on the SPDC810N command set, against the stand-in unit.
    /// </summary>
    public class Spdc810NSetTests
    {
        [Fact]
        public void InitReadsLaserStatePumpPowerAndCrystalSetPoint()
        {
            var model = PluginHost.Connect("SPDC810N", PluginHost.Spdc810NPort);
            model.PumpPower = 7.5;
            model.CrystalTempSet = 40;
            model.TurnLaserOn();

            // Reconnecting creates a new model whose Init reads back the state set through the
            // first one; the assertions check what Init read.
            model = PluginHost.Connect("SPDC810N", PluginHost.Spdc810NPort);
            // Turns the laser off for later tests; LaserStatus is still expected to hold the value
            // Init read.
            model.TurnLaserOff();

            Assert.True(model.LaserStatus);
            Assert.Equal(7.5, model.PumpPower);
            Assert.Equal(40, model.CrystalTempSet);
        }

        [Fact]
        public void StatusPollReadsCurrentPowerTemperaturesAndDisplay()
        {
            var model = PluginHost.Connect("SPDC810N", PluginHost.Spdc810NPort);
            model.PumpPower = 5;
            model.CrystalTempSet = 38;
            model.SetDisplayMode("OFF");
            model.TurnLaserOn();

            // The unit reports its current as ten times the pump power in amps, so pump power 5
            // gives "ld0curr 0.05", which the model shows as 50.
            model.UpdateStatus();
            // Laser and display are restored after the poll; the assertions check the values that
            // UpdateStatus captured.
            model.TurnLaserOff();
            model.SetDisplayMode("ON");

            Assert.Equal(50, model.Current);
            Assert.Equal(5, model.ReportedPower);
            Assert.Equal(25, model.TempDiode);
            Assert.Equal(38, model.TempCrystal);
            Assert.False(model.HaveError);
            Assert.Equal("OFF", model.DisplayMode);
            Assert.True(model.LaserStatus);
        }

        [Fact]
        public void LaserPumpPowerCrystalTemperatureAndDisplayAreSetAndReadBack()
        {
            var model = PluginHost.Connect("SPDC810N", PluginHost.Spdc810NPort);
            var dataService = PluginHost.Plugin.DataService;
            double pumpPower = 0;
            double crystalTemperature = 0;

            model.TurnLaserOn();
            model.GetStatusLaser();
            Assert.True(model.LaserStatus);
            model.TurnLaserOff();
            model.GetStatusLaser();
            Assert.False(model.LaserStatus);

            model.PumpPower = 6;
            model.CrystalTempSet = 36.5;
            dataService.GetPumpPower(ref pumpPower);
            dataService.GetCrystalTemperature(ref crystalTemperature);
            Assert.Equal(6, pumpPower);
            Assert.Equal(36.5, crystalTemperature);

            model.SetDisplayMode("OFF");
            model.GetDisplayMode();
            Assert.Equal("OFF", model.DisplayMode);
            model.SetDisplayMode("ON");
            model.GetDisplayMode();
            Assert.Equal("ON", model.DisplayMode);

            dataService.TryCloseDevice();
            // Once the device is closed, a command must throw exactly Exception.
            Assert.Throws<Exception>(() => model.TurnLaserOn());
        }

        [Fact]
        public void NumbersKeepTheirDecimalPointUnderACommaCulture()
        {
            // Connecting inside the steps starts the device's worker thread under the comma
            // culture, so 7.25 must still be written and read with a point.
            var model = PluginHost.UnderCommaCulture(() =>
            {
                var connected = PluginHost.Connect("SPDC810N", PluginHost.Spdc810NPort);
                connected.PumpPower = 7.25;
                connected.CrystalTempSet = 37.25;
                connected.UpdateStatus();
                return connected;
            });

            Assert.Equal(7.25, model.ReportedPower);
            Assert.Equal(37.25, model.TempCrystal);
        }

        [Fact]
        public void UnitThatAnswersWithoutAValueShowsTheLaserOffAndNoOnTime()
        {
            // The unit on this port answers a command with its word alone and no value.
            var model = PluginHost.Connect("SPDC810N", PluginHost.NoValuePort);

            model.GetUpTime();

            Assert.False(model.LaserStatus);
            Assert.Equal("N/A", model.LaserUP);
        }

        [Fact]
        public void FirmwareVersionAndLaserOnTime()
        {
            var model = PluginHost.Connect("SPDC810N", PluginHost.Spdc810NPort);

            model.GetFirmwareVersion();
            model.GetUpTime();

            Assert.Equal("1.2.3", model.FirmwareVersion);
            // The on-time is whole seconds followed by "s", as in "12s".
            Assert.Matches(@"^\d+s$", model.LaserUP);
        }
    }
}
