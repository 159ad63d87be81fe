/*
 * Settings panel logic tied to a running TrainingViewModel. ShowVideo lives only in this object,
 * MuteVideo and DisplayAutoLaps are written into RideSettings at once, and ShowPedalData and
 * HasVideo pass through to the parent. RideSettings is saved only when DoUnload runs, and Close
 * leaves removal to the parent by clearing its Settings.
 */
using EvriNia.Properties;

namespace EvriNia.Workouts.Training
{
    /// <summary>
    /// Settings panel inside a running workout; the ride settings are saved when it closes.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        private readonly TrainingViewModel _parent;
        private readonly EvriNia.Training.SettingsMockPowerViewModel _settingsMockPower;
        /// <summary>
        /// Starts true for every new panel, and this class neither stores it nor passes it to the
        /// parent.
        /// </summary>
        private bool _showVideo = true;

        public SettingsViewModel(TrainingViewModel parent)
        {
            if (parent == null)
                throw new System.ArgumentNullException(nameof(parent));
            _parent = parent;
            _settingsMockPower = new EvriNia.Training.SettingsMockPowerViewModel(_parent.User);
        }

        public bool HasVideo
        {
            get { return _parent.HasVideo; }
        }

        public bool ShowVideo
        {
            get { return _showVideo; }
            set
            {
                // Unlike MuteVideo, an unchanged value raises nothing.
                if (_showVideo == value)
                    return;
                _showVideo = value;
                NotifyOfPropertyChange(nameof(ShowVideo));
            }
        }

        public bool MuteVideo
        {
            get { return RideSettings.Default.MuteVideo; }
            set
            {
                RideSettings.Default.MuteVideo = value;
                NotifyOfPropertyChange(nameof(MuteVideo));
                // Applied to the playing video at once, not only when the settings are saved.
                _parent.MuteVideo(value);
            }
        }

        public bool DisplayAutoLaps
        {
            get { return RideSettings.Default.DisplayAutoLaps; }
            set
            {
                RideSettings.Default.DisplayAutoLaps = value;
                NotifyOfPropertyChange(nameof(DisplayAutoLaps));
            }
        }

        public bool ShowPedalData
        {
            get { return _parent.ShowPedalData; }
            // No notification is raised here; any refresh must come from the parent.
            set { _parent.ShowPedalData = value; }
        }

        public EvriNia.Training.SettingsMockPowerViewModel SettingsMockPower
        {
            get { return _settingsMockPower; }
        }

        protected override void DoUnload()
        {
            RideSettings.Default.Save();
        }

        public void Close()
        {
            _parent.Settings = null;
        }
    }
}
