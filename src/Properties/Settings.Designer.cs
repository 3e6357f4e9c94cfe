namespace TGPlugin.Properties
{
    /// <summary>
    /// The user-scoped settings of Settings.settings: the stored preferences.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Hostname
        {
            get { return ((string)(this["Hostname"])); }
            set { this["Hostname"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public int Port
        {
            get { return ((int)(this["Port"])); }
            set { this["Port"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Server
        {
            get { return ((bool)(this["Server"])); }
            set { this["Server"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoConnect
        {
            get { return ((bool)(this["AutoConnect"])); }
            set { this["AutoConnect"] = value; }
        }
    }
}
