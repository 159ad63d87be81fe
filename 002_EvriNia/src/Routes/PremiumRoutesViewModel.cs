/*
 * Loads premium routes by sending the route manager a find request marked Premium rather than
 * reading a local collection. Loading disables the filter and shows progress; when the manager
 * reports the find finished, progress hides, the filter is enabled again and the result goes to
 * RoutesLoaded. Each successful synchronization starts a new find.
 */
using alroVel.Route;
using alroVel.Synchronization;

namespace EvriNia.Routes
{
    public class PremiumRoutesViewModel : RoutesViewModel
    {
        public PremiumRoutesViewModel()
        {
        }

        protected override void LoadRoutes()
        {
            _filterViewModel.IsEnabled = false;
            ProgressVisible(true);
            BeginFind();
        }

        protected override void DoLoad()
        {
            // Handlers are attached on load and detached in DoUnload, so find results and sync
            // notifications reach only a loaded view.
            _routeManager.RouteFindFinished += RouteManager_RouteFindFinished;
            _routeManager.SynchronizationFinished += Manager_SynchronizationFinished;
            base.DoLoad();
        }

        protected override void DoUnload()
        {
            _routeManager.RouteFindFinished -= RouteManager_RouteFindFinished;
            _routeManager.SynchronizationFinished -= Manager_SynchronizationFinished;
            base.DoUnload();
        }

        protected void RouteManager_RouteFindFinished(dravivioRouteManager manager)
        {
            ProgressVisible(false);
            _filterViewModel.IsEnabled = true;
            RoutesLoaded(manager.FindingRoutesResult);
        }

        private void BeginFind()
        {
            _routeManager.BeginFindRoutes(new dravivioRouteManagerFindRequest() { Premium = true });
        }

        void Manager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            if (!success)
            {
                return;
            }

            BeginFind();
        }
    }
}
