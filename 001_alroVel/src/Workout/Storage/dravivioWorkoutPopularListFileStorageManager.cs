/*
 * Stores the popular-workouts list in PopularWorkouts.xml under the user's data directory by
 * supplying that path to the file storage base class, which does all loading and saving.
 */
using System.IO;

using alroVel.IO;
using alroVel.Synchronization;
using alroVel.Workout;
using alroVel.User;

namespace alroVel.Workout.Storage
{
    /// <summary>
    /// list of workouts that user lastly assigned
    /// </summary>
    class dravivioWorkoutPopularListFileStorageManager:dravivioWorkoutListFileStorageManager
    {
        FileInfo filePopularList;

        public dravivioWorkoutPopularListFileStorageManager(dravivioSynchronizableCollection<dravivioWorkout> saveList) 
            : base(saveList)
        {
            // dirUser is set by the base constructor, so it is ready here.
            filePopularList = dirUser.CreateFileInfo("PopularWorkouts.xml");
        }

        

        protected override string GetListFilePathForUser(dravivioUser user)
        {
            return filePopularList.FullName;
        }
    }
}
