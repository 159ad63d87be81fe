/*
 * Enumerations that classify workouts by type, quality, sharing scope and video partner.
 */
namespace alroVel.Workout
{
    public enum dravivioWorkoutType
    {
        /// <summary>
        /// All is -1, below every named type.
        /// </summary>
        All = -1,
        Power = 0,
        PowerWeight = 1,
        FTP = 2,
        Slope = 3, Test = 4, TypeActiveTreadmill = 5 // read by the client; the factory never gives them (ids 0-3)
    }
    public enum dravivioWorkoutQualityType
    {
        /// <summary>
        /// RangeMin and RangeMax bracket the real values 1 to 3, so v is in range when RangeMin
        /// &lt; v &lt; RangeMax.
        /// </summary>
        RangeMin = 0,

        User = 1,
        /// <summary>
        /// System is 3 and Certified is 2, so declaration order differs from numeric order.
        /// </summary>
        System = 3,
        Certified = 2,

        RangeMax = 4 
    }
    public enum dravivioWorkoutSharingType
    {
        RangeMin = 0,

        Public = 1,
        Friends = 2,
        CustomUserList = 3,
        Private = 4,

        RangeMax = 5
    }

    public enum dravivioWorkoutVideoPartnerType
    {
        Unknown = 0,
        SufferFest = 1,
        /// <summary>
        /// CycleFilm is 3 and RealRides is 2, listed out of numeric order.
        /// </summary>
        CycleFilm = 3,
        RealRides = 2,
        EpicRides = 4,
        RideFit = 5,
        Other = 6,
        PainCave = 7
    }
}
