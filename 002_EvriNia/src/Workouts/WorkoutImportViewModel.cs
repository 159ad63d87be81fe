/*
 * Lets a user pick a workout file, reads it as text and sends it to the workout manager for
 * import. A result marked new stays on screen so the user can rename it, and any other result goes
 * straight to the pretraining view. Imports run on a background task started from ChooseFile, or
 * on load when a file name is already set, and a progress indicator is shown while they run. An
 * edited name is sent to the server when the user starts the workout or the view unloads. API
 * errors from that rename are published as notifications, and exit messages unload the view.
 */
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;
using alroVel.Workout;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Properties;
using System.Windows;
using Caliburn.Micro;

namespace EvriNia.Workouts
{
    public class WorkoutImportViewModel : SubscribedViewModelBase, IHandle<OnExitMessage>
    {
        /// <summary>
        /// Checked against the file length before reading: 1024 * 1024 * 10 = 10,485,760 bytes. A
        /// larger file raises an IOException that is reported like any other open failure.
        /// </summary>
        private const long MAX_FILE_SIZE = 1024 * 1024 * 10; // 10 MB

        private readonly DialogService _dialogService = null;
        private readonly dravivioWorkoutManager _workoutManager = null;
        private readonly dravivioUser _user = null;

        private string _fileName = null;
        private dravivioWorkout _workout = null;
        private string _workoutName = null;
        private bool _tryAgainEnabled = false;

        public WorkoutImportViewModel(DialogService dialogService, dravivioWorkoutManager workoutManager, dravivioUsersManager usersManager)
        {
            _dialogService = dialogService;
            _workoutManager = workoutManager;
            // The logged user is captured once here, and ViewMore uses its user name to build the
            // detail link.
            _user = usersManager.LoggedUser;
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                NotifyOfPropertyChange(nameof(FileName));
            }
        }

        public dravivioWorkout Workout
        {
            get
            {
                return _workout;
            }
            set
            {
                _workout = value;
                NotifyOfPropertyChange(nameof(Workout));

                // Setting Workout also sets the editable name to the workout's own name, or to
                // null when cleared, so ChangeWorkoutName sees no difference until the user edits
                // it.
                _workoutName = _workout?.Name;
                NotifyOfPropertyChange(nameof(WorkoutName));
            }
        }

        public string WorkoutName
        {
            get
            {
                return _workoutName;
            }
            set
            {
                // Trimming comes first, so the mandatory and 255-character checks see the trimmed
                // text.
                value = Validations.Trim(value);
                Validations.CheckMandatory(value);
                Validations.CheckMaxLength(value, 255);

                _workoutName = value;
                NotifyOfPropertyChange(nameof(WorkoutName));
            }
        }

        public bool TryAgainEnabled
        {
            get
            {
                return _tryAgainEnabled;
            }
            set
            {
                _tryAgainEnabled = value;
                NotifyOfPropertyChange(nameof(TryAgainEnabled));
            }
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            // A file name set before the view loads starts an import right away on a background
            // task.
            if (FileName != null)
            {
                Task.Run(() => ImportWorkout());
            }
        }

        protected override void DoUnload()
        {
            base.DoUnload();

            // Leaving the view while an imported workout is still shown sends any edited name.
            if (Workout != null)
            {
                ChangeWorkoutName();
            }
        }

