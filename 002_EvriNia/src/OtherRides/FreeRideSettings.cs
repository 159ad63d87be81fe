using System.Configuration;

namespace EvriNia.OtherRides
{
    /// <summary>
    /// Per-user settings of the free ride: how the load changes and the video shown.
    /// </summary>
    internal sealed class FreeRideSettings : ApplicationSettingsBase
    {
        private static readonly FreeRideSettings defaultInstance = (FreeRideSettings)Synchronized(new FreeRideSettings());

        public static FreeRideSettings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutoPause
        {
            get { return (bool)this["AutoPause"]; }
            set { this["AutoPause"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoRepeat
        {
            get { return (bool)this["AutoRepeat"]; }
            set { this["AutoRepeat"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("1")]
        public float ChangeOffset
        {
            get { return (float)this["ChangeOffset"]; }
            set { this["ChangeOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SlopeMode
        {
            get { return (bool)this["SlopeMode"]; }
            set { this["SlopeMode"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string VideoPath
        {
            get { return (string)this["VideoPath"]; }
            set { this["VideoPath"] = value; }
        }
    }
}
