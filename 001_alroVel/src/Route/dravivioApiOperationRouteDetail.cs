/*
 * Fetches one route's full detail. The operation, run for the logged user, sends the route id as
 * the "routeid" query parameter to "/route/detail" and passes the returned JSON object to the
 * factory.
 */
using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Route
{
    public class dravivioApiOperationRouteDetail : dravivioApiOperation<dravivioRoute>
    {
        private int routeID;

        public dravivioApiOperationRouteDetail(dravivioUser loggedUser, int routeID) : base(loggedUser)
        {
            this.routeID = routeID;
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("routeid", routeID.ToString()));
        }

        protected override dravivioRoute ParseResult(JsonObjectCollection json)
        {
            // The result is null when the response has no "geometry" member, because the factory
            // returns null in that case.
            return dravivioRouteFactory.CreateRouteFromApiResult(json);
        }

        protected override string MethodUri
        {
            get
            {
                return "/route/detail";
            }
        }
    }
}
