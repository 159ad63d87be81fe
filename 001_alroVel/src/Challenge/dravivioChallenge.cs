/*
 * Data classes for one challenge's detail: friends, segments with their routes, recommendations
 * and the result of each participant. dravivioChallenge ties these together. It selects friends'
 * results by the friend ids in its Info. It scores a result against the segment goals by building
 * a temporary segment info and reading its UserProgress, so results are measured by the same rule
 * as the user's own segments.
 */
using System;
using System.Linq;
using alroVel.Route;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Challenge
{
    public enum dravivioChallengeRecommendationType
    {
        Route,
        Workout
    }

    public class dravivioChallengeFriendInfo
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string AvatarURL { get; set; }
        public string CareerLevelName { get; set; }
        public bool IsInvited { get; set; }
        public bool IsSigned { get; set; }
    }

    public class dravivioChallengeSegment
    {
        public dravivioChallengeSegmentInfo Info { get; set; }
        public dravivioRouteOverview Route { get; set; }
    }

    /// <summary>
    /// Type tells whether ObjectID refers to a route or a workout.
    /// </summary>
    public class dravivioChallengeRecommendation
    {
        public dravivioChallengeRecommendationType Type { get; set; }
        public int ObjectID { get; set; }
        public string Title { get; set; }
        public string WorkoutType { get; set; }
        public string RouteCountryCode { get; set; }
        public string VideoScreenURL { get; set; }
        public bool IsFinished { get; set; }
    }

    public class dravivioChallengeResultSegment
    {
        public int SegmentID { get; set; }
        public int Time { get; set; }
        public int Distance { get; set; }
        public int Value { get; set; }
    }

    public class dravivioChallengeResult
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public dravivioUser.dravivioUserGender Gender { get; set; }
        public string AvatarURL { get; set; }
        public string CountryCode { get; set; }
        public int Ranking { get; set; }
        public int RankSegments { get; set; }
        public int ChallengeRank { get; set; }
        /// <summary>Seconds.</summary>
        public int Time { get; set; }
        public dravivioChallengeResultSegment[] Segments { get; set; }

        /// <summary>
        /// Converts Time, which is in seconds: 90 gives 1 minute 30 seconds.
        /// </summary>
        public TimeSpan DurationTimeSpan
        {
            get { return TimeSpan.FromSeconds(Time); }
        }
    }

    /// <summary>
    /// Detail of a challenge: its friends, segments with routes, recommendations and results.
    /// Kept in memory by the challenge manager.
    /// </summary>
    public class dravivioChallenge : dravivioSynchronizationIdObject
    {
        public dravivioChallengeInfo Info { get; set; }
        public dravivioChallengeFriendInfo[] Friends { get; set; }
        public dravivioChallengeSegment[] Segments { get; set; }
        public dravivioChallengeRecommendation[] Recommendations { get; set; }
        public dravivioChallengeResult[] Results { get; set; }
        public dravivioChallengeResult MyResult { get; set; }
        public int MyPosition { get; set; }

        /// <summary>
        /// Results of the user's friends, in the server's order.
        /// </summary>
        public dravivioChallengeResult[] FriendsResults
        {
            // Needs both Results and Info.FriendsIDs to be set; the server's order is kept.
            get { return Results.Where(r => Info.FriendsIDs.Contains(r.UserID)).ToArray(); }
        }

        /// <summary>
        /// Mean progress (0 to 1) of a result over the challenge's segments.
        /// </summary>
        public float GetProgressForResult(dravivioChallengeResult result)
        {
            // A challenge without segments gives 0 rather than a division by zero.
            if (Segments == null || Segments.Length == 0)
                return 0;
            // The sum is divided by the challenge's segment count, not the result's, so segments
            // without a result count as 0. With 3 segments and results of 1.0 and 0.5 on two of
            // them, this gives 1.5 / 3 = 0.5.
            return result.Segments.Sum(s => GetProgressForResult(s)) / Segments.Length;
        }

        /// <summary>
        /// Progress (0 to 1) of a result on one segment, measured as the segment's goal is.
        /// </summary>
        public float GetProgressForResult(dravivioChallengeResultSegment result)
        {
            // Matched by SegmentID; a segment the challenge does not have contributes 0.
            var seg = Segments.Select(s => s.Info).FirstOrDefault(s => s.SegmentID == result.SegmentID);
            if (seg == null)
                return 0;
            // Only type, target, distance and value are copied into the probe; the result's Time
            // is not used for progress.
            var probe = new dravivioChallengeSegmentInfo { Type = seg.Type, TargetValue = seg.TargetValue, UserDistance = result.Distance, UserValue = result.Value };
            return probe.UserProgress;
        }
    }
}
