/*
 * Builds the user's route categories from the server's /route/categories reply. Each category
 * becomes a dravivioCategoryRoutes, and every one of them is given the same cache.
 */
using alroVel.Category;
using alroVel.User;

namespace alroVel.Route
{
    /// <summary>
    /// The route categories of a user, each with its overview list built on the shared cache.
    /// </summary>
    public class dravivioCategoryRoutesList : dravivioCategoryItemsList<dravivioCategoryRoutes>
    {
        /// <summary>
        /// Kept here as well as in the base, because CreateItem needs it for each category it
        /// builds.
        /// </summary>
        private dravivioRouteOverviewCache cache;

        public dravivioCategoryRoutesList(dravivioUser user, dravivioRouteOverviewCache cache) : base(user, cache)
        {
            this.cache = cache;
        }

        /// <summary>
        /// Called for each downloaded category, and hands the list owner and the shared cache to
        /// the new item.
        /// </summary>
        public override dravivioCategoryRoutes CreateItem(dravivioCategory category)
        {
            return new dravivioCategoryRoutes(ListOwner, category, cache);
        }

        /// <summary>
        /// Gives the base list the operation that fetches the route categories.
        /// </summary>
        public override dravivioApiOperationGetCategories CreateGetOperation()
        {
            return new dravivioApiOperationGetRouteCategories(ListOwner);
        }
    }

    /// <summary>
    /// Fetches the category list for routes. Only the URI differs from the generic category fetch.
    /// </summary>
    public class dravivioApiOperationGetRouteCategories : dravivioApiOperationGetCategories
    {
        public dravivioApiOperationGetRouteCategories(dravivioUser loggedUser) : base(loggedUser)
        {
        }

        protected override string MethodUri { get { return "/route/categories"; } }
    }
}
