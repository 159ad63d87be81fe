// Stand-in of the remote API (not the product's server): challenges, notifications, the dashboard and
// online races. Progress in challenges and career tasks is counted from the account's activities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public partial class CloudServer
    {
        private readonly DateTime started = DateTime.Now;
        /// <summary>The kind of ride each career task type counts (by the client's dravivioUserCareerTaskType).</summary>
        private static readonly string[] CareerRides = { null, "ftptest", "route", "workout", null, "onlinerace", null, null, "onlinerace" };

        private void AreaSocial()
        {
            Route("GET", "/challenges/list", r => new JArray(State.Table("challenges").OfType<JObject>().Select(c => ChallengeInfo(c, r.UserId))));
            Route("GET", "/challenges/detail", ChallengeDetail);
            Route("POST", "/challenges/register", r =>
            {
                JObject c = Challenge(r.Int("challengeid"));
                if (ChallengeStatus(c) == "finished")
                    throw new ApiError(4070, "challenge is over");
                if (!Signed(c, r.UserId))
                    State.Table("challengeregistrations").Add(new JObject { ["userid"] = r.UserId, ["challengeid"] = c["id"] });
                return null;
            });
            Route("POST", "/challenges/invitation", r =>
            {
                JObject c = Challenge(r.Int("challengeid"));
                int to = r.Int("toid");
                if (!FriendIds(r.UserId).Contains(to))
                    throw new ApiError(4071, "user " + to + " is not a friend");
                State.Table("challengeinvitations").Add(new JObject { ["userid"] = r.UserId, ["toid"] = to, ["challengeid"] = c["id"] });
                return null;
            });
            Route("GET", "/user/notifications/pending", r => new JArray(Notifications(r.UserId)));
            Route("PUT", "/user/notifications/markasread", r =>
            {
                int id = r.Int("notificationid"), type = r.Int("typeid");
                if (!Notifications(r.UserId).Any(n => (int)n["notificationid"] == id && (int)n["typeid"] == type))
                    throw new ApiError(404, "no notification " + id, 404);
                State.Table("notificationreads").Add(new JObject { ["userid"] = r.UserId, ["notificationid"] = id, ["typeid"] = type });
                return null;
            });
            Route("GET", "/user/dashboard", Dashboard);
            Route("GET", "/ride/race", r => new JArray(State.Table("races").OfType<JObject>()
                .Where(x => r.Int("raceId") <= 0 ? RaceStatus(x) != "closed" : (int)x["id"] == r.Int("raceId")).Select(RaceJson)));
            Route("POST", "/ride/raceparticipation", RegisterToRace);
            Route("DELETE", "/ride/raceparticipation", r =>
            {
                JObject race = Race(r.Int("id"));
                JObject rider = race["riders"].OfType<JObject>().FirstOrDefault(x => (int)x["gid"] == r.UserId);
                if (rider == null)
                    throw new ApiError(404, "not registered", 404);
                if (RaceStatus(race) != "entering")
                    throw new ApiError(4062, "registration closed");
                rider.Remove();
                return null;
            });
            Route("PUT", "/ride/racedata", RaceData);
            // seeded races start "startsin" minutes after the server's start
            foreach (JObject race in State.Table("races").OfType<JObject>().Where(x => x["startsin"] != null))
            {
                race["starttime"] = Date(started.AddMinutes((double)race["startsin"]));
                race.Remove("startsin");
            }
        }

        /// <summary>Test call: adds an online race on a route starting in the given time; returns its id.</summary>
        public int AddRace(int routeId, TimeSpan startsIn, string password = null, int maxUsers = 10)
        {
            lock (sync)
            {
                int id = State.NextId("races", "id");
                State.Table("races").Add(new JObject
                {
                    ["id"] = id, ["name"] = "Race " + id, ["ownerusername"] = "demo", ["owneravatar"] = null, ["trackid"] = routeId,
                    ["starttime"] = DateTime.Now.Add(startsIn).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    ["maxuserscount"] = maxUsers, ["devicefilter"] = 3, ["registrationendlimit"] = 0, ["password"] = password, ["riders"] = new JArray(),
                });
                State.Save();
                return id;
            }
        }

        private static string Date(DateTime d)
        {
            return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static DateTime ParseDate(JToken t)
        {
            return DateTime.Parse((string)t, CultureInfo.InvariantCulture);
        }

        private int[] FriendIds(int userId)
        {
            return State.Of("friends", userId).Select(f => (int)f["friendid"]).ToArray();
        }

        // ---- challenges

        private JObject Challenge(int id)
        {
            JObject c = State.Find("challenges", "id", id);
            if (c == null)
                throw new ApiError(404, "no challenge " + id, 404);
            return c;
        }

        private static string ChallengeStatus(JObject c)
        {
            DateTime now = DateTime.Now;
            return now < ParseDate(c["datefrom"]) ? "planned" : now > ParseDate(c["dateto"]) ? "finished" : "actual";
        }

        private bool Signed(JObject c, int userId)
        {
            return State.Of("challengeregistrations", userId).Any(x => (int)x["challengeid"] == (int)c["id"]);
        }

        /// <summary>The user's progress on a segment: activities ridden while the challenge runs, once signed up.</summary>
        private JObject SegmentProgress(JObject c, JObject seg, int userId)
        {
            var rides = Signed(c, userId)
                ? State.Of("activities", userId).Where(a => ParseDate(a["starttime"]) >= ParseDate(c["datefrom"]) && ParseDate(a["starttime"]) <= ParseDate(c["dateto"])).ToArray()
                : new JObject[0];
            int type = (int)seg["segmenttypeid"];
            if (type == 4)
                rides = rides.Where(a => (int)a["virtualrouteid"] == (int)seg["routeid"]).ToArray();
            int distance = (int)rides.Sum(a => (double)a["distance"]);
            int time = (int)rides.Sum(a => (double)a["duration"]);
            // attribute goals count work in kJ
            int value = type == 1 ? time : type == 2 ? (int)rides.Sum(a => Series(a, POWER).Sum() / 1000.0) : distance;
            return new JObject { ["segmentid"] = seg["segmentid"], ["time"] = time, ["distance"] = type == 4 && rides.Length > 0 ? (int)seg["targetvalue"] : distance, ["value"] = value };
        }

        private JObject ChallengeInfo(JObject c, int userId)
        {
            var info = new JObject();
            foreach (string key in new[] { "id", "title", "descshort", "description", "challengerules", "url", "logo", "datefrom", "dateto", "typeid" })
                info[key] = c[key];
            info["status"] = ChallengeStatus(c);
            info["closed"] = (bool?)c["closed"] ?? false;
            info["issigned"] = Signed(c, userId);
            info["racerscount"] = State.Table("challengeregistrations").OfType<JObject>().Count(x => (int)x["challengeid"] == (int)c["id"]);
            var segments = new JArray();
            bool completed = true;
            foreach (JObject seg in c["segments"].OfType<JObject>())
            {
                JObject p = SegmentProgress(c, seg, userId);
                var s = (JObject)seg.DeepClone();
                s["mydistance"] = p["distance"];
                s["mytime"] = p["time"];
                s["myvalue"] = p["value"];
                int done = (int)seg["segmenttypeid"] == 1 || (int)seg["segmenttypeid"] == 2 ? (int)p["value"] : (int)p["distance"];
                completed &= done >= (int)seg["targetvalue"];
                segments.Add(s);
            }
            info["segments"] = segments;
            info["iscompleted"] = completed && (bool)info["issigned"];
            info["friends"] = new JArray(FriendIds(userId));
            return info;
        }

        private object ChallengeDetail(CloudRequest r)
        {
            JObject c = Challenge(r.Int("challengeid"));
            JObject detail = ChallengeInfo(c, r.UserId);
            detail["friends"] = new JArray(FriendIds(r.UserId).Select(id => State.Find("accounts", "userid", id)).Where(a => a != null).Select(a => new JObject
            {
                ["userid"] = a["userid"], ["username"] = a["username"], ["avatar"] = a["avatar"], ["careerlevel"] = a["careerlevel"],
                ["signed"] = Signed(c, (int)a["userid"]),
                ["invited"] = State.Of("challengeinvitations", r.UserId).Any(i => (int)i["toid"] == (int)a["userid"] && (int)i["challengeid"] == (int)c["id"]),
            }));
            detail["recommendations"] = new JArray(c["segments"].OfType<JObject>().Where(s => (int?)s["routeid"] > 0).Select(s => new JObject
            {
                ["type"] = "route", ["objectid"] = s["routeid"], ["title"] = s["title"], ["countrycode"] = s["countrycode"], ["videoscreen"] = null,
                ["isfinished"] = (int)SegmentProgress(c, s, r.UserId)["distance"] >= (int)s["targetvalue"],
            }));
            // results of everyone signed up, best first: more segments done, then lower rank sum
            var results = State.Table("challengeregistrations").OfType<JObject>().Where(x => (int)x["challengeid"] == (int)c["id"])
                .Select(x => State.Find("accounts", "userid", (int)x["userid"])).Where(a => a != null).Select(a =>
                {
                    var segs = new JArray(c["segments"].OfType<JObject>().Select(s => SegmentProgress(c, s, (int)a["userid"])));
                    int done = c["segments"].OfType<JObject>().Zip(segs.OfType<JObject>(), (s, p) => ((int)s["segmenttypeid"] <= 2 ? (int)p["value"] : (int)p["distance"]) >= (int)s["targetvalue"]).Count(x => x);
                    return new JObject
                    {
                        ["userid"] = a["userid"], ["username"] = a["username"], ["gender"] = a["sex"] ?? "male", ["avatarurl"] = a["avatar"], ["countrycode"] = a["countryid"],
                        ["sum_segments"] = done, ["sum_time"] = segs.Sum(p => (int)p["time"]), ["segments"] = segs,
                    };
                }).OrderByDescending(x => (int)x["sum_segments"]).ThenBy(x => (int)x["sum_time"]).ToList();
            for (int i = 0; i < results.Count; i++)
                results[i]["sum_rank"] = i + 1;
            detail["results"] = new JArray(results);
            JObject mine = results.FirstOrDefault(x => (int)x["userid"] == r.UserId);
            detail["myresults"] = mine;
            detail["myposition"] = mine == null ? 0 : results.IndexOf(mine) + 1;
            return detail;
        }

        // ---- notifications and dashboard

        /// <summary>Active notifications of the account (rows with userid 0 are for everyone), with the read flag.</summary>
        private IEnumerable<JObject> Notifications(int userId)
        {
            DateTime now = DateTime.Now;
            return State.Table("notifications").OfType<JObject>()
                .Where(n => ((int?)n["userid"] ?? 0) == 0 || (int)n["userid"] == userId)
                .Where(n => n["activeto"] == null || ParseDate(n["activeto"]) > now)
                .Select(n =>
                {
                    var copy = (JObject)n.DeepClone();
                    copy.Remove("userid");
                    copy["isread"] = State.Of("notificationreads", userId).Any(x => (int)x["notificationid"] == (int)n["notificationid"] && (int)x["typeid"] == (int)n["typeid"]);
                    return copy;
                });
        }

        private object Dashboard(CloudRequest r)
        {
            var activities = State.Of("activities", r.UserId);
            var tasks = new JArray(State.Table("careertasks").OfType<JObject>().Select(t =>
            {
                // task types as the client numbers them: rides of a kind (FTP tests, routes, workouts, online
                // races), challenges completed (4, 9) or metres climbed (6); the stand-in keeps no points (7)
                int type = (int)t["tasktypeid"];
                int user = type == 6 ? (int)activities.Sum(a => (double?)a["ascent"] ?? 0)
                    : type == 4 || type == 9 ? State.Table("challenges").OfType<JObject>().Count(c => (bool)ChallengeInfo(c, r.UserId)["iscompleted"])
                    : activities.Count(a => CareerRides.ElementAtOrDefault(type) == SourceTypes[(int)a["activitysourcetype"]]);
                var task = (JObject)t.DeepClone();
                task["uservalue"] = user;
                task["isfinished"] = user >= (int)t["value"];
                return task;
            }));
            return new JObject
            {
                ["promo"] = new JArray(State.Table("promos").OfType<JObject>().Where(p => p["activeto"] == null || ParseDate(p["activeto"]) > DateTime.Now)),
                ["challenges"] = new JArray(State.Table("challenges").OfType<JObject>().Where(c => ChallengeStatus(c) == "actual").Select(c => ChallengeInfo(c, r.UserId))),
                ["career"] = new JObject { ["tasks"] = tasks },
                ["notifications"] = new JArray(Notifications(r.UserId).Where(n => !(bool)n["isread"] && (bool?)n["dashboard"] == true)),
            };
        }

        // ---- online races

        private JObject Race(int id)
        {
            JObject race = State.Find("races", "id", id);
            if (race == null)
                throw new ApiError(404, "no race " + id, 404);
            return race;
        }

        /// <summary>entering before the start, running up to two hours or until every rider is done, then finished.</summary>
        private static string RaceStatus(JObject race)
        {
            if ((string)race["status"] == "closed")
                return "closed";
            DateTime start = ParseDate(race["starttime"]);
            var riders = race["riders"].OfType<JObject>().ToArray();
            if (DateTime.Now < start)
                return "entering";
            if (DateTime.Now > start.AddHours(2) || (riders.Length > 0 && riders.All(x => (string)x["status"] == "finished" || (string)x["status"] == "DNF")))
                return "finished";
            return "running";
        }

        private static JObject RaceJson(JObject race)
        {
            var json = (JObject)race.DeepClone();
            json["status"] = RaceStatus(race);
            json["registrationclosed"] = RaceStatus(race) != "entering" || race["riders"].Count() >= (int)race["maxuserscount"];
            return json;
        }

        private object RegisterToRace(CloudRequest r)
        {
            JObject race = Race(r.Int("id"));
            var riders = (JArray)race["riders"];
            if (riders.OfType<JObject>().Any(x => (int)x["gid"] == r.UserId))
                return null;
            if (RaceStatus(race) != "entering")
                throw new ApiError(4062, "registration closed");
            if (riders.Count >= (int)race["maxuserscount"])
                throw new ApiError(4063, "race is full");
            JObject a = r.User;
            riders.Add(new JObject
            {
                ["racenumber"] = riders.OfType<JObject>().Select(x => (int)x["racenumber"]).DefaultIfEmpty(0).Max() + 1,
                ["gid"] = r.UserId, ["username"] = a["username"], ["avatar"] = a["avatar"], ["countrycode_standard"] = a["countryid"],
                ["careerlevel_name"] = a["careerlevel"]?["name"], ["devicename"] = null, ["status"] = "registred",
                ["ridetime"] = 0, ["power"] = 0, ["heartrate"] = 0, ["cadence"] = 0, ["speed"] = 0, ["distance"] = 0,
            });
            return null;
        }

        /// <summary>Stores the rider's live values and answers everyone's; a finished race answers 4061.</summary>
        private object RaceData(CloudRequest r)
        {
            JObject race = Race(r.Int("id"));
            string status = RaceStatus(race);
            if (status == "finished" || status == "closed")
                throw new ApiError(4061, "race finished");
            JObject rider = race["riders"].OfType<JObject>().FirstOrDefault(x => (int)x["gid"] == r.UserId);
            if (rider == null)
                throw new ApiError(4064, "not registered to the race");
            foreach (string key in new[] { "power", "heartrate", "cadence" })
                rider[key] = r.Int(key);
            foreach (string key in new[] { "speed", "distance", "ridetime" })
                rider[key] = double.Parse(r.Need(key), CultureInfo.InvariantCulture);
            rider["status"] = r.Need("status");
            return new JObject { ["riders"] = race["riders"] };
        }
    }
}
