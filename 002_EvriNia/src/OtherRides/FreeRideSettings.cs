/*
 * Stores the free ride's options per user through ApplicationSettingsBase. All code shares the one
 * synchronized Default instance, and each property reads and writes the settings indexer under its
 * own name.
 */
using System.Configuration;

namespace EvriNia.OtherRides
{
    /// <summary>
    /// Per-user settings of the free ride: its video and the load step.
    /// </summary>
    internal sealed class FreeRideSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads goes through a lock.
        /// </summary>
        private static readonly FreeRideSettings defaultInstance = (FreeRideSettings)Synchronized(new FreeRideSettings());

        public static FreeRideSettings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        public string VideoPath
        {
            get { return (string)this["VideoPath"]; }
            set { this["VideoPath"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutoRepeat
        {
            get { return (bool)this["AutoRepeat"]; }
            set { this["AutoRepeat"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutoPause
        {
            get { return (bool)this["AutoPause"]; }
            set { this["AutoPause"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SlopeMode
        {
            get { return (bool)this["SlopeMode"]; }
            set { this["SlopeMode"] = value; }
        }

        /// <summary>Load step: watts in power mode, percent in slope mode.</summary>
        [UserScopedSetting, DefaultSettingValue("5")]
        public float ChangeOffset
        {
            // The indexer key must match the property name. The default text "5" is converted to a
            // float, and a changed value stays in memory until Save writes it to the user's
            // profile.
            get { return (float)this["ChangeOffset"]; }
            set { this["ChangeOffset"] = value; }
        }
    }
}