        public void ChooseFile()
        {
            NotificationHide();

            var initialDir = WorkoutsSettings.Default.WorkoutImportDir;
            // A remembered directory that no longer exists is replaced by null before the dialog
            // opens.
            if (!Directory.Exists(initialDir))
            {
                initialDir = null;
            }

            string fileName = _dialogService.OpenFileDialog(Resources.txtWorkoutImportFiles + "|*.mrc;*.erg", null, initialDir);
            if (fileName == null)
            {
                return;
            }

            // The directory is saved only after a file is picked, so cancelling keeps the previous
            // setting.
            WorkoutsSettings.Default.WorkoutImportDir = Path.GetDirectoryName(fileName);
            WorkoutsSettings.Default.Save();

            FileName = fileName;
            Task.Run(() => ImportWorkout());
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. The finally block still hides
        /// progress when the inner import throws.
        /// </summary>
        public async void ImportWorkout()
        {
            NotificationHide();
            // Try again stays disabled while the import runs and is enabled again only by an API
            // failure in ImportWorkoutInner.
            TryAgainEnabled = false;

            ProgressVisible(true);
            try
            {
                await ImportWorkoutInner();
            }
            finally
            {
                ProgressVisible(false);
            }
        }

        public void StartWorkout()
        {
            NotificationHide();

            // The name is sent before navigating, because ShowPretraining resets Workout to null.
            ChangeWorkoutName();
            ShowPretraining(Workout);
        }

        public void ViewMore()
        {
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForWorkoutDetail(_user.UserName, Workout.Id));
        }

        public void Handle(OnExitMessage message)
        {
            Unload();
        }

        private async Task ImportWorkoutInner()
        {
            // There is nothing to import when no file has been chosen or Reset has cleared it.
            if (string.IsNullOrEmpty(FileName))
            {
                return;
            }

            string fileStr = null;
            try
            {
                var fileInfo = new FileInfo(FileName);
                if (fileInfo.Length > MAX_FILE_SIZE)
                {
                    throw new IOException("File too large.");
                }

                fileStr = File.ReadAllText(FileName);
            }
            catch (Exception ex)
            {
                log.Warn($"Cannot open file: {FileName}, error: {ex}");
                // Read errors, including the size limit, are shown to the user but do not enable
                // try again, unlike API failures.
                NotificationError(string.Format(Resources.errFileOpen, ex.Message));
                return;
            }

            var request = new dravivioWorkoutImportRequest();
            request.Content = fileStr;
            request.FileName = Path.GetFileName(FileName);

            dravivioWorkoutImportResult importResult;
            try
            {
                importResult = await _workoutManager.Import(request);
            }
            catch (dravivioApiException ex)
            {
                NotificationError(string.Format(Resources.errWorkoutImport, ex.Message));

                TryAgainEnabled = true;
                
                return;
            }

            // A new workout stays in the view for renaming, while any other result navigates
            // straight to pretraining with the returned workout.
            if (importResult.IsNew)
            {
                Workout = importResult.Workout;
            }
            else
            {
                ShowPretraining(importResult.Workout);
            }
        }

        private void ChangeWorkoutName()
        {
            if (string.IsNullOrEmpty(WorkoutName))
            {
                return;
            }

            // An unchanged name skips the server call.
            if (WorkoutName == Workout.Name)
            {
                return;
            }

            // The rename is not awaited, and the continuation handles any error.
            _workoutManager.ChangeWorkoutName(Workout, WorkoutName).ContinueWith(AfterChangeWorkoutName);
        }

        private void AfterChangeWorkoutName(Task task)
        {
            if (task.Exception == null)
            {
                return;
            }

            // GetBaseException unwraps the task's AggregateException to reach the original error.
            var exBase = task.Exception.GetBaseException();

            if (exBase is dravivioApiException)
            {
                _messenger.PublishOnUIThread(NotificationMessage.Error(string.Format(Resources.errWorkoutChangeName, exBase.Message)));
                return;
            }

            // Other errors are rethrown inside the continuation rather than shown to the user.
            throw exBase;
        }

        private void ShowPretraining(dravivioWorkout workout)
        {
            if (workout == null)
            {
                return;
            }

            // Clearing the file, workout and try-again state first means a later load does not
            // re-import and unloading does not rename.
            Reset();
            Execute.OnUIThread(() =>
            {
                _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(workout)));
            });
        }

        private void Reset()
        {
            FileName = null;
            Workout = null;
            TryAgainEnabled = false;
        }

        private static readonly log4net.ILog log = alroVel.dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());
    }
}
