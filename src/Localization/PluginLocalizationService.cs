/*
 * Single plugin-wide localization service. The static constructor creates it and registers it with
 * PluginLocalizationShell, so the first use of GetInstance also completes that registration.
 */
namespace Thorlabs.Device.Plugin.Localization
{
    public class PluginLocalizationService : Shared.Localization.LocalizationServiceTemplate<PluginLocalziationKey>
    {
        static PluginLocalizationService instance;

        private PluginLocalizationService() {}

        static PluginLocalizationService()
        {
            instance = new PluginLocalizationService();
            PluginLocalizationShell.ResiterService(instance);
        }
        public static PluginLocalizationService GetInstance() 
        {
            return instance;
        }
    }
}
