/*
 * Prepares and starts a route training from the pre-training screen. The constructor takes its
 * services from the IoC container and builds the route panel and the partner list. The list's
 * "Partners" change notifications set the route panel's RealPartnerSelected flag, and DoUnload
 * removes that handler again. On a StartRouteTrainingRequest, Handle checks the route, splits the
 * selected partners into virtual and real ones, makes sure the full route is loaded and creates a
 * training profile. It then opens one window, or one window per screen when real partners ride
 * too. Handle also answers CurrentRouteRequestMessage with the overview route.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Route;
using alroVel.Route.RouteRecords;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.Training.VirtualPartner;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Properties;
using EvriNia.Routes.Messages;
using EvriNia.Routes.PreTraining.RealPartners;
using EvriNia.Routes.Training;
using EvriNia.Training;

namespace EvriNia.Routes.PreTraining
{
    public class PretrainingViewModel : PretrainingViewModelBase, ICanGoBack, Caliburn.Micro.IHandle<CurrentRouteRequestMessage>, Caliburn.Micro.IHandle<StartRouteTrainingRequest>
    {
        /// <summary>
        /// The overview route this screen was opened for. Its ID decides whether _fullRoute can be
        /// reused or must be fetched again.
        /// </summary>
        private readonly dravivioRouteOverview _route;
        private readonly alroVel.Route.dravivioRouteManager _routeManager;
        private readonly dravivioActivityManager _activityManager;
        private readonly dravivioApplicationBackend _appBackend;
        private readonly RouteService _routeService;
        private readonly PretrainingRouteViewModel _pretrainingRouteViewModel;
        private readonly PartnerGoalListViewModel _partnerGoalList;
        /// <summary>
        /// The full route, either supplied through SetFullRoute or fetched in Handle. It is only
        /// trusted when its Id equals _route.ID.
        /// </summary>
        private dravivioRoute _fullRoute;

        public PretrainingViewModel(dravivioRouteOverview route)
            : base()
        {
            Preconditions.CheckArgumentNotNull(route, "route");
            _route = route;
            _routeManager = Caliburn.Micro.IoC.Get<alroVel.Route.dravivioRouteManager>();
            _activityManager = Caliburn.Micro.IoC.Get<dravivioActivityManager>();
            _appBackend = Caliburn.Micro.IoC.Get<dravivioApplicationBackend>();
            _routeService = Caliburn.Micro.IoC.Get<RouteService>();

            _pretrainingRouteViewModel = new PretrainingRouteViewModel(route);

            // Virtual partners are offered only for non-local routes, the same rule
            // ShowPartnerGoals uses. The value is captured once, so every select view model the
            // factory creates gets the same setting.
            bool showVirtualPartners = !route.IsLocal;
            _partnerGoalList = new PartnerGoalListViewModel(_user, 3, () =>
                new PartnerGoalSelectViewModel()
                {
                    ShowVirtualPartners = showVirtualPartners
                });

            // The subscription keeps this view model attached to the list, so DoUnload must remove
            // it.
            _partnerGoalList.PropertyChanged += _partnerGoalList_PropertyChanged;
        }

        void _partnerGoalList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Partners"))
            {
                // The check uses the exact runtime type, so a subclass of RealPartnerViewModel
                // would not count, and empty (null) slots are skipped. Example: slots [null,
                // virtual, real] give true, and slots [null, virtual] give false.
                _pretrainingRouteViewModel.RealPartnerSelected = _partnerGoalList.Partners.Any(
                    p => p != null && p.PartnerViewModel != null && p.PartnerViewModel.GetType().Equals(typeof(RealPartners.RealPartnerViewModel))
                    );
            }
        }

        public PartnerGoalListViewModel PartnerGoalList
        {
            get { return _partnerGoalList; }
        }

        public bool ShowPartnerGoals
        {
            get { return !_route.IsLocal;  }
        }

        public GoBackAction GoBackAction
        {
            get;
            set;
        }

        public PretrainingRouteViewModel PretrainingRouteViewModel
        {
            get { return _pretrainingRouteViewModel; }
        }


        /// <summary>
        /// Lets a caller hand over an already loaded route so Handle can skip the download. It is
        /// ignored if its Id differs from the overview route.
        /// </summary>
        public void SetFullRoute(dravivioRoute route)
        {
            _fullRoute = route;
        }


        /// <summary>
        /// VirtualPartnersDialogViewModel publishes the request in DoLoad and builds its partner
        /// search from this response.
        /// </summary>
        public void Handle(CurrentRouteRequestMessage message)
        {
            _messenger.PublishOnUIThread(new CurrentRouteResponseMessage(_route));
        }

        public async void Handle(StartRouteTrainingRequest message)
        {
            // Hides any earlier notification so that an old error does not stay visible after a
            // new start.
            NotificationHide();
            // A route with neither video nor GPS cannot be ridden. Each check below returns before
            // any training is created or ended.
            if (!_route.HasVideo && !_route.HasGps)
            {
                NotificationError(Resources.errRouteNoGpsNoVideo);
                return;
            }
            if (!_pretrainingCheckerService.CheckAll(_route.Premium))
                return;

            _partnerGoalList.BeforeRide();

            var selectedPartners = _partnerGoalList.GetSelectedPartners();
            // Partners are split by runtime type. An item that is neither a route record nor an
            // IRealPartner is dropped.
            var virtualPartners = selectedPartners.OfType<dravivioRouteRecord>().ToList();
            var realPartners = selectedPartners.OfType<IRealPartner>().ToList();


            if (!_partnerGoalList.CheckRealPartners(realPartners, false))
                return;
            
            // The cached route is reused only when it belongs to this route. Otherwise it is
            // fetched, and a null result means the download failed.
            if (_fullRoute == null || _fullRoute.Id != _route.ID)
            {
                _fullRoute = await _routeService.GetOrDownloadRoute(_route);
                if (_fullRoute == null) //download error
                    return;
            }

            // Route splits are fetched only for non-local routes.
            if (!_route.IsLocal)
                await _routeService.DownloadRouteSplits(_fullRoute);

            // CreateTraining ends any running training before it registers the new one.
            dravivioTrainingProfile profileTraining = CreateTraining(_fullRoute, message.Race);

            if (realPartners.Count == 0) //only one screen training
            {
                CreateSingleScreenTraining(profileTraining, virtualPartners);
            }
            else //multiple screen training
            {
                CreateMultiScreenTraining(profileTraining, realPartners, virtualPartners);
            }
        }

        /// <summary>
        /// The logged user comes first, then one local member per real partner, then the virtual
        /// partners. Real partners on the selected screen share the primary window, and each of the
        /// others gets its own window on its own screen.
        /// </summary>
        private void CreateMultiScreenTraining(dravivioTrainingProfile training, List<IRealPartner> realPartners, List<dravivioRouteRecord> virtualPartners)
        {
            var members = new List<dravivioTrainingProfileLocalUser>();
            var realScreenMembers = new List<dravivioTrainingProfileLocalUser>();

            var loggedMember = new dravivioTrainingProfileLocalUser(training, _user, _user.Bikes.SelectedBike, _activityManager);
            members.Add(loggedMember);
            foreach (var realPartner in realPartners)
            {
                var member = new dravivioTrainingProfileLocalUser(training, realPartner.User, realPartner.User.Bikes.SelectedBike, _activityManager);
                members.Add(member);
            }

            foreach (var member in members)
                training.AddMember(member);

            if (virtualPartners.Count > 0)
            {
                foreach (var virtualPartner in virtualPartners)
                    training.AddMember(new dravivioTrainingProfileVirtualPartner(training, virtualPartner));
            }

            var selectedScreen = ScreenInfo.Selected;
            foreach (var rp in realPartners)
            {
                if (selectedScreen.Equals(rp.Screen))
                {
                    // Single throws unless exactly one member has this user. The same user must
                    // therefore not be selected twice, and must not be the logged user as well.
                    realScreenMembers.Add(members.Single(m => m.User == rp.User));
                }
            }
            // Passes null instead of an empty list when no real partner shares the selected
            // screen.
            CreateUserWindow(loggedMember, realScreenMembers.Count > 0 ? realScreenMembers : null);

            foreach (var rp in realPartners)
            {
                if (!selectedScreen.Equals(rp.Screen))
                {
                    CreateWindow(members.Single(m => m.User == rp.User), rp.Screen.Screen);
                }
            }
        }
        /// <summary>
        /// Opens a secondary window with no menu view and primaryWindow false.
        /// </summary>
        private void CreateWindow(dravivioTrainingProfileLocalUser realPartner, System.Windows.Forms.Screen screen = null)
        {
            CreateTrainingWindow(Resources.txtWindowTitle + " " + EvriNia.Properties.Resources.txtProfileTrainingWindowTitle, 
                new ProfileTrainingView(realPartner, _pretrainingRouteViewModel.VideoTypeSelection, false, 
                    primaryWindow: false, realPartnersRide: true, realPartnersNoScreen: null), 
                null, screen, false);
        }

        /// <summary>
        /// Opens the primary window with the training menu on ScreenInfo.SelectedScreen. Partners
        /// that share this screen are passed in as realPartnersNoScreen.
        /// </summary>
        private void CreateUserWindow(dravivioTrainingProfileLocalUser localMember, List<dravivioTrainingProfileLocalUser> noScreenMembers = null)
        {
            CreateTrainingWindow(Resources.txtWindowTitle + " " + EvriNia.Properties.Resources.txtProfileTrainingWindowTitle, 
                new ProfileTrainingView(localMember, _pretrainingRouteViewModel.VideoTypeSelection, false, 
                    primaryWindow: true, realPartnersRide: true, realPartnersNoScreen: noScreenMembers),
                new EvriNia.Routes.Training.TrainingMenuView(),
                ScreenInfo.SelectedScreen, 
                true);
        }

        private void CreateSingleScreenTraining(dravivioTrainingProfile training, List<dravivioRouteRecord> virtualPartners)
        {
            var loggedMember = new dravivioTrainingProfileLocalUser(training, _user, _user.Bikes.SelectedBike, _activityManager);
            training.AddMember(loggedMember);

            foreach (var virtualPartner in virtualPartners)
            {
                dravivioTrainingProfileVirtualPartner partner = new dravivioTrainingProfileVirtualPartner(training, virtualPartner);
                training.AddMember(partner);
            }

            CreateTrainingWindow(Resources.txtWindowTitle + " " + EvriNia.Properties.Resources.txtProfileTrainingWindowTitle,
                                new ProfileTrainingView(loggedMember, _pretrainingRouteViewModel.VideoTypeSelection, false, true, false, null),
                                new EvriNia.Routes.Training.TrainingMenuView(),
                                null, 
                                true);
        }

        /// <summary>
        /// Any training still running is ended before the new profile is handed to the backend.
        /// </summary>
        private dravivioTrainingProfile CreateTraining(dravivioRoute route, bool race)
        {
            if (_appBackend.RunningTraining != null)
            {
                _appBackend.RunningTraining.End();
            }

            var training = new dravivioTrainingProfile(route, race);
            _appBackend.CreateTraining(training);

            return training;
        }


        public void GoBack()
        {
            // GoBackAction must be set before this is called. A null action throws here.
            GoBackAction.GoBack();
        }


        protected override void DoUnload()
        {
            base.DoUnload();

            _partnerGoalList.PropertyChanged -= _partnerGoalList_PropertyChanged;
        }
    }
}
