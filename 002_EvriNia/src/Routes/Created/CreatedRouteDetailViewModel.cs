/*
 * Turns a route overview picked in a detail panel into a pretraining screen. Start hides
 * notifications. Unless the route was created locally, it then refreshes the route through
 * RouteService. It builds a PretrainingView, taken from the video manager's editor route when the
 * route is local. Finally it publishes a navigation message and a close-detail message. If no
 * editor route can be found, the user gets a warning and no navigation happens.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.User;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Routes.PreTraining;

namespace EvriNia.Routes.Created
{
    public class CreatedRouteDetailViewModel : SubscribedViewModelBase
    {
        private readonly RouteService _routeService;
        private readonly dravivioRouteVideoManager _videoManager;

        private readonly dravivioRouteOverview _route;
        private readonly dravivioUser _loggedUser;

        public CreatedRouteDetailViewModel(dravivioRouteOverview route)
        {
            // A null route fails here at once, so every later member can use _route without
            // checking.
            Preconditions.CheckArgumentNotNull(route, "route");

            _routeService = IoC.Get<RouteService>();
            _videoManager = IoC.Get<dravivioRouteVideoManager>();
            _loggedUser = IoC.Get<dravivioUsersManager>().LoggedUser;
            _route = route;
        }

        public dravivioRouteOverview Route
        {
            get { return _route; }
        }

        public dravivioUser LoggedUser
        {
            get { return _loggedUser; }
        }

        /// <summary>
        /// The navigate message goes out before CloseDetailMessage. When no view could be built,
        /// neither message is sent and the detail panel stays open. Being async void, the caller
        /// cannot await this or catch its exceptions.
        /// </summary>
        public async void Start()
        {
            NotificationHide();

            dravivioRouteOverview routeOverview = await CheckAndGetRoute();

            PretrainingView view = CreatePretrainingView(routeOverview);

            if (view == null)
            {
                return;
            }

            _messenger.PublishOnUIThread(new MainNavigateMessage(view));
            _messenger.PublishOnUIThread(new CloseDetailMessage());
        }

        /// <summary>
        /// Locally created routes are returned as they are, with no service call. For the others
        /// the service is asked about this one ID; an empty result falls back to the overview
        /// already held, and SingleOrDefault throws if more than one route comes back.
        /// </summary>
        private async Task<dravivioRouteOverview> CheckAndGetRoute()
        {
            if (_route.CreatedLocally)
            {
                return _route;
            }

            var routes = await _routeService.GetOrDownloadedRouteOverviews(new[] { _route.ID });
            var route = routes.SingleOrDefault();
            if (route != null)
            {
                return route;
            }

            return _route;
        }

        /// <summary>
        /// Local routes need the full editor route from the video manager. When it is missing, a
        /// warning notification is published, the ID is logged and null is returned so Start stops.
        /// Non-local routes open straight from the overview.
        /// </summary>
        private PretrainingView CreatePretrainingView(dravivioRouteOverview route)
        {
            if (route.IsLocal)
            {
                dravivioRoute editorRoute = _videoManager.GetEditorRoute(route.ID);
                if (editorRoute != null)
                {
                    return new PretrainingView(editorRoute);
                }

                _messenger.PublishOnUIThread(NotificationMessage.Warn("Cannot get Editor route. Try Refresh routes.", this));
                dravivioLogger.GetLogger(this).Warn("Cannot find editor route id=" + route.ID);
                return null;
            }
            
            return new PretrainingView(route);
        }
    }
}
