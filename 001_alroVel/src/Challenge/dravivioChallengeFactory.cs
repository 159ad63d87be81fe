/*
 * Builds challenge summaries from the server's JSON, reading each field under its key. It also
 * turns the status text into an enum value, accepts friends either as objects or as plain ids, and
 * reads each segment's target and the user's own figures. The same parser serves both the list and
 * the dashboard replies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Json;
using alroVel.Api;

namespace alroVel.Challenge
{
    /// <summary>
    /// Challenge summaries from the list and dashboard replies; they carry the keys of the detail
    /// reply (friends as user ids).
    /// </summary>
    public static class dravivioChallengeFactory
    {
        public static List<dravivioChallengeInfo> ParseChallengeInfos(JsonArrayCollection jsonArray)
        {
            // Each array element is parsed by ParseChallengeInfo.
            return dravivioJsonConvertor.ParseList(jsonArray, j => ParseChallengeInfo(j));
        }

        public static dravivioChallengeInfo ParseChallengeInfo(JsonObjectCollection json)
        {
            var info = new dravivioChallengeInfo
            {
                ID = dravivioJsonConvertor.GetInt(json, "id"),
                Title = dravivioJsonConvertor.GetString(json, "title"),
                ShortDescription = dravivioJsonConvertor.GetString(json, "descshort"),
                Description = dravivioJsonConvertor.GetString(json, "description"),
                RulesDescription = dravivioJsonConvertor.GetString(json, "challengerules"),
                DetailURL = dravivioJsonConvertor.GetString(json, "url"),
                LogoURL = dravivioJsonConvertor.GetString(json, "logo"),
                DateFrom = dravivioJsonConvertor.GetDateTime(json, "datefrom"),
                DateTo = dravivioJsonConvertor.GetDateTime(json, "dateto"),
                Closed = dravivioJsonConvertor.GetBool(json, "closed"),
                IsCompleted = dravivioJsonConvertor.GetBool(json, "iscompleted"),
                IsSigned = dravivioJsonConvertor.GetBool(json, "issigned"),
                RacersCount = dravivioJsonConvertor.GetInt(json, "racerscount"),
                Type = (dravivioChallengeType)dravivioJsonConvertor.GetInt(json, "typeid"),
            };
            // A missing status becomes empty; case and surrounding spaces are ignored.
            string status = (dravivioJsonConvertor.GetString(json, "status") ?? "").ToLower().Trim();
            // Only "planned" and "actual" are recognised; anything else, including a missing
            // status, counts as finished. For example, " Actual " gives actual.
            info.Status = status == "planned" ? dravivioChallengeStatus.planned : status == "actual" ? dravivioChallengeStatus.actual : dravivioChallengeStatus.finished;
            var friends = json["friends"] as JsonArrayCollection;
            // Without a friends array, FriendsIDs is left unset.
            if (friends != null)
                info.FriendsIDs = friends.Select(f => f is JsonObjectCollection ? dravivioJsonConvertor.GetInt((JsonObjectCollection)f, "userid") : dravivioJsonConvertor.ParseInt(f.GetValue())).ToArray();
            // The my* keys give the logged user's own distance, time and value on each segment.
            info.Segments = dravivioJsonConvertor.ParseList(json["segments"] as JsonArrayCollection, s => new dravivioChallengeSegmentInfo
            {
                SegmentID = dravivioJsonConvertor.GetInt(s, "segmentid"),
                Type = (dravivioChallengeSegmentType)dravivioJsonConvertor.GetInt(s, "segmenttypeid"),
                RouteId = dravivioJsonConvertor.GetInt(s, "routeid"),
                TargetValue = dravivioJsonConvertor.GetInt(s, "targetvalue"),
                TargetValueUnit = dravivioJsonConvertor.GetString(s, "unit"),
                UserDistance = dravivioJsonConvertor.GetInt(s, "mydistance"),
                UserTime = dravivioJsonConvertor.GetInt(s, "mytime"),
                UserValue = dravivioJsonConvertor.GetInt(s, "myvalue"),
            }).ToArray();
            return info;
        }
    }
}
