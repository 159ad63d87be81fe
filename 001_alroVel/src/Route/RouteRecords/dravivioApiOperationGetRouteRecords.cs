/*
 * Requests one page of a route's records from the backend and turns the returned JSON array into a
 * list of route records. The constructor captures the route id, the paging values, the reduced and
 * current-formula flags and an optional Filter. SetUpParameters turns these into query parameters,
 * and MethodUri picks the endpoint from the reduced flag. A filter adds an optional user name and
 * at most one sort order. ParseResult sends a null JSON object, or one with a null value, straight
 * to ParseResultArray with null, and lets the base class parse everything else.
 */
using System;
using System.Collections.Generic;
using alroVel.Api;
using System.Net.Json;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Route.RouteRecords
{
    /// <summary>
    /// Class for receiving route records to API (backend).
    /// </summary>
    public class dravivioApiOperationGetRouteRecords : dravivioApiOperation<List<dravivioRouteRecord>>
    {
        /// <summary>
        /// Two filters are equal when their user name and both sort flags match; GetHashCode mixes
        /// in only the members that are set, so equal filters give equal hashes.
        /// </summary>
        public class Filter : IEquatable<Filter>
        {
            public Filter() { }

            public String UserName { get; set; }

            public bool? SortUserName { get; set; }
            public bool? SortDuration { get; set; }

            /// <summary>
            /// Returns null when neither sort flag is set; when both are set the user-name order
            /// wins, e.g. SortUserName=false and SortDuration=true gives ("username", "desc").
            /// </summary>
            public Tuple<String, String> GetOrder()
            {
                if(SortUserName.HasValue)
                    return Tuple.Create("username", GetOrderDir(SortUserName.Value));
                if (SortDuration.HasValue)
                    return Tuple.Create("duration", GetOrderDir(SortDuration.Value));
                return null;
            }

            private String GetOrderDir(bool asc)
            {
                return asc ? "asc" : "desc";
            }

            public void Update(Filter o)
            {
                dravivioUpdateHelper.UpdateFromObject(this, o);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                // Same reference is equal; otherwise the cast in the next line gives null for a
                // non-Filter, which the typed Equals rejects.
                if (this == obj) return true;
                return Equals(obj as Filter);
            }

            public override int GetHashCode()
            {
                // Starts at 17 and folds in each set member by multiplying by 31; unset members
                // are skipped rather than counted as zero.
                int hash = 17;
                if (UserName != null) hash = hash * 31 + UserName.GetHashCode();
                if (SortUserName.HasValue) hash = hash * 31 + SortUserName.GetHashCode();
                if (SortDuration.HasValue) hash = hash * 31 + SortDuration.GetHashCode();
                return hash;
            }

            public bool Equals(Filter o)
            {
                if (o == null) return false;
                return UserName == o.UserName && SortUserName == o.SortUserName && SortDuration == o.SortDuration; 
            }
        }

        /// <summary>
        /// The initial values here are replaced, because the constructor assigns every one of these
        /// fields.
        /// </summary>
        private int routeID = -1;
        private int offset;
        private int limit = 20;
        private bool currentFormula;
        private bool reduced;
        private Filter _filter;

        public dravivioApiOperationGetRouteRecords(dravivioUser loggedUser, int routeID, bool reduced, bool currentFormula, Filter filter = null, int limit = 20, int offset = 0)
            : base(loggedUser)
        {
          this.reduced = reduced;
          this.currentFormula = currentFormula;
            this.routeID = routeID;
            this.offset = offset;
            this.limit = limit;
            _filter = filter;
        }

        protected override string MethodUri
        {
            get
            {
                // The reduced flag chooses the finish-results endpoint instead of the full records
                // endpoint.
                return reduced?
                    "/route/finishresults" : //reduced records
                    "/route/records"; //standard records
            }
        }

        protected override void SetUpParameters()
        {
            // Route id, paging and the formula flag are always sent; the flag is encoded as "1" or
            // "0".
            parameters.Add(new QueryParameter("routeid", this.routeID.ToString()));
            parameters.Add(new QueryParameter("currentformulaonly", this.currentFormula ? "1" : "0"));
            parameters.Add(new QueryParameter("limit", this.limit.ToString()));
            parameters.Add(new QueryParameter("offset", this.offset.ToString()));
            // The user name is sent only when non-empty; orderby and orderdir are added together,
            // and only when GetOrder returns a pair.
            if (_filter != null){
                if (!String.IsNullOrEmpty(_filter.UserName)) {
                    parameters.Add(new QueryParameter("username", _filter.UserName));
                }
                var order = _filter.GetOrder();
                if(order != null){
                    parameters.Add(new QueryParameter("orderby", order.Item1));
                    parameters.Add(new QueryParameter("orderdir", order.Item2));
                }
            }
        }

        protected override List<dravivioRouteRecord> ParseResultArray(JsonArrayCollection jsonArray)
        {
          // Each array element is converted with dravivioRouteRecord.CreateFromApiResult.
          return dravivioJsonConvertor.ParseList<dravivioRouteRecord>(jsonArray, dravivioRouteRecord.CreateFromApiResult);
        }

        protected override List<dravivioRouteRecord> ParseResult(JsonObject json)
        {
          // A null value is parsed as a null array rather than through the base parser, so
          // ParseList decides the result for an empty response.
          if (json == null || json.GetValue() == null)
            return ParseResultArray(null);
          return base.ParseResult(json);
        }
    }
}
