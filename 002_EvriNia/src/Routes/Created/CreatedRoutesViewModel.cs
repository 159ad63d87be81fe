using alroVel.Synchronization;
using alroVel.Route;

namespace EvriNia.Routes.Created
{
    /// <summary>
    /// The routes the user created (category 2 of the route manager).
    /// </summary>
    public class CreatedRoutesViewModel : SynchronizedRoutesViewModel
    {
        public CreatedRoutesViewModel()
        {
            _managerList = dravivioSynchronizableCollection<dravivioRouteOverview>.NullToEmpty(_routeManager.GetRouteOverviewsByCategoryId(2));
        }
    }
}
