using System.Configuration;

namespace RallaRix.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so that reads and writes from several threads
        /// are serialised.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User-scoped, so each Windows user keeps a separate value. A change persists only once
        /// Save is called.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastECUType
        {
            get { return (int)this["LastECUType"]; }
            set { this["LastECUType"] = value; }
        }
    }
}
