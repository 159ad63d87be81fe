namespace alroVel.Workout
{
    /// <summary>
    /// The imported workout, and whether the import made it (false: it was there already).
    /// </summary>
    public class dravivioWorkoutImportResult
    {
        public dravivioWorkout Workout { get; set; }
        public bool IsNew { get; set; }
    }
}
