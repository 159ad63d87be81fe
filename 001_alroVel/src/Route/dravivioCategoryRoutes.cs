/*
 * One route category paired with its own overview list of routes. That list is what the category
 * synchronizes.
 */
using alroVel.Category;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Route
{
    public class dravivioCategoryRoutes : dravivioCategoryItems
    {
        public dravivioCategoryRoutes(dravivioUser user, dravivioCategory category, dravivioRouteOverviewCache cache)
        {
            Category = category;
            // The list is scoped to this category's id and shares the cache, so one route is held
            // once across categories.
            Routes = new dravivioRouteOverviewList(user, category.Id, cache);
        }

        public dravivioRouteOverviewList Routes { get; private set; }

        public override dravivioISynchronizable Items { get { return Routes; } }
    }
}
