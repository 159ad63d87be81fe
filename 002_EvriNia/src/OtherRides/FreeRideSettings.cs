using System.Configuration;

namespace EvriNia.OtherRides
{
    /// <summary>
<<<<<<< HEAD
    /// Per-user settings of the free ride: its video and the load step.
=======
    /// Per-user settings of the free ride: how the load changes and the video shown.
>>>>>>> domain
    /// </summary>
    internal sealed class FreeRideSettings : ApplicationSettingsBase
    {
        private static readonly FreeRideSettings defaultInstance = (FreeRideSettings)Synchronized(new FreeRideSettings());

        public static FreeRideSettings Default
        {
            get { return defaultInstance; }
        }

<<<<<<< HEAD
        [UserScopedSetting]
        public string VideoPath
        {
            get { return (string)this["VideoPath"]; }
            set { this["VideoPath"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
=======
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutoPause
        {
            get { return (bool)this["AutoPause"]; }
            set { this["AutoPause"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
>>>>>>> domain
        public bool AutoRepeat
        {
            get { return (bool)this["AutoRepeat"]; }
            set { this["AutoRepeat"] = value; }
        }

<<<<<<< HEAD
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutoPause
        {
            get { return (bool)this["AutoPause"]; }
            set { this["AutoPause"] = value; }
=======
        [UserScopedSetting, DefaultSettingValue("1")]
        public float ChangeOffset
        {
            get { return (float)this["ChangeOffset"]; }
            set { this["ChangeOffset"] = value; }
>>>>>>> domain
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SlopeMode
        {
            get { return (bool)this["SlopeMode"]; }
            set { this["SlopeMode"] = value; }
        }

<<<<<<< HEAD
        /// <summary>Load step: watts in power mode, percent in slope mode.</summary>
        [UserScopedSetting, DefaultSettingValue("5")]
        public float ChangeOffset
        {
            get { return (float)this["ChangeOffset"]; }
            set { this["ChangeOffset"] = value; }
=======
        [UserScopedSetting, DefaultSettingValue("")]
        public string VideoPath
        {
            get { return (string)this["VideoPath"]; }
            set { this["VideoPath"] = value; }
>>>>>>> domain
        }
    }
}
