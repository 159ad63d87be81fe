// Stand-in of the remote API (not the product's server): route categories, lists, detail with geometry
// and video points, favourites, ratings, records, split results and the route videos (small generated files).
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public partial class CloudServer
    {
        /// <summary>Size of the stand-in's video files (SD; HD is twice as large).</summary>
        public const int VideoSize = 20000;

        private static readonly string[] routeOnlyColumns = { "geometry", "videopoints", "categories", "hasvideo", "ratings" };

        private void AreaRoutes()
        {
            Route("GET", "/route/categories", r => State.Table("routecategories"));
            Route("GET", "/route/list", RouteList);
            Route("GET", "/route/enum", r => new JArray(JArray.Parse(r.Need("ids")).Select(id => FindRoute((int)id)).Where(x => x != null).Select(x => RouteOverview(x, r.UserId))));
            Route("GET", "/route/detail", RouteDetail);
            Route("POST", "/route/favourite", r => SetRouteFavourite(r, true));
            Route("DELETE", "/route/favourite", r => SetRouteFavourite(r, false));
            Route("POST", "/route/rating", RateRoute);
            Route("GET", "/route/records", RouteRecords);
            Route("GET", "/route/finishresults", RouteRecords);
            Route("GET", "/route/splitresults", r => new JArray(State.Table("routesplits").OfType<JObject>().Where(s => (int)s["routeid"] == NeedRoute(r).Value<int>("id"))
                .Select(s => { var c = (JObject)s.DeepClone(); c.Remove("routeid"); return c; })));
            Route("GET", "/files/video", RouteVideo, false);
        }

        private JObject FindRoute(int id)
        {
            return State.Find("routes", "id", id);
        }

        private JObject NeedRoute(CloudRequest r)
        {
            JObject route = FindRoute(r.Int("routeid", -1));
            if (route == null)
                throw new ApiError(4040, "unknown route", 404);
            return route;
        }

        private bool IsFavouriteRoute(int routeId, int userId)
        {
            return State.Of("routefavourites", userId).Any(f => (int)f["routeid"] == routeId);
        }

        /// <summary>The overview of a route row for one user: video addresses, favourite flag, mean rating.</summary>
        private JObject RouteOverview(JObject route, int userId)
        {
            var o = (JObject)route.DeepClone();
            foreach (string key in routeOnlyColumns)
                o.Remove(key);
            int id = (int)route["id"];
            if ((bool?)route["hasvideo"] == true)
            {
                o["video"] = ApiUrl + "files/video?routeid=" + id;
                o["videosize"] = VideoSize;
                o["videourlhd"] = ApiUrl + "files/video?hd=1&routeid=" + id;
                o["videosizehd"] = 2 * VideoSize;
            }
            o["favourite"] = IsFavouriteRoute(id, userId);
            var ratings = (route["ratings"] as JArray)?.OfType<JObject>().ToArray() ?? new JObject[0];
            if (ratings.Length > 0)
                o["rating"] = (int)Math.Round(ratings.Average(x => (int)x["rating"]));
            return o;
        }

        private object RouteList(CloudRequest r)
        {
            var ci = CultureInfo.InvariantCulture;
            Func<string, double?> num = k => r[k] == null ? (double?)null : double.Parse(r[k], ci);
            int category = r.Int("category");
            var rows = State.Table("routes").OfType<JObject>().Where(x =>
                (category <= 0 || category == 1
                    || (category == 2 && (int?)x["ownerid"] == r.UserId)
                    || (category == 3 && IsFavouriteRoute((int)x["id"], r.UserId))
                    || ((x["categories"] as JArray)?.Any(c => (int)c == category) ?? false))
                && (r["name"] == null || ((string)x["name"]).IndexOf(r["name"], StringComparison.OrdinalIgnoreCase) >= 0)
                && (r["owner"] == null || string.Equals((string)x["owner"], r["owner"], StringComparison.OrdinalIgnoreCase))
                && (r["countrycode"] == null || string.Equals((string)x["countrycode"], r["countrycode"], StringComparison.OrdinalIgnoreCase))
                && (r["video"] != "1" || (bool?)x["hasvideo"] == true)
                && (r["certification"] == null || CertificationLevel((string)x["certification"]) >= CertificationLevel(r["certification"]))
                && InRange((double)x["length"], num("lengthfrom"), num("lengthto"))
                && InRange((double)x["upclimb"], num("climbfrom"), num("climbto"))
                && InRange((double)x["avgslope"], num("avgslopefrom"), num("avgslopeto"))
                && InRange((double)x["maxslope"], num("maxslopefrom"), num("maxslopeto"))
                && (r["nelatitude"] == null || (InRange((double)x["location"]["latitude"], num("swlatitude"), num("nelatitude"))
                    && InRange((double)x["location"]["longitude"], num("swlongitude"), num("nelongitude")))))
                .Select(x => RouteOverview(x, r.UserId))
                .Where(o => r["rating"] == null || (int)o["rating"] >= r.Int("rating"));
            if (category == 1)
                rows = rows.OrderByDescending(o => (int)o["rating"]);
            return new JArray(rows.Take(r.Int("limit", 100)));
        }

        /// <summary>Levels of the certification names: poor 1, verified 2, certified 3, premium 4, else 0.</summary>
        public static int CertificationLevel(string name)
        {
            return Array.IndexOf(new[] { "poor", "verified", "certified", "premium" }, name) + 1;
        }

        private static bool InRange(double v, double? from, double? to)
        {
            return (from == null || v >= from) && (to == null || v <= to);
        }

        private object RouteDetail(CloudRequest r)
        {
            JObject route = NeedRoute(r);
            JObject o = RouteOverview(route, r.UserId);
            var records = State.Table("routerecords").OfType<JObject>().Where(x => (int)x["routeid"] == (int)route["id"]).ToArray();
            o["record"] = records.Select(x => (int)x["duration"]).DefaultIfEmpty(0).Min();
            o["userrecord"] = records.Where(x => (int)x["userid"] == r.UserId).Select(x => (int)x["duration"]).DefaultIfEmpty(0).Min();
            o["geometry"] = route["geometry"];
            o["videopoints"] = route["videopoints"] ?? new JArray();
            return o;
        }

        private object SetRouteFavourite(CloudRequest r, bool add)
        {
            int id = NeedRoute(r).Value<int>("id");
            JObject row = State.Of("routefavourites", r.UserId).FirstOrDefault(f => (int)f["routeid"] == id);
            if (add && row == null)
                State.Table("routefavourites").Add(new JObject { ["userid"] = r.UserId, ["routeid"] = id });
            if (!add && row != null)
                row.Remove();
            return true;
        }

        private object RateRoute(CloudRequest r)
        {
            JObject route = NeedRoute(r);
            int rating = r.Int("rating");
            if (rating < 1 || rating > 5)
                throw new ApiError(4000, "rating must be 1 to 5");
            if (!(route["ratings"] is JArray ratings))
                route["ratings"] = ratings = new JArray();
            ratings.OfType<JObject>().Where(x => (int)x["userid"] == r.UserId).ToList().ForEach(x => x.Remove());
            ratings.Add(new JObject { ["userid"] = r.UserId, ["rating"] = rating, ["comment"] = r["comment"] });
            return true;
        }

        private object RouteRecords(CloudRequest r)
        {
            int id = NeedRoute(r).Value<int>("id");
            var rows = State.Table("routerecords").OfType<JObject>().Where(x => (int)x["routeid"] == id
                && (r["currentformulaonly"] != "1" || (bool?)x["currentformula"] != false)
                && (r["username"] == null || ((string)x["username"]).IndexOf(r["username"], StringComparison.OrdinalIgnoreCase) >= 0));
            Func<JObject, IComparable> key = x => (int)x["duration"];
            if (r["orderby"] == "username")
                key = x => (string)x["username"];
            rows = r["orderdir"] == "desc" ? rows.OrderByDescending(key) : rows.OrderBy(key);
            return new JArray(rows.Skip(r.Int("offset")).Take(r.Int("limit", 20)));
        }

        /// <summary>The video of a route: VideoSize bytes (twice as many for hd=1) of a fixed pattern.</summary>
        private object RouteVideo(CloudRequest r)
        {
            JObject route = NeedRoute(r);
            if ((bool?)route["hasvideo"] != true)
                throw new ApiError(4040, "route has no video", 404);
            var data = new byte[r["hd"] == "1" ? 2 * VideoSize : VideoSize];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * 7 + (int)route["id"]);
            return new CloudFile(data, "video/mp4");
        }
    }
}
