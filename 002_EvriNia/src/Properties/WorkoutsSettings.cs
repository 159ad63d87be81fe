using System.Configuration;

namespace EvriNia.Properties
{
    /// <summary>
    /// Per-user settings of the workout screens.
    /// </summary>
    internal sealed class WorkoutsSettings : ApplicationSettingsBase
    {
        private static readonly WorkoutsSettings defaultInstance = (WorkoutsSettings)Synchronized(new WorkoutsSettings());

        public static WorkoutsSettings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>Folder the import dialog opens in.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string WorkoutImportDir
        {
            get { return (string)this["WorkoutImportDir"]; }
            set { this["WorkoutImportDir"] = value; }
        }
    }
}
