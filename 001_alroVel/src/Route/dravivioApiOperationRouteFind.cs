/*
 * Searches routes on "/route/list" using a find request, then turns each object in the returned
 * JSON array into an overview. SetUpParameters adds a query parameter only for filters that hold a
 * set value, so zero, null, empty and false mean no filter. It always caps the result at 100
 * entries. A manager request with Premium set adds a premium certification value on top of the
 * common fields.
 */
using System.Collections.Generic;
using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Route
{
    public class dravivioApiOperationRouteFind : dravivioApiOperation<dravivioRouteOverview[]>
    {
        private dravivioRouteFindRequest request;

        public dravivioApiOperationRouteFind(dravivioUser loggedUser, dravivioRouteFindRequest request) : base(loggedUser)
        {
            this.request = request;
        }

        protected override void SetUpParameters()
        {
            // Only positive category ids are sent; 0, the request's default, leaves the filter
            // out.
            if (request.CategoryId > 0)
            {
                parameters.Add(new QueryParameter("category", request.CategoryId.ToString()));
            }            

            if (!string.IsNullOrEmpty(request.Name))
            {
                parameters.Add(new QueryParameter("name", request.Name));
            }

            if (!string.IsNullOrEmpty(request.Owner))
            {
                parameters.Add(new QueryParameter("owner", request.Owner));
            }

            if (!string.IsNullOrEmpty(request.CountryCode))
            {
                parameters.Add(new QueryParameter("countrycode", request.CountryCode));
            }

            if (request.HasVideo)
            {
                parameters.Add(new QueryParameter("video", "1"));
            }

            if (request.IsCertified)
            {                
                parameters.Add(new QueryParameter("certification", "certified"));
            }

            // For a plain find request the cast gives null, so ?. yields null and the comparison
            // with true is false. Only a manager request whose Premium is true adds this value.
            if ((request as dravivioRouteManagerFindRequest)?.Premium == true)
            {
                parameters.Add(new QueryParameter("certification", "premium"));
            }

            if (request.LengthFrom > 0)
            {
                // The "0" format rounds to a whole number, so 12.6 is sent as "13" and 0.4 as "0".
                parameters.Add(new QueryParameter("lengthfrom", request.LengthFrom.ToString("0")));
            }

            // float.MaxValue, like 0, counts as an open upper bound and is left out.
            if (request.LengthTo > 0 && request.LengthTo < float.MaxValue)
            {
                parameters.Add(new QueryParameter("lengthto", request.LengthTo.ToString("0")));
            }

            if (request.ClimbFrom > 0)
            {
                parameters.Add(new QueryParameter("climbfrom", request.ClimbFrom.ToString("0")));
            }

            if (request.ClimbTo > 0 && request.ClimbTo < float.MaxValue)
            {
                parameters.Add(new QueryParameter("climbto", request.ClimbTo.ToString("0")));
            }

            if (request.AvgSlopeFrom > 0)
            {
                parameters.Add(new QueryParameter("avgslopefrom", request.AvgSlopeFrom.ToString("0")));
            }

            if (request.AvgSlopeTo > 0)
            {
                parameters.Add(new QueryParameter("avgslopeto", request.AvgSlopeTo.ToString("0")));
            }

            if (request.MaxSlopeFrom > 0)
            {
                parameters.Add(new QueryParameter("maxslopefrom", request.MaxSlopeFrom.ToString("0")));
            }

            if (request.MaxSlopeTo > 0)
            {
                parameters.Add(new QueryParameter("maxslopeto", request.MaxSlopeTo.ToString("0")));
            }

            // The box is sent only when all four corners are non-zero. A single coordinate of
            // exactly 0 drops the whole box, and the four values always go out together.
            if (request.NorthEastLatitude != 0 
                && request.NorthEastLongitude != 0 
                && request.SouthWestLatitude != 0 
                && request.SouthWestLongitude != 0)
            {
                parameters.Add(new QueryParameter("nelatitude", dravivioJsonConvertor.Format(request.NorthEastLatitude)));
                parameters.Add(new QueryParameter("nelongitude", dravivioJsonConvertor.Format(request.NorthEastLongitude)));
                parameters.Add(new QueryParameter("swlatitude", dravivioJsonConvertor.Format(request.SouthWestLatitude)));
                parameters.Add(new QueryParameter("swlongitude", dravivioJsonConvertor.Format(request.SouthWestLongitude)));
            }

            // Rating defaults to 1 in the request, so this filter is sent only for 2 or more.
            if (request.Rating > 1)
            {                
                parameters.Add(new QueryParameter("rating", request.Rating.ToString()));
            }

            // Fixed page size: every search asks for at most 100 results.
            parameters.Add(new QueryParameter("limit", 100.ToString()));
        }

        protected override dravivioRouteOverview[] ParseResultArray(JsonArrayCollection jsonArray)
        {
            List<dravivioRouteOverview> ret = new List<dravivioRouteOverview>();
            // Builds overviews the same way as the id-based enum operation, keeping response
            // order.
            foreach (JsonObjectCollection entry in jsonArray)
            {
                dravivioRouteOverview r = dravivioRouteFactory.CreateRouteOverviewFromApiResult(entry);
                ret.Add(r);
            }

            return ret.ToArray();
        }

        protected override string MethodUri
        {
            get
            {
                return "/route/list";
            }
        }
    }
}
