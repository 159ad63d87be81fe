/*
 * One TP WOD list entry: the WOD id used for import, the workout parsed from its "interval"
 * object, a completed flag, and FTP.
 */
namespace alroVel.Workout.Tp
{
    public class dravivioTpWodWorkout
    {
        public long Id { get; set; }
        public dravivioWorkout Workout { get; set; }
        public bool IsCompleted { get; set; }
        public int FTP { get; set; }
    }
}
