/*
 * ResiterService stores the given service in the inherited serviceInstance field;
 * PluginLocalizationService calls it from its static constructor.
 */
using Thorlabs.Device.Shared.Localization;

namespace Thorlabs.Device.Plugin.Localization
{
    public class PluginLocalizationShell : LocalizationClassTemplate<PluginLocalziationKey> 
    {
        public static void ResiterService(ILocalizationService service)
        {
            serviceInstance = service;
        }

        public PluginLocalizationShell() { }
    }
}
