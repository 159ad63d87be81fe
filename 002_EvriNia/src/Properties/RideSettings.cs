/*
 * Keeps the training window and ride options per user through ApplicationSettingsBase. Each
 * property reads and writes the settings indexer under its own name, and each getter casts the
 * stored object to the property's type. All code uses the one synchronized Default instance, and a
 * changed value stays in memory until Save writes it to the user's profile.
 */
using System.Configuration;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Settings;
using EvriNia.Training;

namespace EvriNia.Properties
{
    /// <summary>
    /// Per-user settings of the trainings: what the training window shows and how a ride runs.
    /// </summary>
    internal sealed class RideSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// The single shared instance, wrapped by Synchronized so that access from several threads
        /// goes through a lock.
        /// </summary>
        private static readonly RideSettings defaultInstance = (RideSettings)Synchronized(new RideSettings());

        public static RideSettings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Stored apart from FreeRideSettings.AutoPause. Each settings class keeps its own section,
        /// so the two never share a value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutoPause
        {
            // The indexer key must equal the property name or the lookup fails, so renaming one
            // without the other breaks the setting.
            get { return (bool)this["AutoPause"]; }
            set { this["AutoPause"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool CoolDown
        {
            get { return (bool)this["CoolDown"]; }
            set { this["CoolDown"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DetailAltitudeChart
        {
            get { return (bool)this["DetailAltitudeChart"]; }
            set { this["DetailAltitudeChart"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DisplayAutoLaps
        {
            get { return (bool)this["DisplayAutoLaps"]; }
            set { this["DisplayAutoLaps"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableMultiRideStream
        {
            get { return (bool)this["EnableMultiRideStream"]; }
            set { this["EnableMultiRideStream"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableTrainingLoop
        {
            get { return (bool)this["EnableTrainingLoop"]; }
            set { this["EnableTrainingLoop"] = value; }
        }

        /// <summary>
        /// Enum defaults are written as member names, so "Video" parses to TrainingViewMode.Video.
        /// Renaming that member would break the default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Video")]
        public TrainingViewMode FreerideViewMode
        {
            get { return (TrainingViewMode)this["FreerideViewMode"]; }
            set { this["FreerideViewMode"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Fullscreen
        {
            get { return (bool)this["Fullscreen"]; }
            set { this["Fullscreen"] = value; }
        }

        /// <summary>
        /// The default "Map" must name a GoogleMapType member.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Map")]
        public GoogleMapType GoogleMapType
        {
            get { return (GoogleMapType)this["GoogleMapType"]; }
            set { this["GoogleMapType"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool GraphPanel
        {
            get { return (bool)this["GraphPanel"]; }
            set { this["GraphPanel"] = value; }
        }

        /// <summary>
        /// The text "15" converts to the double 15 when no saved value exists.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("15")]
        public double MapDefaultZoom
        {
            get { return (double)this["MapDefaultZoom"]; }
            set { this["MapDefaultZoom"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MuteVideo
        {
            get { return (bool)this["MuteVideo"]; }
            set { this["MuteVideo"] = value; }
        }

        /// <summary>
        /// Defaults to the Difference member named Distance.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Distance")]
        public Difference PartnerDifference
        {
            get { return (Difference)this["PartnerDifference"]; }
            set { this["PartnerDifference"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PartnerPower
        {
            get { return (bool)this["PartnerPower"]; }
            set { this["PartnerPower"] = value; }
        }

        /// <summary>
        /// Profile trainings, workouts and free rides each keep their own view mode, and all of
        /// them start at Video.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Video")]
        public TrainingViewMode ProfileTrainingViewMode
        {
            get { return (TrainingViewMode)this["ProfileTrainingViewMode"]; }
            set { this["ProfileTrainingViewMode"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowCurrentValuesPanel
        {
            get { return (bool)this["ShowCurrentValuesPanel"]; }
            set { this["ShowCurrentValuesPanel"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowPedalData
        {
            get { return (bool)this["ShowPedalData"]; }
            set { this["ShowPedalData"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowSecondaryView
        {
            get { return (bool)this["ShowSecondaryView"]; }
            set { this["ShowSecondaryView"] = value; }
        }

        /// <summary>
        /// An int whose default text "5" is parsed when no saved value exists.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("5")]
        public int StreetviewRefreshRate
        {
            get { return (int)this["StreetviewRefreshRate"]; }
            set { this["StreetviewRefreshRate"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool WarmUp
        {
            get { return (bool)this["WarmUp"]; }
            set { this["WarmUp"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Video")]
        public TrainingViewMode WorkoutViewMode
        {
            get { return (TrainingViewMode)this["WorkoutViewMode"]; }
            set { this["WorkoutViewMode"] = value; }
        }
    }
}
