/*
 * Builds a full challenge model from the server's challenge-detail response for one challenge id.
 * The constructor stores the id, SetUpParameters turns it into query parameters, and ParseResult
 * walks the returned JSON object in turn: challenge info, friends, segments with optional route
 * overviews, recommendations, and the racers' results. ParseChallengeResult is shared by the
 * results array and the current user's own result. After parsing, each listed result gets a
 * ChallengeRank from a sort on segments and ranking, while the user's own result takes the
 * server-given position instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using alroVel.Api;
using System.Net.Http;
using System.Net.Json;
using alroVel.Route;
using alroVel.User;
using System.Runtime.Serialization.Json;

namespace alroVel.Challenge
{
    public class dravivioApiOperationChallengeDetail : dravivioApiOperation<dravivioChallenge>
    {
        /// <summary>
        /// Challenge id given at construction; it is sent as the challengeid query parameter.
        /// </summary>
        int _id;

        public dravivioApiOperationChallengeDetail(dravivioUser loggedUser, int id)
            : base(loggedUser)
        {
            _id = id;
        }
        protected override void SetUpParameters()
        {
            this.parameters.Add(new QueryParameter("challengeid", _id.ToString()));
            // Asks for results to be included with the value all; ParseResult later reads the
            // results array and sizes an array from it.
            this.parameters.Add(new QueryParameter("includeresults", "all"));
        }

        protected override dravivioChallenge ParseResult(JsonObjectCollection json)
        {
            dravivioChallenge res = new dravivioChallenge();
            dravivioChallengeInfo info = new dravivioChallengeInfo();
            info.ID = dravivioJsonConvertor.GetInt(json, "id");
            info.Closed = dravivioJsonConvertor.GetBool(json, "closed");
            info.DateFrom = dravivioJsonConvertor.GetDateTime(json, "datefrom");
            info.DateTo = dravivioJsonConvertor.GetDateTime(json, "dateto");
            info.Description = dravivioJsonConvertor.GetString(json, "description");
            info.DetailURL = dravivioJsonConvertor.GetString(json, "url");
            info.IsCompleted = dravivioJsonConvertor.GetBool(json, "iscompleted");
            info.IsSigned = dravivioJsonConvertor.GetBool(json, "issigned");
            info.LogoURL = dravivioJsonConvertor.GetString(json, "logo");
            info.RacersCount = dravivioJsonConvertor.GetInt(json, "racerscount");
            info.RulesDescription = dravivioJsonConvertor.GetString(json, "challengerules");
            info.ShortDescription = dravivioJsonConvertor.GetString(json, "descshort");
            // The status text is lowercased and trimmed before matching, so " Planned " maps to
            // planned; any value other than planned or actual, an empty one included, becomes
            // finished.
            string status = dravivioJsonConvertor.GetString(json, "status").ToLower().Trim();
            if (status == "planned")
                info.Status = dravivioChallengeStatus.planned;
            else if (status == "actual")
                info.Status = dravivioChallengeStatus.actual;
            else
                info.Status = dravivioChallengeStatus.finished;
            info.Title = dravivioJsonConvertor.GetString(json, "title");
            // typeid is cast straight to the enum with no range check, so a number with no named
            // member still yields an enum value.
            info.Type = (dravivioChallengeType)dravivioJsonConvertor.GetInt(json, "typeid");

            // Friends fill two parallel arrays at the same index: info.FriendsIDs holds only the
            // user ids and res.Friends the full entries, so index i in one matches index i in the
            // other.
            List<JsonObject> friends = dravivioJsonConvertor.GetValue(json, "friends") as List<JsonObject>;
            info.FriendsIDs = new int[friends.Count];
            res.Friends = new dravivioChallengeFriendInfo[friends.Count];

            for (int i = 0; i < friends.Count; i++)
            {
                JsonObjectCollection friend = (JsonObjectCollection)friends[i];
                dravivioChallengeFriendInfo fi = new dravivioChallengeFriendInfo();
                fi.UserID = dravivioJsonConvertor.GetInt(friend, "userid");
                info.FriendsIDs[i] = fi.UserID;
                fi.UserName = dravivioJsonConvertor.GetString(friend, "username");
                fi.AvatarURL = dravivioJsonConvertor.GetString(friend, "avatar");
                // The career level is passed to the user factory as the raw JSON value rather than
                // read through the convertor.
                fi.CareerLevelName = dravivioUserFactory.GetCareerName(friend["careerlevel"]);
                fi.IsInvited = dravivioJsonConvertor.GetBool(friend, "invited");
                fi.IsSigned = dravivioJsonConvertor.GetBool(friend, "signed");

                res.Friends[i] = fi;
            }

            // Each segment is stored twice: its info goes into info.Segments, and res.Segments
            // wraps that same info object together with an optional route overview.
            List<JsonObject> segments = dravivioJsonConvertor.GetValue(json, "segments") as List<JsonObject>;
            info.Segments = new dravivioChallengeSegmentInfo[segments.Count];
            res.Segments = new dravivioChallengeSegment[segments.Count];

            for (int i = 0; i < segments.Count; i++)
            {
                JsonObjectCollection sgm = (JsonObjectCollection)segments[i];
                dravivioChallengeSegmentInfo si = new dravivioChallengeSegmentInfo();
                dravivioChallengeSegment seg = new dravivioChallengeSegment();
                si.SegmentID = dravivioJsonConvertor.GetInt(sgm, "segmentid");
                si.Type = (dravivioChallengeSegmentType)dravivioJsonConvertor.GetInt(sgm, "segmenttypeid");
                si.RouteId = dravivioJsonConvertor.GetInt(sgm, "routeid");
                si.TargetValue = dravivioJsonConvertor.GetInt(sgm, "targetvalue");
                si.TargetValueUnit = dravivioJsonConvertor.GetString(sgm, "unit");
                si.UserDistance = dravivioJsonConvertor.GetInt(sgm, "mydistance");
                si.UserTime = dravivioJsonConvertor.GetInt(sgm, "mytime");
                si.UserValue = dravivioJsonConvertor.GetInt(sgm, "myvalue");
                info.Segments[i] = si;

                seg.Info = si;
                // When routeinfo is not a JSON object the as-cast gives null and seg.Route is left
                // unset.
                JsonObjectCollection route = sgm["routeinfo"] as JsonObjectCollection;
                if (route != null)
                    seg.Route = dravivioRouteFactory.CreateRouteOverviewFromApiResult(route);
                res.Segments[i] = seg;
            }

            res.Info = info;
            // The top-level Id mirrors info.ID, so the challenge carries its id in both places.
            res.Id = info.ID;

            List<JsonObject> recommendations = dravivioJsonConvertor.GetValue(json, "recommendations") as List<JsonObject>;
            res.Recommendations = new dravivioChallengeRecommendation[recommendations.Count];

            for (int i = 0; i < recommendations.Count; i++)
            {
                dravivioChallengeRecommendation rec = new dravivioChallengeRecommendation();
                JsonObjectCollection recJson = (JsonObjectCollection)recommendations[i];
                // Type matching ignores case and surrounding spaces; only route selects Route, and
                // every other value falls back to Workout.
                if (dravivioJsonConvertor.GetString(recJson, "type").ToLower().Trim() == "route")
                    rec.Type = dravivioChallengeRecommendationType.Route;
                else
                    rec.Type = dravivioChallengeRecommendationType.Workout;
                rec.ObjectID = dravivioJsonConvertor.GetInt(recJson, "objectid");
                rec.Title = dravivioJsonConvertor.GetString(recJson, "title");
                // intervaltype and countrycode are read only when present, so WorkoutType and
                // RouteCountryCode otherwise keep their defaults.
                if (recJson["intervaltype"] != null)
                {
                    rec.WorkoutType = dravivioJsonConvertor.GetString(recJson, "intervaltype");
                }
                if (recJson["countrycode"] != null)
                {
                    rec.RouteCountryCode = dravivioJsonConvertor.GetString(recJson, "countrycode");
                }
                rec.VideoScreenURL = dravivioJsonConvertor.GetString(recJson, "videoscreen");
                rec.IsFinished = dravivioJsonConvertor.GetBool(recJson, "isfinished");
                res.Recommendations[i] = rec;
            }

            // Results are parsed in server order into res.Results; the ranking below works on a
            // sorted copy and does not reorder this array.
            List<JsonObject> results = dravivioJsonConvertor.GetValue(json, "results") as List<JsonObject>;
            res.Results = new dravivioChallengeResult[results.Count];
            for (int i = 0; i < results.Count; i++)
                res.Results[i] = ParseChallengeResult((JsonObjectCollection)results[i]);

            // Orders by RankSegments descending, then Ranking ascending; LINQ orderby is a stable
            // sort, so exact ties keep server order.
            List<dravivioChallengeResult> sortedChallengeResults = new List<dravivioChallengeResult>(
                (from ch in res.Results
                orderby ch.RankSegments descending, ch.Ranking ascending
                select ch));
            // ChallengeRank is the 1-based position in the sorted copy: for A (segments 3, ranking
            // 20), B (segments 5, ranking 40) and C (segments 3, ranking 10), the order is B, C,
            // A, so B gets 1, C gets 2 and A gets 3.
            foreach (dravivioChallengeResult ch in res.Results)
            {
                ch.ChallengeRank = sortedChallengeResults.IndexOf(ch) + 1;
            }

            // myresults is parsed only when it is a JSON object; a null or any other shape leaves
            // MyResult null.
            if (json["myresults"] != null && json["myresults"] is JsonObjectCollection)
            {
                JsonObjectCollection myResultsJson = (JsonObjectCollection)json["myresults"];
                res.MyResult = this.ParseChallengeResult(myResultsJson);
            }
            else
                res.MyResult = null;
            res.MyPosition = dravivioJsonConvertor.GetInt(json, "myposition");
            // The user's own result is a separately parsed object that is not in the sorted list,
            // so its rank comes from myposition instead.
            if (res.MyResult != null)
                res.MyResult.ChallengeRank = res.MyPosition;

            return res;
        }

        /// <summary>
        /// Parses one racer's result; it is used both for each entry of the results array and for
        /// myresults.
        /// </summary>
        private dravivioChallengeResult ParseChallengeResult(JsonObjectCollection jsonResult)
        {
            dravivioChallengeResult res = new dravivioChallengeResult();
            res.UserID = dravivioJsonConvertor.GetInt(jsonResult, "userid");
            res.UserName = dravivioJsonConvertor.GetString(jsonResult, "username");
            // Only the exact text male, after lowercasing and trimming, maps to Male; any other
            // value, empty included, maps to Female.
            string gender = dravivioJsonConvertor.GetString(jsonResult, "gender").ToLower().Trim();
            res.Gender = (gender == "male") ? dravivioUser.dravivioUserGender.Male : dravivioUser.dravivioUserGender.Female;
            res.AvatarURL = dravivioJsonConvertor.GetString(jsonResult, "avatarurl");
            res.CountryCode = dravivioJsonConvertor.GetString(jsonResult, "countrycode");
            res.Ranking = dravivioJsonConvertor.GetInt(jsonResult, "sum_rank");
            res.RankSegments = dravivioJsonConvertor.GetInt(jsonResult, "sum_segments");
            // sum_time is optional; when it is missing, Time keeps its default.
            if (jsonResult["sum_time"] != null)
            {
                res.Time = dravivioJsonConvertor.GetInt(jsonResult, "sum_time");
            }
            // Per-segment values are read with the same keys for each entry and kept in server
            // order.
            List<JsonObject> segments = dravivioJsonConvertor.GetValue(jsonResult, "segments") as List<JsonObject>;
            res.Segments = new dravivioChallengeResultSegment[segments.Count];
            for (int j = 0; j < segments.Count; j++)
            {
                dravivioChallengeResultSegment segRes = new dravivioChallengeResultSegment();
                JsonObjectCollection seg = (JsonObjectCollection)segments[j];
                segRes.SegmentID = dravivioJsonConvertor.GetInt(seg, "segmentid");
                segRes.Time = dravivioJsonConvertor.GetInt(seg, "time");
                segRes.Distance = dravivioJsonConvertor.GetInt(seg, "distance");
                segRes.Value = dravivioJsonConvertor.GetInt(seg, "value");
                res.Segments[j] = segRes;
            }
            return res;
        }

        /// <summary>
        /// Endpoint path for this operation; HttpMethod is not overridden here, so the base class's
        /// method is used.
        /// </summary>
        protected override string MethodUri
        {
            get { return "/challenges/detail"; }
        }
    }
}
