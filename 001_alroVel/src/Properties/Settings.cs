using System.Configuration;

namespace alroVel.Properties
{
    /// <summary>
    /// The backend's user settings: the folders of editor routes and route videos, and the key of
    /// the firmware service.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        /// <summary>
        /// Managers save from several threads; Mono's settings file is not written safely by two
        /// at once.
        /// </summary>
        public override void Save()
        {
            lock (defaultInstance)
                base.Save();
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string EditorLoadDirectory
        {
            get { return (string)this["EditorLoadDirectory"]; }
            set { this["EditorLoadDirectory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string VideoSaveDirectory
        {
            get { return (string)this["VideoSaveDirectory"]; }
            set { this["VideoSaveDirectory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string BrinedexFWServiceAppKey
        {
            get { return (string)this["BrinedexFWServiceAppKey"]; }
            set { this["BrinedexFWServiceAppKey"] = value; }
        }
    }
}
