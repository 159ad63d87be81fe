/*
 * Base for route list views. It keeps the full set of route overviews that a subclass supplies and
 * the filtered, sorted array that the view binds to. SetData attaches a RouteFilterViewModel,
 * whose FilterAction then reruns filtering. Loading calls the overridable LoadRoutes, and
 * subclasses report results through RoutesLoaded. The table or details view mode is stored in the
 * application settings, not per instance.
 */
using System.Linq;

using Caliburn.Micro;

using alroVel;
using alroVel.Category;
using alroVel.Route;
using alroVel.Synchronization;
using alroVel.User;
using EvriNia.Routes.Messages;

using static EvriNia.Resources;

namespace EvriNia.Routes
{
    public abstract class RoutesViewModel : SubscribedViewModelBase, IHandle<RefreshRoutesMessage>
    {
        protected dravivioRouteOverview[] _routes;
        public dravivioRouteOverview[] Routes
        {
            get { return _routes; }
            set
            {
                _routes = value;
                NotifyOfPropertyChange(() => Routes);
            }
        }

        /// <summary>
        /// Unfiltered routes from the last RoutesLoaded call; DoFilter starts from these each time,
        /// so changing the filter never loses routes that an earlier filter hid.
        /// </summary>
        protected dravivioRouteOverview[] _allRoutes;

        protected RouteFilterViewModel _filterViewModel;

        protected readonly dravivioUser _loggedUser;
        public dravivioUser LoggedUser
        {
            get { return _loggedUser; }
        }

        protected readonly dravivioRouteManager _routeManager;

        public bool ViewMode
        {
            get
            {
                // True means table mode and any other stored mode reads as false; setting false
                // stores Details.
                return Properties.Settings.Default.DefaultViewMode == DefaultViewMode.Table;
            }
            set
            {
                Properties.Settings.Default.DefaultViewMode = value ? DefaultViewMode.Table : DefaultViewMode.Details;
                Properties.Settings.Default.Save();
                NotifyOfPropertyChange(() => ViewMode);
            }
        }

        public RoutesViewModel()
        {
            _loggedUser = Caliburn.Micro.IoC.Get<dravivioUsersManager>().LoggedUser;
            _routeManager = IoC.Get<dravivioRouteManager>();
        }

        public virtual void SetData(RouteFilterViewModel filterViewModel)
        {
            _filterViewModel = filterViewModel;
            // Non-empty routes can be filtered only after this has run, since DoFilter reads
            // FilterParams and SortedBy from the attached filter.
            _filterViewModel.FilterAction = DoFilter;
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            LoadRoutes();
        }

        protected override void DoUnload()
        {
            base.DoUnload();
        }

        protected virtual void LoadRoutes() { }

        protected void RoutesLoaded(dravivioRouteOverview[] allRoutes)
        {
            _allRoutes = allRoutes;
            DoFilter();
        }

        private void DoFilter()
        {
            // Null or empty input is passed through unchanged, without touching the filter view
            // model.
            if (_allRoutes == null || _allRoutes.Length == 0)
            {
                Routes = _allRoutes;
                return;
            }

            var filter = new RouteFilter(_filterViewModel.FilterParams);

            Routes = filter.Filter(_allRoutes, _filterViewModel.SortedBy).ToArray();
        }

        public void Handle(RefreshRoutesMessage message)
        {
            // Setting null and then the same array raises two change notifications, so bound views
            // rebuild their items without reloading or refiltering.
            var routes = Routes;
            Routes = null;
            Routes = routes;
        }
    }
}
