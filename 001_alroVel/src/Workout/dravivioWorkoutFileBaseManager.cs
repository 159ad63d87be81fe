/*
 * A workout manager whose containers are file storage managers. Each one is built with the user
 * and the object it persists.
 */
using alroVel.Workout.Passage;
using System.Net.Json;

namespace alroVel.Workout
{
    public class dravivioWorkoutFileBaseManager : dravivioWorkoutManager
    {
        public dravivioWorkoutFileBaseManager(User.dravivioUser user)
            : base(user)
        {

        }
        /// <summary>
        /// The base constructor calls this before loading, and the categoryWorkoutsList and
        /// workoutCache passed here already exist at that point.
        /// </summary>
        protected override void SetupContainers()
        {
            categoriesContainer = new dravivioCategoryWorkoutsListFileStorageManager(user, categoryWorkoutsList);
            workoutContainer = new dravivioWorkoutCacheFileStorageManager(user, workoutCache);

        }




    }
}
