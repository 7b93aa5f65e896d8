// Stand-in for the host application's shared library (the connected product and the user's
// settings), which can't be had: only the members that the plug-in calls.
using System;
using System.Configuration;
using System.IO;

namespace Thorlabs.Device.Shared
{
    /// <summary>
    /// The product name of the connected unit, and the user's personalization settings.
    /// </summary>
    public static class ThorlabsProduct
    {
        private static Configuration personalizationConfig;

        public static string ProductName { get; set; }

        /// <summary>
        /// Opened from a per-user file on first use; Save() writes it back there.
        /// </summary>
        public static Configuration PersonalizationConfig
        {
            get
            {
                if (personalizationConfig == null)
                {
                    var map = new ExeConfigurationFileMap
                    {
                        ExeConfigFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Thorlabs.Device.Personalization.config")
                    };
                    personalizationConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                }
                return personalizationConfig;
            }
        }
    }
}
