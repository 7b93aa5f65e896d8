// Stand-in for the host application's plug-in interfaces, which can't be had: only the members
// that the plug-in uses.
namespace Thorlabs.PluginInterfaces
{
    /// <summary>
    /// The value types that a plug-in command can take or return.
    /// </summary>
    public enum BaseType
    {
        Void,
        Int,
        Double,
        String,
        Enum,
    }
}
