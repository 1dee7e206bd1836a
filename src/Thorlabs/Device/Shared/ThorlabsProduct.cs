using System;
using System.Configuration;
using System.IO;

namespace Thorlabs.Device.Shared
{
    /// <summary>
    /// The product this application is built for, and where it keeps its files.
    /// </summary>
    public static class ThorlabsProduct
    {
        private static Configuration personalizationConfig;

        public static string ProductName { get; } = "SA201B";

        /// <summary>
        /// Upper case; a device matches when its upper-cased info string contains it.
        /// </summary>
        public static string HardwareFilterName { get; } = "SA201B";

        /// <summary>
        /// Empty: no product page is configured, so callers use their own link.
        /// </summary>
        public static string ProductInfoUrl { get; } = "";

        /// <summary>
        /// Serial number of the connected device.
        /// </summary>
        public static string SerialNo { get; set; }

        public static string WorkDirectory { get; set; }

        public static string InstallDirectory { get; set; }

        /// <summary>
        /// The user's Personalization.config under the application data folder, opened once. Its
        /// folder is created so that Save can write the file.
        /// </summary>
        public static Configuration PersonalizationConfig
        {
            get
            {
                if (personalizationConfig == null)
                {
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Thorlabs", ProductName);
                    Directory.CreateDirectory(folder);
                    ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(folder, "Personalization.config") };
                    personalizationConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                }
                return personalizationConfig;
            }
        }
    }
}
