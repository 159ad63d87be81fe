/*
 * Search criteria for the workout find operation: category, name, workout type, duration and TSS
 * ranges, creator, video flags, rating and the premium flag.
 */
using System.Net.Json;
using alroVel.Api;

namespace alroVel.Workout
{
    public class dravivioWorkoutFindRequest
    {
        public int CategoryId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Defaults to All. The other members start at 0, false or null.
        /// </summary>
        public dravivioWorkoutType WorkoutType { get; set; } = dravivioWorkoutType.All;

        public float DurationFrom { get; set; }
        public float DurationTo { get; set; }

        public float TSSFrom { get; set; }
        public float TSSTo { get; set; }

        public string CreatorUserName { get; set; }

        public bool Video { get; set; }
        public int Rating { get; set; }
        public dravivioWorkoutVideoPartnerType VideoPartner { get; set; }
        public bool Premium { get; set; }
    }
}
