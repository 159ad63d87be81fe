// Stand-in of the remote API (not the product's server): workout categories, find, detail, favourites,
// rename, passes, import of ERG/MRC files, and the TrainingPeaks workouts of the day.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public partial class CloudServer
    {
        /// <summary>Categories of the stand-in: 1 popular, 2 the user's own, 3 favourites, 11 TrainingPeaks imports.</summary>
        private void AreaWorkouts()
        {
            Route("GET", "/interval/categories", r => State.Table("workoutcategories"));
            Route("GET", "/interval/list", WorkoutList);
            Route("GET", "/interval/detail", r => WorkoutView(NeedWorkout(r), r.UserId));
            Route("POST", "/interval/favourite", r => SetWorkoutFavourite(r, true));
            Route("DELETE", "/interval/favourite", r => SetWorkoutFavourite(r, false));
            Route("PUT", "/interval/name", RenameWorkout);
            Route("POST", "/interval/import", ImportWorkout);
            Route("GET", "/interval/passes", r => new JArray(State.Table("workoutpasses").OfType<JObject>()
                .Where(p => (int)p["intervalid"] == (int)NeedWorkout(r)["id"]).OrderByDescending(p => (string)p["date"]).Take(r.Int("limit", 100))));
            Route("GET", "/user/interval/tpwodlist", r => new JArray(TpWods(r).Select(w => new JObject { ["id"] = w["id"], ["completed"] = w["completed"], ["ftp_tp"] = w["ftp_tp"], ["interval"] = w["interval"] })));
            Route("GET", "/user/interval/tpwodimport", ImportTpWod);
        }

        private JObject NeedWorkout(CloudRequest r)
        {
            JObject w = State.Find("workouts", "id", r.Int("intervalid", -1));
            if (w == null || ((int)w["intervalsharingid"] == 4 && (int?)w["userid"] != r.UserId))
                throw new ApiError(4041, "unknown workout", 404);
            return w;
        }

        private bool IsFavouriteWorkout(int id, int userId)
        {
            return State.Of("workoutfavourites", userId).Any(f => (int)f["intervalid"] == id);
        }

        /// <summary>A workout row as one user sees it (favourite flag; internal columns removed).</summary>
        private JObject WorkoutView(JObject w, int userId)
        {
            var o = (JObject)w.DeepClone();
            foreach (string key in new[] { "categories", "source", "importhash" })
                o.Remove(key);
            o["isfavourite"] = IsFavouriteWorkout((int)w["id"], userId);
            return o;
        }

        private static bool InCategory(JObject w, int category, int userId, Func<int, bool> favourite)
        {
            bool own = (int?)w["userid"] == userId;
            switch (category)
            {
                case 1: return (int)w["intervalsharingid"] == 1;
                case 2: return own && (string)w["source"] != "tp";
                case 3: return favourite((int)w["id"]);
                case 11: return own && (string)w["source"] == "tp";
                default: return (w["categories"] as JArray)?.Any(c => (int)c == category) ?? false;
            }
        }

        private object WorkoutList(CloudRequest r)
        {
            var ci = CultureInfo.InvariantCulture;
            Func<string, double?> num = k => r[k] == null ? (double?)null : double.Parse(r[k], ci);
            int category = r.Int("category");
            var rows = State.Table("workouts").OfType<JObject>().Where(w =>
                ((int)w["intervalsharingid"] != 4 || (int?)w["userid"] == r.UserId)
                && (category <= 0 || InCategory(w, category, r.UserId, id => IsFavouriteWorkout(id, r.UserId)))
                && (r["name"] == null || ((string)w["name"]).IndexOf(r["name"], StringComparison.OrdinalIgnoreCase) >= 0)
                && (r["intervaltypeid"] == null || (int)w["intervaltypeid"] == r.Int("intervaltypeid"))
                && InRange((double)w["duration"], num("durationfrom"), num("durationto") == 0 ? null : num("durationto"))
                && InRange((double?)w["tss"] ?? 0, num("tssfrom"), num("tssto") == 0 ? null : num("tssto"))
                && (r["owner"] == null || string.Equals((string)w["username"], r["owner"], StringComparison.OrdinalIgnoreCase))
                && (r["video"] != "1" || !string.IsNullOrEmpty((string)w["videourl"]))
                && (r["rating"] == null || ((int?)w["rating"] ?? 0) >= r.Int("rating"))
                && (r["videopartner"] == null || string.Equals((string)w["videobrand"], r["videopartner"], StringComparison.OrdinalIgnoreCase))
                && (r["certification"] == null || CertificationLevel((string)w["certification"]) >= CertificationLevel(r["certification"]))
                && (r["premium"] != "1" || (string)w["certification"] == "premium"));
            if (category == 1)
                rows = rows.OrderByDescending(w => (int?)w["rating"] ?? 0);
            return new JArray(rows.Take(100).Select(w => WorkoutView(w, r.UserId)));
        }

        private object SetWorkoutFavourite(CloudRequest r, bool add)
        {
            int id = (int)NeedWorkout(r)["id"];
            JObject row = State.Of("workoutfavourites", r.UserId).FirstOrDefault(f => (int)f["intervalid"] == id);
            if (add && row == null)
                State.Table("workoutfavourites").Add(new JObject { ["userid"] = r.UserId, ["intervalid"] = id });
            if (!add && row != null)
                row.Remove();
            return true;
        }

        private object RenameWorkout(CloudRequest r)
        {
            JObject w = NeedWorkout(r);
            if ((int?)w["userid"] != r.UserId)
                throw new ApiError(4030, "not your workout", 403);
            w["name"] = r.Need("name");
            w["lastupdate"] = State.Stamp((long)w["lastupdate"]);
            return null;
        }

        /// <summary>
        /// Imports an ERG (watts) or MRC (percent of FTP) file: its [COURSE DATA] minute/value
        /// points become segments (a ramp gives its mean). The same file imported again by the same
        /// user gives the stored workout with isnew false.
        /// </summary>
        private object ImportWorkout(CloudRequest r)
        {
            string fileName = r.Need("filename"), content = r.Need("file");
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            if (ext != ".erg" && ext != ".mrc")
                throw new ApiError(4070, "unsupported workout file " + ext);
            string hash = Hash(content);
            JObject known = State.Of("workouts", r.UserId).FirstOrDefault(w => (string)w["importhash"] == hash);
            if (known != null)
                return new JObject { ["interval"] = WorkoutView(known, r.UserId), ["isnew"] = false };
            var points = new List<double[]>();
            bool inData = false;
            string name = Path.GetFileNameWithoutExtension(fileName);
            foreach (string raw in content.Split('\n'))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                    inData = line.Equals("[COURSE DATA]", StringComparison.OrdinalIgnoreCase);
                else if (!inData && line.StartsWith("DESCRIPTION", StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                    name = line.Substring(line.IndexOf('=') + 1).Trim();
                else if (inData && line.Length > 0)
                {
                    string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length < 2 || !double.TryParse(f[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double t)
                        || !double.TryParse(f[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                        throw new ApiError(4071, "invalid course data: " + line);
                    points.Add(new[] { t, v });
                }
            }
            var segments = new JArray();
            for (int i = 1; i < points.Count; i++)
                if (points[i][0] > points[i - 1][0])
                    segments.Add(new JObject { ["order"] = segments.Count, ["id"] = segments.Count + 1, ["value"] = (points[i][1] + points[i - 1][1]) / 2,
                        ["duration"] = Math.Round((points[i][0] - points[i - 1][0]) * 60), ["value2"] = 0, ["text"] = null, ["mediatime"] = 0 });
            if (segments.Count == 0)
                throw new ApiError(4071, "no course data");
            JObject workout = NewWorkout(r, name, ext == ".erg" ? 0 : 2, segments);
            workout["importhash"] = hash;
            return new JObject { ["interval"] = WorkoutView(workout, r.UserId), ["isnew"] = true };
        }

        private JObject NewWorkout(CloudRequest r, string name, int type, JArray segments)
        {
            var w = new JObject
            {
                ["id"] = State.NextId("workouts", "id"), ["lastupdate"] = State.Stamp(), ["userid"] = r.UserId, ["username"] = r.User["username"],
                ["intervaltypeid"] = type, ["intervalqualityid"] = 1, ["intervalsharingid"] = 4, ["name"] = name, ["description"] = null,
                ["rating"] = 0, ["ratingscount"] = 0, ["duration"] = segments.Sum(s => (double)s["duration"]), ["tss"] = 0,
                ["certification"] = "new", ["segments"] = segments, ["instructions"] = new JArray()
            };
            State.Table("workouts").Add(w);
            return w;
        }

        /// <summary>The TrainingPeaks workouts of the user; error 5010 when TrainingPeaks is not connected.</summary>
        private IEnumerable<JObject> TpWods(CloudRequest r)
        {
            if (!State.Of("socialconnections", r.UserId).Any(c => (string)c["name"] == "TrainingPeaks"))
                throw new ApiError(5010, "TrainingPeaks not connected", 403);
            return State.Of("tpwods", r.UserId);
        }

        private object ImportTpWod(CloudRequest r)
        {
            long id = long.Parse(r.Need("wodid"), CultureInfo.InvariantCulture);
            JObject wod = TpWods(r).FirstOrDefault(x => (long)x["id"] == id);
            if (wod == null)
                throw new ApiError(4042, "unknown TrainingPeaks workout", 404);
            JObject plan = (JObject)wod["interval"];
            JObject w = State.Of("workouts", r.UserId).FirstOrDefault(x => (long?)x["tpwodid"] == id);
            if (w == null)
            {
                w = NewWorkout(r, (string)plan["name"], (int)plan["intervaltypeid"], (JArray)plan["segments"].DeepClone());
                w["source"] = "tp";
                w["tpwodid"] = id;
            }
            return new JObject { ["interval"] = WorkoutView(w, r.UserId) };
        }
    }
}
