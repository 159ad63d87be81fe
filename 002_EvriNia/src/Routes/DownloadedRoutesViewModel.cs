/*
 * Lists the routes whose videos the video manager knows about. On load it collects those videos'
 * route IDs, resolves their overviews through RouteService, taking local ones first and
 * downloading the rest, and passes the array to RoutesLoaded.
 */
using Caliburn.Micro;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using System.Linq;

namespace EvriNia.Routes
{
    public class DownloadedRoutesViewModel : RoutesViewModel
    {
        private readonly dravivioRouteVideoManager _videoManager;
        private readonly RouteService _routeService;

        public DownloadedRoutesViewModel()
        {
            _videoManager = IoC.Get<dravivioRouteVideoManager>();
            _routeService = IoC.Get<RouteService>();
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            LoadDownloadedRoutes();
        }

        private async void LoadDownloadedRoutes()
        {
            var routeIds = _videoManager.AllVideos.Select(v => v.RouteID).ToArray();
            var routes = await _routeService.GetOrDownloadedRouteOverviews(routeIds);
            RoutesLoaded(routes.ToArray());
        }
    }
}
