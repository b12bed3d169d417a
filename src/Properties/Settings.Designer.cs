namespace mn2.Properties
{
    /// <summary>
    /// The user settings of Settings.settings, saved per user by Save().
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string db_path_str
        {
            get { return ((string)(this["db_path_str"])); }
            set { this["db_path_str"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int Asking_period
        {
            get { return ((int)(this["Asking_period"])); }
            set { this["Asking_period"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int Fail_max_read
        {
            get { return ((int)(this["Fail_max_read"])); }
            set { this["Fail_max_read"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool db_en
        {
            get { return ((bool)(this["db_en"])); }
            set { this["db_en"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BackPicPath
        {
            get { return ((string)(this["BackPicPath"])); }
            set { this["BackPicPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PicBackType
        {
            get { return ((int)(this["PicBackType"])); }
            set { this["PicBackType"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public byte back_colA
        {
            get { return ((byte)(this["back_colA"])); }
            set { this["back_colA"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public byte back_colR
        {
            get { return ((byte)(this["back_colR"])); }
            set { this["back_colR"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public byte back_colG
        {
            get { return ((byte)(this["back_colG"])); }
            set { this["back_colG"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public byte back_colB
        {
            get { return ((byte)(this["back_colB"])); }
            set { this["back_colB"] = value; }
        }
    }
}
