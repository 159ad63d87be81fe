/*
 * Holds general options per user through ApplicationSettingsBase. They are read and written
 * through the indexer, under each property's name, on the one synchronized Default instance.
 */
using System.Configuration;
using EvriNia.Routes;

namespace EvriNia.Properties
{
    /// <summary>
    /// The program's per-user settings, kept by the .NET settings provider in the user's profile.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Id of the user restored at the next start; null shows the login screen.
        /// </summary>
        [UserScopedSetting]
        public int? LoggedUserId
        {
            // The int? cast lets the getter return a missing id as null.
            get { return (int?)this["LoggedUserId"]; }
            set { this["LoggedUserId"] = value; }
        }

        /// <summary>
        /// The default "Details" must name a DefaultViewMode member.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Details")]
        public DefaultViewMode DefaultViewMode
        {
            get { return (DefaultViewMode)this["DefaultViewMode"]; }
            set { this["DefaultViewMode"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DoNotShowRouteRating
        {
            get { return (bool)this["DoNotShowRouteRating"]; }
            set { this["DoNotShowRouteRating"] = value; }
        }

        /// <summary>
        /// The three Rlv folder settings default to an empty string rather than null.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string RlvBrarelioDir
        {
            get { return (string)this["RlvBrarelioDir"]; }
            set { this["RlvBrarelioDir"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string RlvOtherDir
        {
            get { return (string)this["RlvOtherDir"]; }
            set { this["RlvOtherDir"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string RlvVtDir
        {
            get { return (string)this["RlvVtDir"]; }
            set { this["RlvVtDir"] = value; }
        }
    }
}
