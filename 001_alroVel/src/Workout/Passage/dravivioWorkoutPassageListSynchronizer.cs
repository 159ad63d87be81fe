/*
 * Fetches the passes of one workout from the server and merges them into the local passage list.
 * Synchronize starts a single API operation, and its finish handler matches server passes to local
 * ones by ActivityID, adds new ones, updates matching ones in place, removes local ones the server
 * no longer returns, and then saves without triggering another sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using alroVel.User;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.IO;
using alroVel.Workout;

namespace alroVel.Workout.Passage
{
    /// <summary>
    /// Synchronization of list of all workout passes for given workout
    /// </summary>
    public class dravivioWorkoutPassageListSynchronizer : dravivioSynchronizer
    {
        dravivioWorkoutPassageList passList;
        dravivioApiOperationWorkoutPasses opPasses;
        
        public dravivioWorkoutPassageListSynchronizer(dravivioWorkoutPassageList list)
            : base(list)
        {
            passList = list;
        }

        protected override void DeallocOperations()
        {
            if (opPasses != null)
            {
                opPasses.onFinish -=opPasses_onFinish;
                opPasses = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get
            {
                // A sync counts as running while the passes operation is held; DeallocOperations
                // clears it.
                return opPasses != null;
            }
        }

        void opPasses_onFinish(dravivioApiOperation op)
        {
            if (!op.Success || opPasses.Result == null)
            {
                SynchronizationFail();
                return;
            }

            // Working copy of the local passes. Every pass matched by a server pass is struck off,
            // so whatever remains at the end is stale and gets removed from the list.
            List<dravivioWorkoutPass> passInItemList = new List<dravivioWorkoutPass>(passList);
            foreach (var wNet in opPasses.Result)
            {
                if (passInItemList.Count(obj => obj.ActivityID == wNet.ActivityID) == 0)
                {
                    passList.Add(wNet);
                    continue;
                }
                dravivioWorkoutPass wLoc = passInItemList.First(obj => obj.ActivityID == wNet.ActivityID);
                dravivioUpdateHelper.UpdateFromObject(wLoc, wNet);
                passInItemList.Remove(wLoc);
            }
            while (passInItemList.Count > 0)
            {
                passList.Remove(passInItemList[0]);
                passInItemList.RemoveAt(0);
            }

            passList.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // If the base check refuses the start, no operation is created and false is returned.
            if (!base.Synchronize())
                return false;

            opPasses = new dravivioApiOperationWorkoutPasses(passList.ListOwner, passList.WorkoutID, 0);
            
            opPasses.onFinish += opPasses_onFinish;
            opPasses.Start();
            return true;
        }
    }
}
