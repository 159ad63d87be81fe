// Stand-in of the remote API (not the product's server): activities (list, detail with time series,
// import of an uploaded TrainingRecord file as an asynchronous process, delete), the route records that
// finished route rides become, and sponsorships. Seeded rides (data/activities.json) are other riders' records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public partial class CloudServer
    {
        // attribute ids of the series (as the client numbers them)
        private const int SPEED = 1, CADENCE = 2, HEARTRATE = 3, POWER = 4;
        /// <summary>
        /// Serves the activity endpoints from the shared State tables. Listing and detail build a
        /// summary from each stored activity's series on every request: min, max and average
        /// aggregates, normalized power, IF and TSS, and, for detail, peak powers, surge counts and
        /// zone counts. Import parses an uploaded TrainingRecord XML into a stored activity, adds a
        /// route record when a route ride has a race time, and stores a process row whose id is
        /// returned; the client then asks /async/state with that id. Ftp falls back to 200 W when
        /// the account has none.
        /// </summary>
        private static readonly string[] SourceTypes = { "", "freeride", "route", "workout", "ftptest", "onlinerace", "outdoor" };
        /// <summary>
        /// Window lengths in seconds for the peak power figures; PeakNames must keep the same order
        /// and length, since ActivityDetail pairs the two arrays by index.
        /// </summary>
        private static readonly int[] PeakSeconds = { 5, 30, 60, 300, 1200, 1800, 3600 };
        private static readonly string[] PeakNames = { "5 second PP", "30 second PP", "1 minute PP", "5 minute PP", "20 minute PP", "30 minute PP", "60 minute PP" };

        private void AreaActivities()
        {
            // Newest first by comparing starttime strings, which sort in time order for imported
            // rides because ReadTrainingRecord writes them as yyyy-MM-dd HH:mm:ss.
            Route("GET", "/user/workout/list", r => new JArray(State.Of("activities", r.UserId)
                .OrderByDescending(a => (string)a["starttime"]).Select(a => ActivitySummary(a, r.User))));
            Route("GET", "/workout/detail", ActivityDetail);
            // Uses OwnActivity without records, so only an activity of the caller's own can be
            // removed; Remove takes the token out of its table, and the reply has no body.
            Route("DELETE", "/workout/detail", r => { OwnActivity(r).Remove(); return null; });
            Route("POST", "/workout/import", ImportActivity);
            Route("GET", "/async/state", AsyncState);
            Route("GET", "/workout/sponsorship", Sponsorship);
        }

        /// <summary>The account's activity; with records, also a route record's ride (any rider replays it as a partner).</summary>
        private JObject OwnActivity(CloudRequest r, bool records = false)
        {
            int id = r.Int("workoutid");
            // The caller's activities are searched first; only when records is set and a route
            // record names this workoutid does the lookup fall back to any account's activity with
            // that id.
            JObject a = State.Of("activities", r.UserId).FirstOrDefault(x => (int)x["workoutid"] == id)
                ?? (records && State.Find("routerecords", "workoutid", id) != null ? State.Find("activities", "workoutid", id) : null);
            if (a == null)
                throw new ApiError(404, "no workout " + r["workoutid"], 404);
            return a;
        }

        /// <summary>
        /// Gives an empty array, not null, when no series has this attribute, so callers can take
        /// lengths, sums and averages without checks.
        /// </summary>
        private static float[] Series(JObject activity, int attribute)
        {
            var s = activity["series"].OfType<JObject>().FirstOrDefault(x => (int)x["atributeid"] == attribute);
            return s == null ? new float[0] : s["data"].Select(v => (float)v).ToArray();
        }

        /// <summary>
        /// One entry per series with an attribute id of 1 to 4, empty series skipped; values are
        /// scaled, then rounded, e.g. speeds averaging 8.5 m/s give avg 31 (30.6).
        /// </summary>
        private static JArray Aggregates(JObject activity)
        {
            var list = new JArray();
            foreach (var s in activity["series"].OfType<JObject>().Where(x => (int)x["atributeid"] <= POWER))
            {
                float[] v = s["data"].Select(x => (float)x).ToArray();
                if (v.Length == 0)
                    continue;
                // speed is kept in m/s and given in km/h
                float f = (int)s["atributeid"] == SPEED ? 3.6f : 1f;
                list.Add(new JObject { ["aggregateid"] = s["atributeid"], ["min"] = (int)Math.Round(v.Min() * f), ["max"] = (int)Math.Round(v.Max() * f), ["avg"] = (int)Math.Round(v.Average() * f) });
            }
            return list;
        }

        private static double Ftp(JObject account)
        {
            return (double?)account["ftp"] ?? 200;
        }

        /// <summary>Normalized power (30 s rolling mean, fourth-power mean), IF and TSS of the power series.</summary>
        private static JArray Totals(JObject activity, JObject account)
        {
            float[] p = Series(activity, POWER);
            double np = 0;
            // With at least 30 samples every 30-sample window is averaged, and NP is the fourth
            // root of the mean fourth power of those averages; fewer samples use the plain mean,
            // and none leave 0.
            if (p.Length >= 30)
            {
                var rolling = Enumerable.Range(0, p.Length - 29).Select(i => p.Skip(i).Take(30).Average());
                np = Math.Pow(rolling.Average(x => Math.Pow(x, 4)), 0.25);
            }
            else if (p.Length > 0)
                np = p.Average();
            // Example: 3600 s at NP 250 with FTP 250 gives IF 1.0 and TSS
            // 3600·250·1.0/(250·3600)·100 = 100.
            double ftp = Ftp(account), seconds = (double)activity["duration"];
            double intensity = np / ftp;
            double tss = seconds * np * intensity / (ftp * 3600) * 100;
            // In order: the power sum divided by 1000, NP, the number of samples at or below zero,
            // their share in percent (3 of 60 gives 5.0), TSS and IF.
            return new JArray
            {
                new JObject { ["totalid"] = 52, ["value"] = (int)Math.Round(p.Sum() / 1000.0) },
                new JObject { ["totalid"] = 53, ["value"] = Math.Round(np, 1) },
                new JObject { ["totalid"] = 54, ["value"] = p.Count(x => x <= 0) },
                new JObject { ["totalid"] = 55, ["value"] = p.Length == 0 ? 0 : Math.Round(100.0 * p.Count(x => x <= 0) / p.Length, 1) },
                new JObject { ["totalid"] = 56, ["value"] = Math.Round(tss, 1) },
                new JObject { ["totalid"] = 57, ["value"] = Math.Round(intensity, 3) },
            };
        }

        /// <summary>
        /// The IF and TSS inside use the ftp of the account passed, so one activity shows different
        /// totals to different accounts.
        /// </summary>
        private JObject ActivitySummary(JObject a, JObject account)
        {
            var summary = new JObject();
            foreach (string key in new[] { "workoutid", "userid", "title", "starttime", "duration", "distance", "activitysourcetype", "sportid", "virtualrouteid", "intervalid", "onlineraceid", "devicetype" })
                summary[key] = a[key];
            summary["aggregates"] = Aggregates(a);
            summary["totals"] = Totals(a, account);
            return summary;
        }

        private object ActivityDetail(CloudRequest r)
        {
            JObject a = OwnActivity(r, true);
            JObject account = r.User;
            // Records are allowed, so another rider's route-record ride opens too, but weight,
            // ftp, zones, IF and TSS all come from the caller's account.
            JObject detail = ActivitySummary(a, account);
            detail["currentweight"] = account["weight"];
            detail["currentftp"] = account["ftp"];
            detail["laps"] = new JArray(a["laps"].OfType<JObject>().Select(l =>
            {
                // Laps are deep-cloned so that setting an empty aggregates array does not write
                // into the stored activity.
                var lap = (JObject)l.DeepClone();
                lap["aggregates"] = new JArray();
                return lap;
            }));
            float[] power = Series(a, POWER);
            // Each entry is a one-key object named from PeakNames, holding the best window average
            // as a whole-watt string such as "312 W"; a ride shorter than the window gives "0 W".
            detail["peakPower"] = new JArray(PeakSeconds.Select((s, i) => new JObject { [PeakNames[i]] = ((int)Math.Round(Peak(power, s))).ToString(CultureInfo.InvariantCulture) + " W" }));
            double ftp = Ftp(account);
            // Bands are [1.2, 1.5), [1.5, 2.0) and [2.0, 3.0) times ftp, and 3.0 times ftp upward
            // with no upper bound; with ftp 200 the first counts runs between 240 and 300 W.
            detail["surge"] = new JArray(new[] { 1.2, 1.5, 2.0, 3.0 }.Select((k, i) => new JObject { ["surge" + (i + 1)] = Surges(power, k * ftp, i < 3 ? new[] { 1.5, 2.0, 3.0 }[i] * ftp : double.MaxValue) }));
            var zones = new JArray();
            foreach (var z in new[] { Tuple.Create("watt", POWER), Tuple.Create("heart", HEARTRATE) })
            {
                float[] v = Series(a, z.Item2);
                if (v.Length == 0)
                    continue;
                int[] thresholds = ZoneThresholds(r.UserId, z.Item1);
                var times = new int[thresholds.Length];
                foreach (float x in v)
                {
                    // A sample counts in the first zone whose threshold is not below it, and the
                    // last zone takes all above the one before: with 100, 150, 200, 250, 300, a
                    // value of 180 lands at index 2 and 320 at index 4.
                    int k = 0;
                    while (k < thresholds.Length - 1 && thresholds[k] < x)
                        k++;
                    times[k]++;
                }
                zones.Add(new JObject { ["zoneid"] = z.Item1, ["profiles"] = new JArray(times.Select(t => new JObject { ["time"] = t })) });
            }
            detail["zones"] = zones;
            // Only sent when includetimeseries is exactly "1": each series is spread to one value
            // a second, speed becomes km/h rounded to two places, the reported interval is capped
            // at 1000 ms, and the compact JSON is gzipped and base64-encoded.
            if (r["includetimeseries"] == "1")
            {
                string json = new JArray(a["series"].OfType<JObject>().Select(s => new JObject
                {
                    ["meta"] = new JObject { ["atributeid"] = s["atributeid"], ["interval"] = Math.Min(1000, (int)s["interval"]) },
                    ["data"] = new JArray(PerSecond(s).Select(x => (int)s["atributeid"] == SPEED ? Math.Round(x * 3.6, 2) : x)),
                })).ToString(Formatting.None);
                detail["timeseries"] = Gzip(json);
            }
            return detail;
        }

        /// <summary>
        /// A series as the client replays it, one sample a second: a coarser one (the seeded rides keep a
        /// sample a minute) is drawn in straight lines between its samples.
        /// </summary>
        private static IEnumerable<double> PerSecond(JObject series)
        {
            // Series at one sample a second or finer, or with fewer than two samples, are returned
            // as stored.
            double[] v = series["data"].Select(x => (double)x).ToArray();
            double step = (int)series["interval"] / 1000.0;
            if (step <= 1 || v.Length < 2)
                return v;
            // Example: interval 60000 with values 100 and 160 gives step 60 and 61 outputs, t = 30
            // being 130; at t = 60 the Min keeps i at 0, so p − i is 1 and the value is 160.
            return Enumerable.Range(0, (int)((v.Length - 1) * step) + 1).Select(t =>
            {
                double p = t / step;
                int i = Math.Min((int)p, v.Length - 2);
                return v[i] + (v[i + 1] - v[i]) * (p - i);
            });
        }

        private int[] ZoneThresholds(int userId, string type)
        {
            // The caller's zones of this type win over the zonedefaults row; own zones with fewer
            // than five thresholds go straight to the fixed 100 to 300 set, not to the defaults.
            JToken zones = State.Of("zones", userId).FirstOrDefault(z => (string)z["zonetypeid"] == type)?["zones"]
                ?? State.Find("zonedefaults", "zonetypeid", type)?["zones"];
            int[] t = zones == null ? new int[0] : zones.Select(z => (int)z["thresholdvalue"]).ToArray();
            return t.Length >= 5 ? t : new[] { 100, 150, 200, 250, 300 };
        }

        private static double Peak(float[] values, int seconds)
        {
            if (values.Length < seconds)
                return 0;
            // Slides the window by adding the entering sample and removing the leaving one;
            // example, 5 s over 100, 200, 300, 400, 500, 600 gives sums 1500 and 2000, so 400.
            double sum = values.Take(seconds).Sum(), best = sum;
            for (int i = seconds; i < values.Length; i++)
            {
                sum += values[i] - values[i - seconds];
                best = Math.Max(best, sum);
            }
            return best / seconds;
        }

        /// <summary>Runs of at least 3 s with the value in [from, to).</summary>
        private static int Surges(float[] values, double from, double to)
        {
            int count = 0, run = 0;
            // The float.MinValue sentinel closes a run still open at the end; with [240, 300), the
            // values 250, 260, 270, 200, 250, 250 count 1, as the final run of two is too short.
            foreach (float v in values.Concat(new[] { float.MinValue }))
            {
                if (v >= from && v < to)
                    run++;
                else
                {
                    if (run >= 3)
                        count++;
                    run = 0;
                }
            }
            return count;
        }

        private static string Gzip(string text)
        {
            using (var ms = new MemoryStream())
            {
                // leaveOpen is true so that disposing the GZipStream writes the gzip trailer while
                // the MemoryStream stays readable for ToArray.
                using (var gz = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    byte[] b = Encoding.UTF8.GetBytes(text);
                    gz.Write(b, 0, b.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        private static string Gunzip(string base64)
        {
            using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress))
            using (var reader = new StreamReader(gz, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Takes the base64 gzip TrainingRecord XML and answers a process id; the process reads the
        /// file and, when it is valid, stores the activity (seen through /async/state).
        /// </summary>
        private object ImportActivity(CloudRequest r)
        {
            // This check throws before any process exists; every failure inside the try below is
            // caught and stored as a Failed process instead, so the request still answers with an
            // id.
            if (r.Need("ftype") != "native")
                throw new ApiError(4000, "unsupported file type " + r["ftype"]);
            string processId = Guid.NewGuid().ToString("N");
            var process = new JObject { ["id"] = processId, ["userid"] = r.UserId };
            try
            {
                // compressed=1 marks the file as base64 gzip; otherwise it is taken as the XML
                // text itself.
                string xml = r["compressed"] == "1" ? Gunzip(r.Need("file")) : r.Need("file");
                JObject activity = ReadTrainingRecord(XDocument.Parse(xml).Root, r.UserId);
                activity["pedal_data"] = r["pedal_data"];
                activity["statisticdata"] = r["statisticdata"];
                State.Table("activities").Add(activity);
                // a route ride that reached the finish (it has a race time) becomes one of the route's records
                if ((int)activity["virtualrouteid"] > 0 && (double)activity["racetime"] > 0)
                    State.Table("routerecords").Add(RouteRecord(activity, r.User));
                process["state"] = "Succeeded";
                process["result"] = new JObject { ["workoutid"] = activity["workoutid"] };
            }
            catch (Exception e)
            {
                process["state"] = "Failed";
                process["stateDetail"] = "file not imported: " + e.Message;
            }
            State.Table("processes").Add(process);
            // The reply is the bare process id; the outcome is read later through AsyncState.
            return processId;
        }

        /// <summary>
        /// Each child of samples becomes one series: the attribute gives its id, interval defaults
        /// to 1000 ms, values are space-separated invariant-culture floats, and NaN or infinity
        /// become 0.
        /// </summary>
        private JObject ReadTrainingRecord(XElement root, int userId)
        {
            Func<string, string> el = n => root.Element(n)?.Value;
            var series = new JArray();
            foreach (XElement s in root.Element("samples")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                float[] values = s.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                series.Add(new JObject
                {
                    ["atributeid"] = int.Parse((string)s.Attribute("attribute"), CultureInfo.InvariantCulture),
                    ["interval"] = int.Parse((string)s.Attribute("interval") ?? "1000", CultureInfo.InvariantCulture),
                    ["data"] = new JArray(values.Select(v => float.IsNaN(v) || float.IsInfinity(v) ? 0f : v)),
                });
            }
            // A file without samples throws here, which ImportActivity turns into a Failed
            // process.
            if (series.Count == 0)
                throw new InvalidDataException("no samples");
            // Duration is the longest span, (count − 1) × interval: 61 samples at 1000 ms and 5 at
            // 60000 ms give 60 s and 240 s, so 240.
            double duration = series.Max(s => Math.Max(0, s["data"].Count() - 1) * (int)s["interval"] / 1000.0);
            string baseType = el("ActivityBaseType") ?? "freeride";
            // The index into SourceTypes is stored as activitysourcetype, freeride giving 1; a
            // name not in the list gives −1 and is stored as 0.
            int source = Array.IndexOf(SourceTypes, baseType);
            // start is required: without that element DateTime.Parse gets null and throws, failing
            // the import.
            DateTime start = DateTime.Parse(el("start"), CultureInfo.InvariantCulture);
            // Numbers missing from the file default to 0, a negative NetRaceID becomes 0,
            // currentformula is true only for CalcVersion "1", and missing lap bounds are 0.
            return new JObject
            {
                ["workoutid"] = State.NextId("activities", "workoutid"),
                ["userid"] = userId,
                ["title"] = el("trainingName") ?? baseType,
                ["starttime"] = start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ["duration"] = Math.Round(duration),
                ["distance"] = Math.Round(double.Parse(el("dist") ?? "0", CultureInfo.InvariantCulture)),
                ["work"] = int.Parse(el("WorkKJ") ?? "0", CultureInfo.InvariantCulture),
                ["ascent"] = Math.Round(double.Parse(el("ascent") ?? "0", CultureInfo.InvariantCulture)),
                ["activitysourcetype"] = source < 0 ? 0 : source,
                ["rating"] = int.Parse(el("trackrate") ?? "0", CultureInfo.InvariantCulture),
                ["sportid"] = int.Parse(el("SportID") ?? "0", CultureInfo.InvariantCulture),
                ["virtualrouteid"] = int.Parse(el("track") ?? "0", CultureInfo.InvariantCulture),
                ["intervalid"] = int.Parse(el("workoutid") ?? "0", CultureInfo.InvariantCulture),
                ["onlineraceid"] = Math.Max(0, int.Parse(el("NetRaceID") ?? "0", CultureInfo.InvariantCulture)),
                ["devicetype"] = el("device"),
                ["racetime"] = double.Parse(el("racetime") ?? "0", CultureInfo.InvariantCulture),
                ["currentformula"] = el("CalcVersion") == "1",
                ["series"] = series,
                ["laps"] = new JArray((root.Element("Sections")?.Elements() ?? Enumerable.Empty<XElement>()).Select(s => new JObject
                {
                    ["laptitle"] = (string)s.Attribute("name"),
                    ["starttime"] = (double?)s.Attribute("start") ?? 0,
                    ["endtime"] = (double?)s.Attribute("end") ?? 0,
                    ["startdist"] = (double?)s.Attribute("diststart") ?? 0,
                    ["enddist"] = (double?)s.Attribute("distend") ?? 0,
                })),
            };
        }

        private static JObject RouteRecord(JObject a, JObject account)
        {
            // duration is the race time in milliseconds and speedavg the distance over race time
            // in km/h, e.g. 20000 in 2400 s gives 30.0; DefaultIfEmpty makes a missing series
            // average 0 instead of throwing.
            double seconds = (double)a["racetime"];
            return new JObject
            {
                ["routeid"] = a["virtualrouteid"], ["workoutid"] = a["workoutid"], ["userid"] = a["userid"], ["username"] = account["username"],
                ["date"] = a["starttime"], ["duration"] = (int)Math.Round(seconds * 1000), ["speedavg"] = Math.Round((double)a["distance"] / seconds * 3.6, 1),
                ["poweravg"] = (int)Math.Round(Series(a, POWER).DefaultIfEmpty().Average()), ["heartavg"] = (int)Math.Round(Series(a, HEARTRATE).DefaultIfEmpty().Average()),
                ["devicename"] = a["devicetype"], ["useravatar"] = account["avatar"], ["usercountryid"] = account["countryid"],
                ["careerlevel_name"] = account["careerlevel"]?["name"], ["userweight"] = account["weight"], ["currentformula"] = a["currentformula"],
            };
        }

        private object AsyncState(CloudRequest r)
        {
            // Only the caller's processes are searched; a found one is always reported completed,
            // because ImportActivity finishes its work before it answers.
            JObject p = State.Of("processes", r.UserId).FirstOrDefault(x => (string)x["id"] == r.Need("processid"));
            // an unknown process: the reply names no process, so the client uploads again
            if (p == null)
                return new JObject { ["id"] = "" };
            return new JObject { ["id"] = p["id"], ["state"] = p["state"], ["stateDetail"] = p["stateDetail"], ["result"] = p["result"], ["completed"] = true };
        }

        /// <summary>
        /// The sponsorship of a training: the one for its type and object (route or workout id), else the
        /// one for its type, else the default one.
        /// </summary>
        private object Sponsorship(CloudRequest r)
        {
            string type = r["activitytype"];
            int id = r.Int("activityid");
            var all = State.Table("sponsorships").OfType<JObject>().ToArray();
            // The exact match compares activityid as a nullable int, so a row without one never
            // matches the first step; the reply is a clone with activityid removed, leaving the
            // stored row unchanged.
            JObject s = all.FirstOrDefault(x => (string)x["activitytype"] == type && (int?)x["activityid"] == id)
                ?? all.FirstOrDefault(x => (string)x["activitytype"] == type && x["activityid"] == null)
                ?? all.FirstOrDefault(x => (string)x["activitytype"] == "default");
            if (s == null)
                throw new ApiError(404, "no sponsorship", 404);
            var reply = (JObject)s.DeepClone();
            reply.Remove("activityid");
            return reply;
        }
    }
}
