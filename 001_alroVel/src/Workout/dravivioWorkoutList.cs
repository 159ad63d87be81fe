/*
 * A category's workout list. Everything added passes through the shared cache, so a workout in
 * several categories is one object. A synchronizer searches the server by category and merges the
 * results into the list by Id. It then saves without starting another sync, and reports success or
 * failure back to the synchronization base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Workout
{
    /// <summary>
    /// Workouts of one category, kept in sync with the server every two hours; every list holds
    /// the cache's instance of a workout.
    /// </summary>
    public class dravivioWorkoutList : dravivioSynchronizableCollection<dravivioWorkout>
    {
        /// <summary>
        /// The shared cache, and the source of every instance in this list.
        /// </summary>
        private dravivioWorkoutCache cache;

        public dravivioWorkoutList(dravivioUser owner, int categoryId, dravivioWorkoutCache cache) : base(owner)
        {
            this.cache = cache;
            // Each list builds its own synchronizer, tied to its category id.
            _synchronizer = new dravivioWorkoutListSynchronizer(this, categoryId);
        }

        public override TimeSpan SynchronizationPeriod { get { return TimeSpan.FromHours(2); } }

        public override void Add(dravivioWorkout item)
        {
            // The object stored is the one AddOrUpdate returns, not necessarily the item passed
            // in.
            base.Add(cache.AddOrUpdate(item));
        }

        public dravivioWorkout AddFromCache(int id)
        {
            // An id the cache does not have returns null and adds nothing.
            dravivioWorkout w = cache[id];
            if (w != null)
                Add(w);
            return w;
        }

        public void Update(IEnumerable<dravivioWorkout> downloaded)
        {
            // Downloaded workouts go through the cache first, then are matched to the current list
            // by Id. Matching entries are refreshed with UpdateFromObject.
            Update(downloaded.Select(d => cache.AddOrUpdate(d)).ToArray(), w => w.Id, (w, d) => w.UpdateFromObject(d));
        }
    }

    /// <summary>
    /// Syncs one workout list by running a category search and merging the result into the list.
    /// </summary>
    public class dravivioWorkoutListSynchronizer : dravivioSynchronizer
    {
        /// <summary>
        /// Non-null only while a search is in progress. SynchronizationRunning relies on this.
        /// </summary>
        private dravivioApiOperationWorkoutFind opFind;
        private dravivioWorkoutList list;
        private int categoryId;

        public dravivioWorkoutListSynchronizer(dravivioWorkoutList list, int categoryId) : base(list)
        {
            this.list = list;
            this.categoryId = categoryId;
        }

        public override bool SynchronizationRunning { get { return opFind != null; } }

        protected override void DeallocOperations()
        {
            if (opFind != null)
            {
                // The handler is detached before the reference is cleared, so a dropped operation
                // cannot call back into this synchronizer.
                opFind.onFinish -= opFind_onFinish;
                opFind = null;
            }
        }

        private void opFind_onFinish(dravivioApiOperation op)
        {
            // A failed call or a null result counts as failure. An empty array still counts as
            // success.
            if (!op.Success || opFind.Result == null)
            {
                SynchronizationFail();
                return;
            }
            list.Update(opFind.Result);
            // Saves without syncing, so the save does not start another synchronization.
            list.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // When the base refuses, no operation is created and false is returned.
            if (!base.Synchronize())
                return false;
            // The search is filtered by category only. Every other request field keeps its
            // default, so it is not sent.
            opFind = new dravivioApiOperationWorkoutFind(list.ListOwner, new dravivioWorkoutFindRequest() { CategoryId = categoryId });
            opFind.onFinish += opFind_onFinish;
            opFind.Start();
            return true;
        }
    }
}
