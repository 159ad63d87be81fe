/*
 * Backs the in-ride settings panel by reading and writing mute, slope mode and change offset in
 * the shared settings stores. It forwards mute and pedal-data changes to the parent
 * TrainingViewModel and holds a mock-power view model built from the parent's user. Both stores
 * are saved when the panel unloads, and Close clears the parent's Settings reference.
 */
using EvriNia.Training;

namespace EvriNia.OtherRides.Training {

    public class SettingsViewModel : ViewModelBase {

        private readonly TrainingViewModel _parent;

        private readonly SettingsMockPowerViewModel _settingsMockPower;

        #region Bindings

        public bool HasVideo {
            get { return _parent.HasVideo; }
        }

        /// <summary>
        /// This value lives only in this view model, starts as true and is not stored in settings.
        /// </summary>
        private bool _showVideo = true;
        public bool ShowVideo {
            get { return _showVideo; }
            set {
                if (_showVideo != value) {
                    _showVideo = value;
                    this.NotifyOfPropertyChange(nameof(ShowVideo));
                }
            }
        }

        public bool MuteVideo {
            get { return Properties.RideSettings.Default.MuteVideo; }
            // This setter has no equality check, so each assignment notifies and passes the value
            // to the parent.
            set {
                Properties.RideSettings.Default.MuteVideo = value;
                this.NotifyOfPropertyChange(nameof(MuteVideo));
                _parent.MuteVideo(value);
            }
        }

        public bool SlopeMode {
            get { return FreeRideSettings.Default.SlopeMode; }
            set {
                if (FreeRideSettings.Default.SlopeMode != value) {
                    FreeRideSettings.Default.SlopeMode = value;
                    this.NotifyOfPropertyChange(nameof(SlopeMode));
                    // Switching mode resets the step to 0.5 in slope mode and to 5 otherwise.
                    // SlopeMode is stored first, so the ChangeOffset setter rounds with the new
                    // mode.
                    ChangeOffset = value ? 0.5f : 5f;
                    _parent.FreeRideSlopeModeChanged();
                }
            }
        }

        public float ChangeOffset {
            get { return FreeRideSettings.Default.ChangeOffset; }
            set {
                // Rounds to one decimal in slope mode and to a whole number otherwise, so 1.26
                // becomes 1.3 and 4.6 becomes 5. A rounded value equal to the stored one raises no
                // notice.
                float rounded = (float)System.Math.Round(value, FreeRideSettings.Default.SlopeMode ? 1 : 0);
                if (FreeRideSettings.Default.ChangeOffset != rounded) {
                    FreeRideSettings.Default.ChangeOffset = rounded;
                    this.NotifyOfPropertyChange(nameof(ChangeOffset));
                }
            }
        }

        public bool ShowPedalData {
            get { return _parent.ShowPedalData; }
            // The value is stored on the parent, and this view model raises no change notice of
            // its own.
            set { _parent.ShowPedalData = value; }
        }

        public SettingsMockPowerViewModel SettingsMockPower {
            get { return _settingsMockPower; }
        }

        #endregion

        public SettingsViewModel(TrainingViewModel parent) {
            // The constructor needs the parent at once to build the mock-power view model, so null
            // is rejected here.
            if (parent == null) {
                throw new System.ArgumentNullException(nameof(parent));
            }

            _parent = parent;
            _settingsMockPower = new SettingsMockPowerViewModel(_parent.User);
        }

        protected override void DoUnload() {
            // Saves both stores, since the setters above change values only in memory.
            FreeRideSettings.Default.Save();
            Properties.RideSettings.Default.Save();
        }

        public void Close() {
            _parent.Settings = null;
        }
    }
}
