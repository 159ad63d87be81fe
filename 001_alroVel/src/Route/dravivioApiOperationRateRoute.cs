/*
 * Sends a route rating with an optional comment as a POST to /route/rating. The reply value
 * becomes a bool, and an empty value is taken as true.
 */
using System.Net.Http;
using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Route
{
    /// <summary>
    /// POST /route/rating with routeid, rating and comment (when given); the reply is true when
    /// stored. Result stays false on failure.
    /// </summary>
    public class dravivioApiOperationRateRoute : dravivioApiOperation<bool>
    {
        private readonly int routeId;
        private readonly int rating;
        private readonly string comment;

        /// <summary>
        /// The rating is passed on as it is; its range is not checked here.
        /// </summary>
        public dravivioApiOperationRateRoute(dravivioUser loggedUser, int routeId, int rating, string comment) : base(loggedUser)
        {
            this.routeId = routeId;
            this.rating = rating;
            this.comment = comment;
        }

        protected override string MethodUri { get { return "/route/rating"; } }
        protected override HttpMethod HttpMethod { get { return HttpMethod.Post; } }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("routeid", dravivioJsonConvertor.Format(routeId)));
            parameters.Add(new QueryParameter("rating", dravivioJsonConvertor.Format(rating)));
            // A null or empty comment leaves out the comment parameter altogether, so no empty
            // string is ever sent.
            if (!string.IsNullOrEmpty(comment))
                parameters.Add(new QueryParameter("comment", comment));
        }

        protected override bool ParseResult(JsonObject json)
        {
            // As in the favourite calls, a missing value means true, for example an empty JSON
            // reply.
            return json.GetValue() == null || dravivioJsonConvertor.ParseBool(json.GetValue());
        }
    }
}
