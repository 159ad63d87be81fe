/*
 * Response message that carries a route overview, set once in the constructor.
 */
using alroVel.Route;

namespace EvriNia.Routes.Messages
{
    public class CurrentRouteResponseMessage
    {
        public dravivioRouteOverview Route { get; private set; }

        public CurrentRouteResponseMessage(dravivioRouteOverview route)
        {
            Route = route;
        }
    }
}
