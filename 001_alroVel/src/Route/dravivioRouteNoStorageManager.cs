/*
 * A route manager that keeps category lists, the overview cache and route details in memory. It
 * uses no-storage managers for the lists and cache and the plain base storage manager for route
 * details, unlike the file-based manager.
 */
using alroVel.Route.RouteRecords;
using alroVel.User;

namespace alroVel.Route
{
    public class dravivioRouteNoStorageManager : dravivioRouteManager
    {
        public dravivioRouteNoStorageManager(dravivioUser user) : base(user)
        {
        }

        protected override void SetupContainers()
        {
            
            categoriesContainer = new dravivioSimpleNoStorageManager<dravivioCategoryRoutesList>();
            routeOverviewContainer = new dravivioSimpleNoStorageManager<dravivioRouteOverviewCache>();
            routeDetailContainer = new dravivioStorageManager<dravivioRoute>();
        }

        
    }
}
