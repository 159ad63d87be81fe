/*
 * Holds the workout passes of one workout for one user as a synchronizable collection, refreshed
 * from the server at most every two hours through a passage-list synchronizer created on first
 * need.
 */
using System;
using System.Collections.Generic;

using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Workout.Passage
{
    /// <summary>
    /// List of workout activities
    /// </summary>
    public class dravivioWorkoutPassageList : dravivioSynchronizableCollection<dravivioWorkoutPass>
    {
        int _workoutID;
        public dravivioWorkoutPassageList(dravivioUser user, int workoutID)
            :base(user)
        {
            this._workoutID=workoutID;
        }
        public override TimeSpan SynchronizationPeriod
        {
            get
            {
                // 2 * 60 * 60 seconds is 7200 seconds, two hours.
                return TimeSpan.FromSeconds(2 * 60 * 60);
            }
        }

        public int WorkoutID { get { return _workoutID; } }

        protected override void CreateSynchronizer()
        {
            // Created only once; later calls keep the existing synchronizer.
            if (_synchronizer == null)
                _synchronizer = new dravivioWorkoutPassageListSynchronizer(this);
        }
    }
}
