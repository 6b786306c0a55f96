using System;
using System.Configuration;
using System.Globalization;

namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// Reads the program's settings, the appSettings of ChannelManager.dll.config beside the program.
    /// Every setting has a default, used when the key is missing or empty.
    /// </summary>
    public static class AppSettingsHelper
    {
        private static readonly KeyValueConfigurationCollection _Settings =
            ConfigurationManager.OpenExeConfiguration(typeof(AppSettingsHelper).Assembly.Location).AppSettings.Settings;

        public static FixQualitySource FixQualitySource { get { return GetEnum("FixQualitySource", FixQualitySource.GPS); } }

        public static bool NCSOutputUnavailableChannels { get { return bool.Parse(Get("NCSOutputUnavailableChannels", "true")); } }

        /// <summary>
        /// Port of the NMEA 0183 state data listener
        /// </summary>
        public static int UDPStateDataPort { get { return (int)GetDouble("UDPStateDataPort", 4101); } }

        /// <summary>
        /// Port of the depth sounder data listener
        /// </summary>
        public static int UDPSounderDataPort { get { return (int)GetDouble("UDPSounderDataPort", 4102); } }

        public static string Get(string key, string defaultValue)
        {
            KeyValueConfigurationElement setting = _Settings[key];
            return setting == null || string.IsNullOrEmpty(setting.Value) ? defaultValue : setting.Value;
        }

        public static double GetDouble(string key, double defaultValue)
        {
            return double.Parse(Get(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        public static T GetEnum<T>(string key, T defaultValue) where T : struct
        {
            return Enum.Parse<T>(Get(key, defaultValue.ToString()), true);
        }
    }
}
