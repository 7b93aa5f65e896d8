/*
 * Checks that localized text is read from the resources and that connecting to a port with no unit
 * gives no model.
 */
using Thorlabs.Device.Plugin.Localization;
using Xunit;

namespace Thorlabs.Device.Plugin.Tests
{
    public class StartTests
    {
        [Fact]
        public void LocalizedStringComesFromTheShippedResources()
        {
            var text = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.SaveProfileFailed);

            Assert.Equal("The profile could not be saved.", text);
            // The LocalString markup gives the same text as the service, here with a null service
            // provider.
            Assert.Equal(text, new LocalString(PluginLocalziationKey.SaveProfileFailed).ProvideValue(null));
        }

        [Theory]
        [InlineData("SPDC810")]
        [InlineData("SPDC810N")]
        public void ConnectingToAPortWithNoUnitLeavesNoModel(string productName)
        {
            // Both product names return null and leave the data service disconnected.
            Assert.Null(PluginHost.Connect(productName, "/dev/ttyUSB-none"));
            Assert.False(PluginHost.Plugin.DataService.IsConnected);
        }
    }
}
