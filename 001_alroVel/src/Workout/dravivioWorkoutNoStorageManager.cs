/*
 * A workout manager that sets both storage containers to dravivioSimpleNoStorageManager instances.
 * Unlike the file-based variant, these are built without the user or the objects they hold.
 */
using alroVel.Workout.Passage;

namespace alroVel.Workout
{
    public class dravivioWorkoutNoStorageManager : dravivioWorkoutManager
    {
        public dravivioWorkoutNoStorageManager(User.dravivioUser user)
            : base(user)
        {

        }
        protected override void SetupContainers()
        {
            categoriesContainer = new dravivioSimpleNoStorageManager<dravivioCategoryWorkoutsList>();
            workoutContainer = new dravivioSimpleNoStorageManager<dravivioWorkoutCache>();
        }

    }
}
