/*
 * Backs a workout's pre-training screen. ChooseVideo records a local video file. A
 * StartWorkoutMessage hides any notification, runs the pre-training checks, builds a training with
 * the local user on the selected bike, registers it with the backend, and opens the training
 * window with the chosen video path.
 */
using System.IO;
using alroVel;
using alroVel.Activity;
using alroVel.Training.Workout;
using alroVel.Workout;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Training;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Pre-training screen of a workout: shows it, lets the user give a local copy of its video,
    /// and on the right bar's start opens the training window once the checks pass.
    /// </summary>
    public class PretrainingViewModel : PretrainingViewModelBase, IHandle<StartWorkoutMessage>
    {
        private readonly dravivioWorkout _workout;
        private string _localVideoPath;

        public PretrainingViewModel(dravivioWorkout workout)
        {
            _workout = workout;
        }

        public dravivioWorkout Workout
        {
            get { return _workout; }
        }

        public string LocalVideoPath
        {
            get { return _localVideoPath; }
            set
            {
                _localVideoPath = value;
                NotifyOfPropertyChange(() => LocalVideoPath);
            }
        }

        public void ChooseVideo()
        {
            string path = IoC.Get<DialogService>().OpenVideoDialog();
            // File.Exists is false for a cancelled dialog's null or empty result, so the previous
            // choice stays.
            if (File.Exists(path))
                LocalVideoPath = path;
        }

        public void Handle(StartWorkoutMessage message)
        {
            NotificationHide();
            // The workout's premium flag is passed to the checks, and any failed check stops the
            // start.
            if (!_pretrainingCheckerService.CheckAll(_workout.Premium))
                return;

            var backend = IoC.Get<dravivioApplicationBackend>();
            var training = new dravivioTrainingWorkout(_workout);
            var localUser = new dravivioTrainingWorkoutLocalUser(training, _user, _user.Bikes.SelectedBike, IoC.Get<dravivioActivityManager>());
            training.AddMember(localUser);
            // The local user is added before the training is handed to the backend, and both exist
            // before the training view model is built.
            backend.CreateTraining(training);

            var model = new Training.TrainingViewModel(localUser, _localVideoPath, true, _pretrainingCheckerService.IsSubscriptionPremium());
            TrainingWindow.ShowTraining(_workout.Name, new Training.TrainingView(model), new EvriNia.Training.TrainingMenuView());
        }
    }
}
