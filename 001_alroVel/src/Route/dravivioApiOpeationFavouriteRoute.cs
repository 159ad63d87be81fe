/*
 * Adds a route to the user's favourites or removes it. One endpoint serves both, and the HTTP
 * method picks the action. The result is a bool parsed from the reply's value.
 */
using System.Net.Http;
using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Route
{
    /// <summary>
    /// POST (Add) or DELETE (Remove) /route/favourite with routeid; the reply is true when done.
    /// </summary>
    public class dravivioApiOpeationFavouriteRoute : dravivioApiOperation<bool>
    {
        /// <summary>
        /// Chooses the HTTP method: Add sends POST, and Remove sends DELETE.
        /// </summary>
        public enum dravivioApiOpeationFavouriteRouteType
        {
            Add,
            Remove
        }

        private readonly int routeId;
        private readonly dravivioApiOpeationFavouriteRouteType type;

        public dravivioApiOpeationFavouriteRoute(dravivioUser loggedUser, int routeId, dravivioApiOpeationFavouriteRouteType type) : base(loggedUser)
        {
            this.routeId = routeId;
            this.type = type;
        }

        protected override string MethodUri { get { return "/route/favourite"; } }
        /// <summary>
        /// Any value other than Add, not only Remove, sends DELETE.
        /// </summary>
        protected override HttpMethod HttpMethod { get { return type == dravivioApiOpeationFavouriteRouteType.Add ? HttpMethod.Post : HttpMethod.Delete; } }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("routeid", dravivioJsonConvertor.Format(routeId)));
        }

        protected override bool ParseResult(JsonObject json)
        {
            // A reply with no value counts as success (true). Any other value goes through
            // ParseBool.
            return json.GetValue() == null || dravivioJsonConvertor.ParseBool(json.GetValue());
        }
    }
}
