namespace alroVel.Workout
{
    /// <summary>
    /// A workout file to import: its text and its file name (the server reads the format from it).
    /// </summary>
    public class dravivioWorkoutImportRequest
    {
        public string Content { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>
    /// The imported workout; IsNew is false when the user already had the same workout.
    /// </summary>
    public class dravivioWorkoutImportResult
    {
        public dravivioWorkout Workout { get; set; }
        public bool IsNew { get; set; }
    }
}
