using System;
using System.Linq;
using alroVel.Synchronization;
using System.Xml.Serialization;

namespace alroVel.Challenge
{
    public enum dravivioChallengeStatus
    {
        planned,
        actual,
        finished
    }

    /// <summary>
    /// Challenge kinds by the server's "typeid".
    /// </summary>
    public enum dravivioChallengeType
    {
        Unknown = 0,
        Monthly = 1,
        Special = 2
    }

    /// <summary>
    /// Goal of a segment by the server's "segmenttypeid": a time, an attribute value, a distance
    /// ridden, a set of routes to finish, or a distance ridden in trainings.
    /// </summary>
    public enum dravivioChallengeSegmentType
    {
        Unknown = 0,
        Zeit = 1,
        Händler = 2,
        DistanzFahr = 3,
        DistanzStrecke = 4,
        DistanzTrainig = 5
    }

    /// <summary>
    /// One goal of a challenge with the logged user's progress on it (distances in metres, times
    /// in seconds).
    /// </summary>
    public class dravivioChallengeSegmentInfo
    {
        public int SegmentID { get; set; }
        public dravivioChallengeSegmentType Type { get; set; }
        public int RouteId { get; set; }
        public int TargetValue { get; set; }
        public string TargetValueUnit { get; set; }
        public int UserDistance { get; set; }
        public int UserTime { get; set; }
        public int UserValue { get; set; }

        /// <summary>
        /// Share of the target reached, 0 to 1: distance goals compare the distance ridden, the
        /// others the user's value.
        /// </summary>
        [XmlIgnore]
        public float UserProgress
        {
            get
            {
                if (TargetValue <= 0)
                    return 0;
                bool distance = Type == dravivioChallengeSegmentType.DistanzFahr || Type == dravivioChallengeSegmentType.DistanzStrecke || Type == dravivioChallengeSegmentType.DistanzTrainig;
                return Math.Min(1f, (distance ? UserDistance : UserValue) / (float)TargetValue);
            }
        }

        [XmlIgnore]
        public bool IsCompletedForUser
        {
            get { return UserProgress >= 1f; }
        }
    }

    /// <summary>
    /// Summary of a challenge as listed by the server and kept in Challenges.xml.
    /// </summary>
    public class dravivioChallengeInfo
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string ShortDescription { get; set; }
        public string Description { get; set; }
        public string RulesDescription { get; set; }
        public string DetailURL { get; set; }
        public string LogoURL { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public bool Closed { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsSigned { get; set; }
        public int RacersCount { get; set; }
        public dravivioChallengeStatus Status { get; set; }
        public dravivioChallengeType Type { get; set; }
        public int[] FriendsIDs { get; set; } = new int[0];
        public dravivioChallengeSegmentInfo[] Segments { get; set; } = new dravivioChallengeSegmentInfo[0];

        [XmlIgnore]
        public bool Ongoing
        {
            get { return Status == dravivioChallengeStatus.actual && !Closed; }
        }

        [XmlIgnore]
        public TimeSpan UserTimeSum
        {
            get { return TimeSpan.FromSeconds(Segments.Sum(s => s.UserTime)); }
        }

        [XmlIgnore]
        public int UserDistanceSum
        {
            get { return Segments.Sum(s => s.UserDistance); }
        }

        public void Update(dravivioChallengeInfo other)
        {
            dravivioUpdateHelper.UpdateFromObject(this, other);
        }
    }
}
