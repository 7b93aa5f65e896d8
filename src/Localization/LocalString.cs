/*
 * Binds the shared localization template to PluginLocalziationKey and to the plugin's singleton
 * service; the keyed constructor also sets Kind to the wanted string.
 */
namespace Thorlabs.Device.Plugin.Localization
{
    public class LocalString : Shared.Localization.LocalizationExtensionTemplate<PluginLocalziationKey>
    {
        public LocalString() : 
            base(PluginLocalizationService.GetInstance())
        {
        }
        public LocalString(PluginLocalziationKey kind) : 
            base(PluginLocalizationService.GetInstance())
        {
            Kind = kind;
        }       
    }
}
