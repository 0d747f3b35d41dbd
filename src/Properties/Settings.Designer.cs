namespace EthernetIPTool.Properties
{
    /// <summary>
    /// The program's settings, read from App.config.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Enables the password boxes of the configuration dialog.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PasswordSettingsEnabled
        {
            get
            {
                return ((bool)(this["PasswordSettingsEnabled"]));
            }
            set
            {
                this["PasswordSettingsEnabled"] = value;
            }
        }
    }
}
