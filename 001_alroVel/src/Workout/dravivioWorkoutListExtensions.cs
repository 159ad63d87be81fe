using System.Linq;
using alroVel.Synchronization;

namespace alroVel.Workout
{
    public static class dravivioWorkoutListExtensions
    {
        /// <summary>
        /// A null list or an unknown id gives null.
        /// </summary>
        public static dravivioWorkout GetById(this dravivioSynchronizableCollection<dravivioWorkout> thiz, int id)
        {
            return thiz?.FirstOrDefault(w => w.Id == id);
        }
    }
}
