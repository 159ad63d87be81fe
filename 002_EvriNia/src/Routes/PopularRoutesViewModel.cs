/*
 * Route list view model over the route manager's popular routes, with null replaced by an empty
 * collection.
 */
using alroVel.Synchronization;
using alroVel.Route;

namespace EvriNia.Routes
{
    public class PopularRoutesViewModel : SynchronizedRoutesViewModel
    {
        public PopularRoutesViewModel()
        {
            _managerList = dravivioSynchronizableCollection<dravivioRouteOverview>.NullToEmpty(_routeManager.PopularRoutes);
        }

        public override void SetData(RouteFilterViewModel filterViewModel)
        {
            base.SetData(filterViewModel);
            // After the base setup, the filter is switched to sort by rating.
            _filterViewModel.SetSortedBy(SortedBy.Rating);
        }
    }
}
