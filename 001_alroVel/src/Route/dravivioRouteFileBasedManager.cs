/*
 * A route manager whose containers persist to files. Category route lists, the overview cache and
 * route details each get a file storage manager bound to the user. The first two wrap the base
 * class's list and cache objects.
 */
using alroVel.Route.RouteRecords;
using alroVel.User;

namespace alroVel.Route
{
    public class dravivioRouteFileBasedManager : dravivioRouteManager
    {
        public dravivioRouteFileBasedManager(dravivioUser user) : base(user)
        {
        }

        protected override void SetupContainers()
        {
            
            categoriesContainer = new dravivioCategoryRoutesListFileStorageManager(user, categoryRoutesList);
            routeOverviewContainer = new dravivioRouteOverviewCacheFileStorageManager(user, routeOverviewCache);
            routeDetailContainer = new dravivioRouteFileStorageManager(user);
        }

        
    }
}
