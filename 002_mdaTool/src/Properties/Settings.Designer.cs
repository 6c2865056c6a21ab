namespace mdaTool.Properties
{
    /// <summary>
    /// The user settings of Settings.settings, kept in user.config and written by Save().
    /// </summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AccountPassword
        {
            get { return (string)this["AccountPassword"]; }
            set { this["AccountPassword"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public mdaTool.actionbar.ScheduleSettings Schedule
        {
            get { return (mdaTool.actionbar.ScheduleSettings)this["Schedule"]; }
            set { this["Schedule"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public System.Collections.Specialized.StringCollection Receivers
        {
            get { return (System.Collections.Specialized.StringCollection)this["Receivers"]; }
            set { this["Receivers"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SystemError
        {
            get { return (bool)this["SystemError"]; }
            set { this["SystemError"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LampError
        {
            get { return (bool)this["LampError"]; }
            set { this["LampError"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FanError
        {
            get { return (bool)this["FanError"]; }
            set { this["FanError"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TemperatureError
        {
            get { return (bool)this["TemperatureError"]; }
            set { this["TemperatureError"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EMailServer
        {
            get { return (string)this["EMailServer"]; }
            set { this["EMailServer"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FromEmailAddress
        {
            get { return (string)this["FromEmailAddress"]; }
            set { this["FromEmailAddress"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string STMPServer
        {
            get { return (string)this["STMPServer"]; }
            set { this["STMPServer"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("587")]
        public string STMPPort
        {
            get { return (string)this["STMPPort"]; }
            set { this["STMPPort"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public string TimeOut
        {
            get { return (string)this["TimeOut"]; }
            set { this["TimeOut"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool NeedAuthentication
        {
            get { return (bool)this["NeedAuthentication"]; }
            set { this["NeedAuthentication"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Username
        {
            get { return (string)this["Username"]; }
            set { this["Username"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SecureConnection
        {
            get { return (bool)this["SecureConnection"]; }
            set { this["SecureConnection"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public mdaTool.pop.SavedFuncs SavedFuncs
        {
            get { return (mdaTool.pop.SavedFuncs)this["SavedFuncs"]; }
            set { this["SavedFuncs"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public mdaTool.DatagridSettings DatagridSettings
        {
            get { return (mdaTool.DatagridSettings)this["DatagridSettings"]; }
            set { this["DatagridSettings"] = value; }
        }
    }
}
