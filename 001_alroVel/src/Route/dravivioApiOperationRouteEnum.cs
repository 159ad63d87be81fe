/*
 * Fetches overviews for a given set of route ids from "/route/enum". The ids go out as one
 * bracketed, comma-separated parameter, and each object in the returned JSON array becomes an
 * overview through the factory, in response order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Json;
using alroVel.Api;
using alroVel.User;


namespace alroVel.Route
{
    public class dravivioApiOperationRouteEnum : dravivioApiOperation<dravivioRouteOverview[]>
    {
        int[] _ids;

        public dravivioApiOperationRouteEnum(dravivioUser loggedUser, int[] ids) : base(loggedUser)
        {
            _ids = ids;
        }

        protected override string MethodUri
        {
            get
            {
                return "/route/enum";
            }
        }

        protected override void SetUpParameters()
        {
            // For ids {3, 7} this yields "3,7" and then "[3,7]"; an empty array gives "[]".
            string idsStr = string.Join(",", _ids);
            idsStr = string.Format("[{0}]", idsStr);
            parameters.Add(new QueryParameter("ids", idsStr));
        }

        protected override dravivioRouteOverview[] ParseResultArray(JsonArrayCollection jsonArray)
        {
            List<dravivioRouteOverview> ret = new List<dravivioRouteOverview>();
            // Each array entry is cast to an object collection, so an entry that is not an object
            // throws InvalidCastException.
            foreach (JsonObjectCollection entry in jsonArray)
            {
                dravivioRouteOverview r = dravivioRouteFactory.CreateRouteOverviewFromApiResult(entry);
                ret.Add(r);
            }

            return ret.ToArray();
        }
    }
}
