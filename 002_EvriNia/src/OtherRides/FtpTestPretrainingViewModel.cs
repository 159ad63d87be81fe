/*
 * Collects the FTP test's parameters and starts the test when the start message arrives. It checks
 * the target, runs the pretraining checks and builds the test training with the local user as its
 * member. It then registers the training with the backend and opens the training window.
 */
using System;
using alroVel.Activity;
using alroVel.Training.FTPTest;
using Caliburn.Micro;
using EvriNia.Training;
using EvriNia.OtherRides.Training;

namespace EvriNia.OtherRides
{
    /// <summary>
    /// Pre-training screen of the FTP test: the target FTP (the user's own by default) and the
    /// warm-up and cool-down lengths; the right bar's start opens the test's training window.
    /// </summary>
    public class FtpTestPretrainingViewModel : PretrainingViewModelBase, IHandle<StartFreeRideMessage>
    {
        private int _targetFtp;

        public FtpTestPretrainingViewModel()
        {
            // The warm-up and cool-down each start at ten minutes.
            _targetFtp = _user.FTP;
            WarmUpMinutes = 10;
            CoolDownMinutes = 10;
        }

        public int TargetFTP
        {
            get { return _targetFtp; }
            set
            {
                _targetFtp = value;
                // Only TargetFTP raises a change; the two minute properties do not notify
                // bindings.
                NotifyOfPropertyChange(() => TargetFTP);
            }
        }

        public int WarmUpMinutes { get; set; }

        public int CoolDownMinutes { get; set; }

        public void Handle(StartFreeRideMessage message)
        {
            NotificationHide();
            // Validation stops early. A zero or negative target shows an error, and a failed check
            // returns with no further message from here.
            if (TargetFTP <= 0)
            {
                NotificationError(Resources.txtEnterTargetFTP);
                return;
            }
            if (!_pretrainingCheckerService.CheckAll())
                return;

            var training = new dravivioTrainingFTPTest(TargetFTP, TimeSpan.FromMinutes(WarmUpMinutes), TimeSpan.FromMinutes(CoolDownMinutes));
            var localUser = new dravivioTrainingFTPTestLocalUser(training, _user, _user.Bikes.SelectedBike, IoC.Get<dravivioActivityManager>());
            training.AddMember(localUser);
            IoC.Get<alroVel.dravivioApplicationBackend>().CreateTraining(training);
            TrainingWindow.ShowTraining(Resources.txtFtpTestTitle, new Workouts.Training.TrainingView(new FtpTestViewModel(localUser)), new EvriNia.Training.TrainingMenuView());
        }
    }
}
