/*
 * Keys for the plugin's localized strings: profile save and load results and device status labels.
 */
namespace Thorlabs.Device.Plugin.Localization
{
    public enum PluginLocalziationKey
    {
        SaveProfileSucceeded,
        SaveProfileFailed,
        LoadProfileSucceeded,
        LoadProfileFailed,
        DeviceStatusStr,//device status
        StatusText1,//status   
    }
}
