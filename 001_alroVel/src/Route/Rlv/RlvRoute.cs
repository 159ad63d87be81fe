/*
 * Pairs a dravivioRoute with an optional untyped Data payload. Both can be set only through the
 * constructors.
 */
using alroVel.Route;
using alroVel.Route.OldModel;

namespace alroVel.Route.Rlv
{
    public class RlvRoute
    {
        public RlvRoute (dravivioRoute route)
        {
            this.Route = route;
        }

        public RlvRoute(dravivioRoute route, object data)
            : this(route)
        {
            this.Data = data;
        }

        public dravivioRoute Route { get; private set; }
        public object Data { get; private set; }
    }
}
