/*
 * A user's favourite workouts list that tracks which additions and removals the server has not yet
 * confirmed. Adding or removing a server-known workout records its ID in the pending lists, and
 * the favourites synchronizer's confirmation events clear those IDs again. Any pending ID or
 * locally created workout makes the list ask for synchronization. The pending lists are restored
 * once from storage through the NotConfirmed properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Synchronization;

namespace alroVel.Workout
{
    /// <summary>
    /// Lists of worlouts, that user saved as favourite
    /// </summary>
    public class dravivioWorkoutMyList:dravivioSynchronizableCollection<dravivioWorkout>
    {
        /// <summary>
        /// 7200 seconds, two hours.
        /// </summary>
        public const double SYNC_PERIOD_FAVOURITE_WORKOUTS = 2 * 60 * 60;

        List<int> removedWorkouts;
        List<int> addedWorkouts;
        public dravivioWorkoutMyList(User.dravivioUser owner)
            :base(owner)
        { }

        protected override void CreateSynchronizer()
        {
            _synchronizer=new dravivioWorkoutsMyListSynchronizer(this);
            ((dravivioWorkoutsMyListSynchronizer)_synchronizer).WorkoutRemoveConfirmed += dravivioWorkoutMyList_WorkoutRemoveConfirmed;
            ((dravivioWorkoutsMyListSynchronizer)_synchronizer).WorkoutAddConfirmed += dravivioWorkoutMyList_WorkoutAddConfirmed;
        }

        /// <summary>
        /// Example: after removing workout 12 the removed list holds 12, so this returns true
        /// regardless of the base rule.
        /// </summary>
        protected override bool ShouldSynchroizedSelf()
        {
            if (removedWorkouts != null && removedWorkouts.Count > 0)
                return true;
            if (addedWorkouts != null && addedWorkouts.Count > 0)
                return true;
            if (this.Count(obj => obj.CreatedLocaly) > 0)
                return true;
            return base.ShouldSynchroizedSelf();
        }


        void dravivioWorkoutMyList_WorkoutAddConfirmed(dravivioWorkoutsMyListSynchronizer synchronizer, int itemID)
        {
            if (addedWorkouts == null)
                return;
            if (addedWorkouts.Contains(itemID))
                addedWorkouts.Remove(itemID);
        }

        void dravivioWorkoutMyList_WorkoutRemoveConfirmed(dravivioWorkoutsMyListSynchronizer synchronizer, int itemID)
        {
            if (removedWorkouts == null)
                return;
            if (removedWorkouts.Contains(itemID))
                removedWorkouts.Remove(itemID);
        }

        
        public int[] NotConfirmedRemovedIDs
        {
            // Returns a copy, so callers can't change the pending list through it; an unset list
            // reads as empty.
            get { return removedWorkouts == null ? new int[] { } : removedWorkouts.ToArray(); }
            set
            {
                // Write-once: a second assignment throws even if the first one set an empty array
                // or null.
                if (removedWorkouts != null)
                    throw new InvalidOperationException("This property can be set just one time!!!");
                removedWorkouts = new List<int>();
                if (value != null)
                    removedWorkouts.AddRange(value);
            }
        }
        public int[] NotConfirmedAddedIDs
        {
            get { return addedWorkouts == null ? new int[] { } : addedWorkouts.ToArray(); }
            set
            {
                if (addedWorkouts != null)
                    throw new InvalidOperationException("This property can be set just one time!!!");
                addedWorkouts = new List<int>();
                if (value != null)
                    addedWorkouts.AddRange(value);
            }
        }

        /// <summary>
        /// Rejects the same object or a second workout with the same server ID. For a server-known
        /// workout it cancels a pending removal and records a pending addition, but the addition is
        /// recorded only once the added list exists. Locally created workouts are never tracked by
        /// ID.
        /// </summary>
        bool AddCheck(dravivioWorkout item)
        {
            if (Contains(item))
                return false;
            if (!item.CreatedLocaly)
            {
                if (this.Count(obj => obj.Id == item.Id) > 0)
                    return false;
                if (removedWorkouts != null && removedWorkouts.Contains(item.Id))
                    removedWorkouts.Remove(item.Id);
                if (addedWorkouts != null)
                    addedWorkouts.Add(item.Id);
            }
            return true;
        }

        public override void Insert(int index, dravivioWorkout item)
        {
            if (!AddCheck(item))
                return;
            base.Insert(index, item);
        }

        public override void Add(dravivioWorkout item)
        {
            if (!AddCheck(item))
                return;
            base.Add(item);
        }
        public override bool Remove(dravivioWorkout item)
        {
            if (base.Remove(item))
            {
                // Only a successful removal of a server-known workout is tracked. A pending
                // addition of the same ID is cancelled and a pending removal is recorded, creating
                // that list if needed.
                if (!item.CreatedLocaly)
                {
                    if (addedWorkouts != null && addedWorkouts.Contains(item.Id))
                        addedWorkouts.Remove(item.Id);
                    if (removedWorkouts == null)
                        removedWorkouts = new List<int>();
                    removedWorkouts.Add(item.Id);
                }
                return true;
            }
            return false;
        }
    }
}
