/*
 * Lets the rider pick a free-ride video and stores its path, AutoRepeat and AutoPause in the
 * shared FreeRideSettings store. It also shows a preview frame of the chosen video. Setting
 * VideoPath raises change notices for the derived VideoName and HasVideo, starts a background
 * thumbnail load through VideoScreenFactory, and saves the settings. DoLoad reloads the settings
 * on each load, clears a path whose file is gone, and warns users on a free subscription. A
 * StartFreeRideMessage from the right bar opens the training window once the trainer check passes,
 * and an OnExitMessage saves the settings.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Training;

namespace EvriNia.OtherRides {

    public class FreeRideViewModel : PretrainingViewModelBase, IHandle<StartFreeRideMessage>, IHandle<OnExitMessage> {

        private readonly DialogService _dialogService;

        private System.Windows.Media.Imaging.BitmapImage _videoScreen;

        private bool _videoScreenLoading;

        public FreeRideViewModel() {
            _dialogService = IoC.Get<DialogService>();
        }

        #region Settings

        /// <summary>
        /// Every access goes to the shared FreeRideSettings.Default instance, so any other code
        /// using it sees the same values.
        /// </summary>
        private FreeRideSettings Settings {
            get { return FreeRideSettings.Default; }
        }

        public string VideoPath {
            get { return this.Settings.VideoPath; }
            // This setter has no equality check, so every assignment, even of the same path, sends
            // notices, reloads the preview and saves. LoadVideoScreen returns at its first await,
            // so Save runs before the thumbnail is ready.
            set {
                this.Settings.VideoPath = value;
                this.NotifyOfPropertyChange(nameof(VideoPath));
                this.NotifyOfPropertyChange(() => VideoName);
                this.NotifyOfPropertyChange(() => HasVideo);
                this.LoadVideoScreen();

                this.Settings.Save();
            }
        }

        public string VideoName {
            // A null path gives an empty name; otherwise "C:\rides\alps.mp4" gives "alps".
            get { return this.VideoPath != null ? Path.GetFileNameWithoutExtension(this.VideoPath) : string.Empty; }
        }

        public bool HasVideo {
            get { return this.VideoPath != null; }
        }

        public System.Windows.Media.Imaging.BitmapImage VideoScreen {
            get { return _videoScreen; }
            set {
                _videoScreen = value;
                this.NotifyOfPropertyChange(nameof(VideoScreen));
            }
        }

        public bool VideoScreenLoading {
            get { return _videoScreenLoading; }
            set {
                if (_videoScreenLoading != value) {
                    _videoScreenLoading = value;
                    this.NotifyOfPropertyChange(nameof(VideoScreenLoading));
                }
            }
        }

        public bool AutoRepeat {
            get { return this.Settings.AutoRepeat; }
            set {
                // Saving only on a real change avoids rewriting the settings when a binding
                // repeats the same value.
                if (this.Settings.AutoRepeat != value) {
                    this.Settings.AutoRepeat = value;
                    this.NotifyOfPropertyChange(nameof(AutoRepeat));
                    this.Settings.Save();
                }
            }
        }

        public bool AutoPause {
            get { return this.Settings.AutoPause; }
            set {
                if (this.Settings.AutoPause != value) {
                    this.Settings.AutoPause = value;
                    this.NotifyOfPropertyChange(nameof(AutoPause));
                    this.Settings.Save();
                }
            }
        }

        #endregion

        /// <summary>
        /// The caller goes on while the thumbnail loads. VideoScreen is set when the task
        /// completes, and it is set to null if there is no path or loading failed.
        /// </summary>
        private async void LoadVideoScreen() {
            VideoScreen = await GetVideoScreen(this.VideoPath);
        }

        private async Task<System.Windows.Media.Imaging.BitmapImage> GetVideoScreen(string path) {
            if (path == null) {
                return null;
            }

            // The flag is raised only for a real path, so a null path never shows the loading
            // indicator. The finally block clears it on success and on failure alike.
            VideoScreenLoading = true;

            try {
                VideoScreenFactory factory = new VideoScreenFactory();
                // Extraction runs on a thread-pool thread to keep the UI responsive, and the await
                // resumes here with the result.
                System.Windows.Media.Imaging.BitmapImage screen = await Task.Run(() => factory.CreateScreen(path));
                return screen;
            }
            catch (Exception e) {
                // Errors are shown as a notification and leave no preview. This includes the
                // ArgumentException that CreateScreen throws for a missing file.
                NotificationError(e.Message);
                return null;
            }
            finally {
                VideoScreenLoading = false;
            }
        }

        protected override void DoLoad() {
            base.DoLoad();

            // Reload settings here so we're sure the settings are up-to-date
            this.Settings.Reload();

            // Check if file exists, otherwise simply reset it
            if (!File.Exists(this.Settings.VideoPath)) {
                // File.Exists is also false for a null path, so this runs when no video was set.
                // The setter then saves the cleared path.
                this.VideoPath = null;
            }

            // Loads the preview for a path that passed the check. With no path, this only sets
            // VideoScreen to null.
            LoadVideoScreen();

            if (_pretrainingCheckerService.IsSubscriptionFree()) {
                _messenger.PublishOnUIThread(NotificationMessage.Warn(EvriNia.OtherRides.Resources.SubscriptionFreeRideLimit, this));
            }
        }

        #region UI Interactions

        public void CloseVideo() {
            VideoPath = null;
        }

        public void ChooseVideo() {
            string path = _dialogService.OpenVideoDialog();

            // Only an existing file is taken. If the dialog gives no path or a path to a missing
            // file, the current video stays.
            if (File.Exists(path)) {
                this.VideoPath = path;
            }
        }

        private void SettingsSave() {
            this.Settings.Save();
        }
                
        #endregion

        #region IHandle Members

        public void Handle(StartFreeRideMessage message) {
            // Any shown notification, such as the subscription warning, is cleared before the
            // trainer check.
            NotificationHide();

            // If the check fails, no training window opens.
            if (!_pretrainingCheckerService.CheckTrainer()) {
                return;
            }

            TrainingWindow.ShowTraining(Resources.txtTrainingTitle, new Training.TrainingView(), new EvriNia.Training.TrainingMenuView());
        }

        public void Handle(OnExitMessage message) {
            // Saves on application exit, so values changed in memory but not yet saved are kept.
            SettingsSave();
        }

        #endregion
    }
}
