/*
 * Route list view model whose source is the route manager's favourite routes, with null replaced
 * by an empty collection.
 */
using alroVel.Synchronization;
using alroVel.Route;

namespace EvriNia.Routes
{
    public class FavouriteRoutesViewModel : SynchronizedRoutesViewModel
    {
        public FavouriteRoutesViewModel()
        {
            _managerList = dravivioSynchronizableCollection<dravivioRouteOverview>.NullToEmpty(_routeManager.FavouriteRoutes);
        }
    }
}
