/*
 * Runs the popular-routes synchronization, but with a find request limited to favourites, reusing
 * the same merge logic.
 */
using alroVel.Synchronization;

namespace alroVel.Route
{
    public class dravivioRoutesFavouriteSynchronizer : dravivioRoutesPopularSynchronizer
    {
        protected override dravivioRouteManagerFindRequest BuildFindrequest()
        {
            return new dravivioRouteManagerFindRequest() { Favourite = true };
        }
    }
}
