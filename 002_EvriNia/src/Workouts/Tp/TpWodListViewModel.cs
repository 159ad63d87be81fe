/*
 * Lists the remote workouts of the day, turns each one into a detail view model whose start action
 * imports it, and then navigates to the pre-training screen. Loading begins in DoLoad through
 * RefreshWods, which resets the flags, shows the main progress indicator, fetches the list and
 * sets either Wods, TpNotConnected or an error notification. Starting a workout runs
 * ImportAndRide: it first offers to copy the workout's FTP onto the logged-in user, then imports
 * the workout by id and, only if that succeeds, publishes navigation to the pre-training view.
 */
using alroVel;
using alroVel.Training.Workout;
using alroVel.User;
using alroVel.Workout;
using alroVel.Workout.Tp;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace EvriNia.Workouts.Tp
{
    public class TpWodListViewModel : SubscribedViewModelBase
    {
        /// <summary>
        /// Services are resolved from the IoC container once, in the constructor, and kept for the
        /// life of the view model.
        /// </summary>
        private readonly dravivioWorkoutManager workoutManager;
        private readonly dravivioUser loggedUser;
        private readonly DialogService dialogService;

        /// <summary>
        /// True only after a fetch fails with the not-authorized exception, so the view can offer
        /// the cloud settings link instead of the list.
        /// </summary>
        private bool _tpNotConnected;
        private bool _contentLoaded;
        private IEnumerable<WorkoutDetailViewModel> _wods;

        public TpWodListViewModel()
        {
            workoutManager = IoC.Get<dravivioWorkoutManager>();
            dialogService = IoC.Get<DialogService>();
            loggedUser = IoC.Get<dravivioUsersManager>().LoggedUser;
        }

        public bool TpNotConnected
        {
            get { return _tpNotConnected; }
            set
            {
                _tpNotConnected = value;
                NotifyOfPropertyChange(() => TpNotConnected);
            }
        }

        public bool ContentLoaded
        {
            get { return _contentLoaded; }
            set
            {
                _contentLoaded = value;
                NotifyOfPropertyChange(() => ContentLoaded);
            }
        }

        public IEnumerable<WorkoutDetailViewModel> Wods
        {
            get { return _wods; }
            set
            {
                _wods = value;
                NotifyOfPropertyChange("Wods");
            }
        }

        /// <summary>
        /// Clears all three states before fetching, so a failed retry never leaves a stale list on
        /// screen; the finally block always hides the progress indicator, on success and on either
        /// caught exception.
        /// </summary>
        public async void RefreshWods()
        {
            NotificationHide();

            TpNotConnected = false;
            ContentLoaded = false;
            Wods = null;
            _messenger.PublishOnUIThread(MainProgressMessage.Show);
            try
            {
                var wods = await workoutManager.GetTpWodList();
                // Select is lazy, so each enumeration of Wods runs ToWorkoutDetail again and
                // builds new WorkoutDetailViewModel objects.
                Wods = wods.Select(ToWorkoutDetail);
                ContentLoaded = true;
            }
            catch (dravivioApiNotAuthorizedForRemoteApiException)
            {
                TpNotConnected = true;
            }
            catch (alroVel.Api.dravivioApiException)
            {
                NotificationError(EvriNia.Workouts.Resources.errWorkoutDownloadFailed);
            }
            finally
            {
                _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            }
        }

        public void ShowCloudSettings()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new SettingsView("tabCloud")));
        }

        public void ViewMore() {
            OpenUriHelper.Open("http://bit.do/tp-wod");
        }

        /// <summary>
        /// Each load refetches the list, so returning to this view shows fresh data.
        /// </summary>
        protected override void DoLoad()
        {
            base.DoLoad();
            RefreshWods();
        }

        /// <summary>
        /// The lambda captures this wod, so each detail's start action imports its own workout.
        /// </summary>
        private WorkoutDetailViewModel ToWorkoutDetail(dravivioTpWodWorkout wod)
        {
            var vm = new WorkoutDetailViewModel().SetWod(wod);
            vm.StartAction = () => ImportAndRide(wod);
            return vm;
        }

        /// <summary>
        /// The FTP prompt happens before the import and is kept even if the import later fails. The
        /// finally block hides progress even on the early return from the catch, and
        /// ShowPretraining runs only when the import returned a workout.
        /// </summary>
        private async void ImportAndRide(dravivioTpWodWorkout wod)
        {
            NotificationHide();

            SyncUserFtp(wod.FTP);

            _messenger.PublishOnUIThread(MainProgressMessage.Show);
            dravivioWorkout workout;
            try
            {
                workout = await workoutManager.ImportTpWod(wod.Id);
            }
            catch (alroVel.Api.dravivioApiException)
            {
                NotificationError(EvriNia.Workouts.Resources.errWorkoutDownloadFailed);
                return;
            }
            finally
            {
                _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            }

            ShowPretraining(workout);
        }

        /// <summary>
        /// Changes the user's FTP only after confirmation. For example, tpFtp 250 with a current
        /// FTP of 200 shows the dialog and saves 250 on Yes. A value of 0 or the same value returns
        /// silently, and 600 is logged and ignored.
        /// </summary>
        private void SyncUserFtp(int tpFtp)
        {
            if (tpFtp <= 0 || loggedUser.FTP == tpFtp)
            {
                return;
            }

            // Values outside 50..500 are treated as invalid and only logged, with no dialog shown.
            if (tpFtp < 50 || tpFtp > 500)
            {
                var msg = String.Format("Wrong TP FTP: {0}", tpFtp);
                dravivioLogger.GetLogger(this).Error(msg);
                return;
            }

            if (!dialogService.ShowYesNoDialog(String.Format(Resources.txtTpFtpDialog, tpFtp), Resources.txtTpFtpDialogTitle))
            {
                return;
            }

            loggedUser.FTP = tpFtp;
            loggedUser.Save();
        }

        private void ShowPretraining(dravivioWorkout workout)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(workout)));
        }
    }
}
