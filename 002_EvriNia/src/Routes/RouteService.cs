/*
 * Wraps the route manager's lookups and downloads so that each network call is bracketed by main
 * progress Show and Hide messages published on the UI thread. Hide sits in a finally block, so an
 * exception from the manager still clears the indicator. Routes and overviews are taken from local
 * storage when present and downloaded only when missing. A failed single-route download, signalled
 * by a null result, can raise an error notification.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriNia.Main;

namespace EvriNia.Routes
{
    public class RouteService
    {
        private readonly dravivioRouteManager _routeManager;
        protected readonly IEventAggregator _messenger;

        public RouteService(dravivioRouteManager routeManager, IEventAggregator messenger)
        {
            _routeManager = routeManager;
            _messenger = messenger;
        }

        /// <summary>
        /// Returns the local route if the manager has one; otherwise it downloads with error
        /// notification on, so the result can still be null.
        /// </summary>
        public async Task<dravivioRoute> GetOrDownloadRoute(int id)
        {
            var route = _routeManager.GetDownloadedRouteByID(id);
            if (route == null)
            {
                var downloadedRoute = await DownloadRoute(id);
                route = downloadedRoute;
            }

            return route;
        }

        public async Task<dravivioRoute> GetOrDownloadRoute(dravivioRouteOverview routeOverview)
        {
            Preconditions.CheckArgumentNotNull(routeOverview, nameof(routeOverview));

            return await GetOrDownloadRoute(routeOverview.ID);
        }

        public async Task<dravivioRoute> DownloadRoute(int id, bool notifyError = true)
        {
            dravivioRoute route = null;
            _messenger.PublishOnUIThread(MainProgressMessage.Show);
            try
            {
                route = await _routeManager.DownloadRoute(id);
            }
            finally
            {
                _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            }

            // A null route means failure; callers passing notifyError false get null without a
            // notification. An exception from the manager propagates after Hide and never reaches
            // this check.
            if (route == null && notifyError)
            {
                _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.errRouteDownloadFailed));
            }

            return route;
        }

        /// <summary>
        /// Local overviews come first in input order, then downloaded ones in the manager's order.
        /// For example, ids {1,2,3} with only 2 local give [2] followed by the download of {1,3}.
        /// Duplicate ids are not merged, and a null download result leaves just the local ones.
        /// </summary>
        public async Task<List<dravivioRouteOverview>> GetOrDownloadedRouteOverviews(params int[] ids)
        {
            var routes = new List<dravivioRouteOverview>(ids.Length);
            var downloadIds = new List<int>(ids.Length);

            foreach (var id in ids)
            {
                var route = _routeManager.GetRouteOverviewById(id);
                if (route == null)
                {
                    downloadIds.Add(id);
                }
                else
                {
                    routes.Add(route);
                }
            }

            // The indicator is shown and the network used only when at least one id was missing;
            // an empty ids array returns an empty list.
            if (downloadIds.Count > 0)
            {
                _messenger.PublishOnUIThread(MainProgressMessage.Show);
                try
                {
                    var overviews = await _routeManager.DownloadRouteOverviews(downloadIds.ToArray());
                    if (overviews != null)
                    {
                        routes.AddRange(overviews);
                    }
                }
                finally
                {
                    _messenger.PublishOnUIThread(MainProgressMessage.Hide);
                }
            }

            return routes;
        }

        public async Task DownloadRouteSplits(dravivioRoute route)
        {
            Preconditions.CheckArgumentNotNull(route, nameof(route));

            _messenger.PublishOnUIThread(MainProgressMessage.Show);
            try
            {
                await _routeManager.DownloadRouteSplits(route);
            }
            finally
            {
                _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            }
        }
    }
}
