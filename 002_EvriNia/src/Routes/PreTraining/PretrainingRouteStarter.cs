/*
 * Opens the pre-training screen for a route identified by a string id, a numeric id, a full route
 * or a route overview. Each overload narrows its input to the next one until an overview is
 * wrapped in a PretrainingView and published as a MainNavigateMessage on the UI thread.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using EvriNia.Main;

namespace EvriNia.Routes.PreTraining
{
    public class PretrainingRouteStarter
    {
        private readonly RouteService _routeService;
        private readonly IEventAggregator _messenger;
        private int _id;

        public PretrainingRouteStarter()
        {
            _routeService = IoC.Get<RouteService>();
            _messenger = IoC.Get<IEventAggregator>();
        }

        /// <summary>
        /// This overload is async void, so callers cannot await it; it awaits the route lookup or
        /// download and returns without a message when no route comes back.
        /// </summary>
        public async void Start(int id)
        {
            _id = id;
            var route = await _routeService.GetOrDownloadRoute(_id);
            if (route == null)
                return;
            Start(route);
        }

        public void Start(string strId)
        {
            int id;
            // A non-numeric id is logged and shown as an error notification instead of being
            // looked up.
            if (!int.TryParse(strId, out id))
            {
                NotifyError("Wrong route id=" + strId);
                return;
            }
            Start(id);
        }

        public void Start(dravivioRoute route)
        {
            Start(route.OverView);
        }

        public void Start(dravivioRouteOverview route)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(route)));
        }

        private void NotifyError(string err)
        {
            log.Error(err);
            _messenger.PublishOnUIThread(NotificationMessage.Error(err));
        }

        private static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
    }
}
