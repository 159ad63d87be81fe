/*
 * Stores the route categories in CategoryRoutes.xml, keeping only route ids. On load, those ids
 * are matched back to routes in the overview cache.
 */
using System.Linq;
using alroVel.Category;
using alroVel.User;

namespace alroVel.Route
{
    /// <summary>
    /// Keeps the route categories and the ids of their routes in CategoryRoutes.xml.
    /// </summary>
    public class dravivioCategoryRoutesListFileStorageManager : dravivioCategoryItemsListFileStorageManager<dravivioCategoryRoutes, dravivioCategoryRoutesList>
    {
        public dravivioCategoryRoutesListFileStorageManager(dravivioUser user, dravivioCategoryRoutesList list) : base(user, list, "CategoryRoutes.xml")
        {
        }

        protected override int[] GetIds(dravivioCategoryRoutes item)
        {
            // Copies the routes with ToArray first, then takes each route's ID, so the ids come
            // from a fixed copy of the list.
            return item.Routes.ToArray().Select(r => r.ID).ToArray();
        }

        protected override void AddFromCache(dravivioCategoryRoutes item, int id)
        {
            // Rebuilds a category's contents from a stored id, taking the route from the shared
            // cache.
            item.Routes.AddFromCache(id);
        }
    }
}
