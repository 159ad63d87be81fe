// Stand-in of the remote API (not the product's server): the user's data (zones, bikes, friends, year
// stats, cloud connections) and the paid parts (trial, voucher, Brarelio licences), which answer unpaid.
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public partial class CloudServer
    {
        private void AreaUserData()
        {
            Route("GET", "/user/zone", Zones);
            Route("GET", "/virtualbike/list", r => new JArray(State.Of("bikes", OwnAccount(r).Value<int>("userid")).Select(Public)));
            Route("POST", "/virtualbike/vbike", CreateBike);
            Route("PUT", "/virtualbike/vbike", UpdateBike);
            Route("DELETE", "/virtualbike/vbike", r => { OwnBike(r, r.Int("bikeid")).Remove(); return null; });
            Route("GET", "/user/friendsinfo", Friends);
            Route("GET", "/user/yearstats", YearStats);
            Route("GET", "/user/socials/list", SocialList);
            Route("POST", "/user/socials/connect", r => ApiUrl + "socials/authorize?mode=connect&service=" + HttpUtility.UrlEncode(Service(r)));
            Route("PUT", "/user/socials/exchangetokens", r => Connect(r, (string)TakeGrant(r)["service"]));
            Route("POST", "/user/socials/connectvialogin", r =>
            {
                if (string.IsNullOrEmpty(r["username"]) || string.IsNullOrEmpty(r["password"]))
                    throw new ApiError(4012, "user name and password needed");
                return Connect(r, Service(r));
            });
            Route("POST", "/user/socials/connectemail", r =>
            {
                if (!((string)r.User["email"] ?? "").Contains("@"))
                    throw new ApiError(4011, "no email address on the account");
                return Connect(r, "Email");
            });
            Route("DELETE", "/user/socials/disconnect", r =>
            {
                JObject c = State.Of("socialconnections", r.UserId).FirstOrDefault(x => (string)x["name"] == Service(r));
                if (c == null)
                    throw new ApiError(404, "not connected", 404);
                c.Remove();
                return null;
            });
            Route("POST", "/user/subscription/trialperiod", r => TrialDays(r.Need("token")), false);
            Route("POST", "/user/subscription/voucher", Voucher);
            Route("GET", "/brarelio/licence", r => new JArray(State.Of("licences", r.UserId).Select(l => new JObject { ["product"] = l["product"] })));
            Route("POST", "/brarelio/licence", r => new JObject { ["code"] = "keyInvalid", ["message"] = "licence key " + r.Need("key") + " not accepted for " + r.Need("product") });
        }

        /// <summary>Test call: makes a voucher worth days of trial; it works once.</summary>
        public void RegisterVoucher(string voucher, int days)
        {
            lock (sync)
            {
                State.Table("vouchers").Add(new JObject { ["voucher"] = voucher, ["days"] = days, ["used"] = false });
                State.Save();
            }
        }

        /// <summary>Test call: makes two accounts friends.</summary>
        public void AddFriends(int userId, int friendId)
        {
            lock (sync)
            {
                State.Table("friends").Add(new JObject { ["userid"] = userId, ["friendid"] = friendId });
                State.Table("friends").Add(new JObject { ["userid"] = friendId, ["friendid"] = userId });
                State.Save();
            }
        }

        private static JObject Public(JObject row)
        {
            var copy = (JObject)row.DeepClone();
            copy.Remove("userid");
            return copy;
        }

        /// <summary>The account's zones of zonetypeid (watt or heart); seeded from "zonedefaults" on first ask.</summary>
        private object Zones(CloudRequest r)
        {
            string type = r.Need("zonetypeid");
            JObject row = State.Of("zones", r.UserId).FirstOrDefault(z => (string)z["zonetypeid"] == type);
            if (row == null)
            {
                JObject defaults = State.Find("zonedefaults", "zonetypeid", type);
                if (defaults == null)
                    throw new ApiError(4000, "unknown zone type " + type);
                row = new JObject { ["userid"] = r.UserId, ["zonetypeid"] = type, ["zones"] = defaults["zones"].DeepClone() };
                State.Table("zones").Add(row);
            }
            return row["zones"];
        }

        private JObject OwnBike(CloudRequest r, int bikeId)
        {
            JObject bike = State.Of("bikes", r.UserId).FirstOrDefault(b => (int)b["bikeid"] == bikeId);
            if (bike == null)
                throw new ApiError(404, "no bike " + bikeId, 404);
            return bike;
        }

        private static void FillBike(JObject bike, JObject data)
        {
            foreach (var p in data.Properties().Where(p => p.Name != "bikeid" && p.Name != "userid" && p.Name != "lastupdate"))
                bike[p.Name] = p.Value;
        }

        private object CreateBike(CloudRequest r)
        {
            var bike = new JObject { ["bikeid"] = State.NextId("bikes", "bikeid"), ["userid"] = r.UserId, ["lastupdate"] = State.Stamp() };
            FillBike(bike, (JObject)r.Json("data"));
            State.Table("bikes").Add(bike);
            return new JObject { ["bikeid"] = bike["bikeid"], ["lastupdate"] = bike["lastupdate"] };
        }

        private object UpdateBike(CloudRequest r)
        {
            var data = (JObject)r.Json("data");
            JObject bike = OwnBike(r, (int?)data["bikeid"] ?? 0);
            FillBike(bike, data);
            bike["lastupdate"] = State.Stamp((long)bike["lastupdate"]);
            return bike["lastupdate"];
        }

        private object Friends(CloudRequest r)
        {
            return new JArray(State.Of("friends", r.UserId).Select(f => State.Find("accounts", "userid", (int)f["friendid"])).Where(a => a != null)
                .Select(a => new JObject
                {
                    ["userid"] = a["userid"],
                    ["username"] = a["username"],
                    ["countrycode"] = a["countryid"],
                    ["avatar"] = a["avatar"],
                    ["careerlevel"] = new JObject { ["name"] = a["careerlevel"]?["name"] }
                }));
        }

        /// <summary>
        /// This year's totals of the account: its activities of this year (columns distance, work,
        /// ascent where present) plus a row of table "yearstats" (userid, year, work, distance, ascent).
        /// </summary>
        private object YearStats(CloudRequest r)
        {
            int year = DateTime.UtcNow.Year;
            JObject row = State.Of("yearstats", r.UserId).FirstOrDefault(y => (int?)y["year"] == year);
            JObject[] activities = State.Of("activities", r.UserId).Where(a => ((string)a["starttime"] ?? "").StartsWith(year + "-")).ToArray();
            Func<string, double> total = key => activities.Sum(a => (double?)a[key] ?? 0) + ((double?)row?[key] ?? 0);
            return new JObject { ["work"] = total("work"), ["distance"] = total("distance"), ["ascent"] = total("ascent") };
        }

        private string Service(CloudRequest r)
        {
            string service = r.Need("service");
            if (State.Find("socialservices", "name", service) == null)
                throw new ApiError(4000, "unknown service " + service);
            return service;
        }

        private object SocialList(CloudRequest r)
        {
            JObject[] connected = State.Of("socialconnections", r.UserId);
            return new JArray(State.Table("socialservices").OfType<JObject>().Select(s => new JObject
            {
                ["name"] = s["name"],
                ["connected"] = connected.Any(c => (string)c["name"] == (string)s["name"]),
                ["state"] = "ok"
            }));
        }

        private object Connect(CloudRequest r, string service)
        {
            if (!State.Of("socialconnections", r.UserId).Any(c => (string)c["name"] == service))
                State.Table("socialconnections").Add(new JObject { ["userid"] = r.UserId, ["name"] = service });
            return null;
        }

        /// <summary>Trial days left on a device: 0 unless a voucher was applied on it (days less the days since).</summary>
        private int TrialDays(string token)
        {
            JObject trial = State.Find("trials", "token", token);
            if (trial == null)
                return 0;
            double elapsed = (DateTime.UtcNow - (DateTime)trial["since"]).TotalDays;
            return Math.Max(0, (int)trial["days"] - (int)Math.Floor(elapsed));
        }

        private object Voucher(CloudRequest r)
        {
            JObject voucher = State.Find("vouchers", "voucher", r.Need("voucher"));
            if (voucher == null)
                throw new ApiError(4050, "unknown voucher");
            if ((bool)voucher["used"])
                throw new ApiError(5007, "voucher already used");
            voucher["used"] = true;
            string token = r.Need("token");
            State.Find("trials", "token", token)?.Remove();
            State.Table("trials").Add(new JObject { ["token"] = token, ["days"] = voucher["days"], ["since"] = DateTime.UtcNow });
            return voucher["days"];
        }
    }
}
