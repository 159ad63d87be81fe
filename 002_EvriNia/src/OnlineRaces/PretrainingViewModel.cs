/*
 * Drives the screen shown before an online race starts: a route preview, a countdown, and setup of
 * the race when a StartOnlineRaceMessage arrives. The constructor requires a race that has a route
 * and builds the preview and countdown from it. DoLoad and DoUnload start and stop the countdown.
 * Handling the start message runs a chain of checks, and each failed check stops with a
 * notification. After the checks, it downloads the full route and its splits, refreshes the server
 * time offset, creates the net race training with the local rider as a member and opens the
 * training window.
 */
using System;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.OnlineRace;
using alroVel.Route;
using EvriNia.Main;
using EvriNia.Routes.PreTraining;
using EvriNia.Routes.Training;
using EvriNia.Training;
using alroVel.Training.NetRace;
using EvriNia.Routes;

namespace EvriNia.OnlineRaces
{
    public class PretrainingViewModel : PretrainingViewModelBase, ICanGoBack, IHandle<StartOnlineRaceMessage>
    {
        private readonly dravivioOnlineRace _race;
        private readonly dravivioOnlineRaceManager _manager;
        private readonly dravivioActivityManager _activityManager;
        private readonly dravivioApplicationBackend _appBackend;
        private readonly RouteService _routeService;
        private readonly ServerTimeService _serverTimeService;
        private readonly PretrainingRouteViewModel _pretrainingRouteViewModel;
        private readonly OnlineRaceCountDown _countDown;

        public PretrainingViewModel(dravivioOnlineRace race)
        {
            // Throws for a null race or a race without a route, because the route preview below is
            // built from that route.
            Preconditions.CheckArgumentNotNull(race, nameof(race));
            Preconditions.CheckArgument(race.Route != null, "race has no Route");

            _race = race;
            _manager = IoC.Get<dravivioOnlineRaceManager>();
            _activityManager = IoC.Get<dravivioActivityManager>();
            _appBackend = IoC.Get<dravivioApplicationBackend>();
            _routeService = IoC.Get<RouteService>();
            _serverTimeService = IoC.Get<ServerTimeService>();

            _pretrainingRouteViewModel = new PretrainingRouteViewModel(_race.Route);
            _countDown = new OnlineRaceCountDown(_race, _user.Id);
        }

        public dravivioOnlineRace Race => _race;

        public dravivioRouteOverview Route => _race.Route;

        public GoBackAction GoBackAction { get; set; }

        public PretrainingRouteViewModel PretrainingRouteViewModel => _pretrainingRouteViewModel;

        public OnlineRaceCountDown CountDown => _countDown;

        public void GoBack()
        {
            GoBackAction.GoBack();
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            _countDown.Start();
        }

        protected override void DoUnload()
        {
            _countDown.Stop();

            base.DoUnload();
        }

        /// <summary>
        /// The checks run in a fixed order: race not finished, route present, user registered, user
        /// not finished, pretraining checks, and trainer matching the device filter. The first
        /// failure shows its error and stops before anything is downloaded.
        /// </summary>
        public async void Handle(StartOnlineRaceMessage message)
        {
            NotificationHide();

            if (_race.IsFinished())
            {
                NotificationError(Resources.txtRaceEnded);
                return;
            }

            if (_race.Route == null)
            {
                NotificationError("Race has no route");
                return;
            }

            var riderUser = _race.GetRiderById(_user.Id);
            if (riderUser == null)
            {
                NotificationError("User is not registered.");
                return;
            }

            if (riderUser.Status == dravivioOnlineRiderStatus.Finished)
            {
                NotificationError(Resources.txtYouHaveFinished);
                return;
            }

            // check premium
            if (!_pretrainingCheckerService.CheckAll(_race.Route.Premium))
            {
                return;
            }

            if (!dravivioOnlineRaceDeviceFilterHelper.CheckTrainer(_user.DeviceManager.Trainer, _race.DeviceFilter))
            {
                NotificationError(Resources.errTrainerType);
                return;
            }

            // Get the route
            var route = await _routeService.DownloadRoute(_race.RouteId, true);

            var fullRoute = route;
            // If the route download gives no route, the start ends here without any notification.
            if (fullRoute == null)
            {
                return;
            }

            // download splits
            await _routeService.DownloadRouteSplits(fullRoute);

            // refresh server time just before race starts
            bool timeRefreshed = await _serverTimeService.Refresh();
            // Without a fresh offset the race is not started, because the training below is
            // created with the server time offset.
            if (!timeRefreshed)
            {
                _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.errServerTime, null));
                return;
            }
            var timeOffset = _serverTimeService.TimeOffset;
            // The refreshed offset is handed to the training together with the fully downloaded
            // route and its splits.
            var training = new dravivioTrainingNetRace(_manager, _race, fullRoute, timeOffset);
            _appBackend.CreateTraining(training);

            // add member
            var localMember = new dravivioTrainingProfileNetLocalRacer(training, _user, _user.Bikes.SelectedBike, _activityManager);
            // The local member uses the user's selected bike and is added before the training
            // window is created.
            training.AddMember(localMember);

            // create traning window and view
            CreateTrainingWindow(Properties.Resources.txtWindowTitle + " " + Resources.txtTrainingWindowTitle, new ProfileTrainingView(localMember, _pretrainingRouteViewModel.VideoTypeSelection, true, true, false, null), new EvriNia.Routes.Training.TrainingMenuView());
        }
    }
}
