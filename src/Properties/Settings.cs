using System.Configuration;

namespace PrireTia.Properties
{
    /// <summary>
    /// User settings of the driver: CHDUID is the serial number of the first CHDU it worked with.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CHDUID
        {
            get { return (string)this["CHDUID"]; }
            set { this["CHDUID"] = value; }
        }
    }
}
