namespace alroVel.Workout
{
    /// <summary>
    /// Certification levels of a workout, as stored in dravivioWorkout.Certification.
    /// </summary>
    public enum dravivioWorkoutCertification
    {
        none = 0,
        poor = 1,
        verified = 2,
        certified = 3,
        premium = 4
    }
}
