/*
 * Reconciles workout lists with the server. The favourites synchronizer first fetches the server's
 * favourites and compares them with the local list and its pending add and remove IDs. It applies
 * what it can decide locally and queues create, update, add and delete operations. These run one
 * after another through OperationDoneCheck, which starts the next queued operation after each
 * finish, and once the queue is empty saves the list and reports failure if any operation failed.
 * The popular synchronizer fetches workouts with an empty find request and mirrors the result into
 * its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using alroVel.Api;
using alroVel.Synchronization;


namespace alroVel.Workout
{
    public class dravivioWorkoutsMyListSynchronizer : dravivioSynchronizer
    {
        dravivioApiOperationWorkoutMyList opMyList;
        dravivioWorkoutMyList myList;
        /// <summary>
        /// Number of queued operations that failed in the current run; reset before the queue
        /// starts.
        /// </summary>
        int failCounter;

        public delegate void dravivioWorkoutsMyListSynchronizerIetmAction(dravivioWorkoutsMyListSynchronizer synchronizer, int itemID);
        /// <summary>
        /// Raised when the server confirms a workout is no longer a favourite; the list uses it to
        /// drop the ID from its pending removals.
        /// </summary>
        dravivioWeakEvent<dravivioWorkoutsMyListSynchronizerIetmAction> _WorkoutRemoveConfirmed;
        public event dravivioWorkoutsMyListSynchronizerIetmAction WorkoutRemoveConfirmed
        {
            add { _WorkoutRemoveConfirmed += value; }
            remove { _WorkoutRemoveConfirmed -= value; }
        }
        dravivioWeakEvent<dravivioWorkoutsMyListSynchronizerIetmAction> _WorkoutAddConfirmed;
        public event dravivioWorkoutsMyListSynchronizerIetmAction WorkoutAddConfirmed
        {
            add { _WorkoutAddConfirmed += value; }
            remove { _WorkoutAddConfirmed -= value; }
        }

        

        /// <summary>
        /// Queue of pending server calls. Only operations[0] is started at any time, and each
        /// operation is removed when it finishes.
        /// </summary>
        List<dravivioApiOperation> operations = new List<dravivioApiOperation>();

        public dravivioWorkoutsMyListSynchronizer(dravivioWorkoutMyList myList) : base(myList)
        {
            this.myList = myList;
        }

        protected override void DeallocOperations()
        {
            if (opMyList != null)
            {
                opMyList.onFinish -= opMyList_onFinish;
                opMyList = null;
            }
            // Unsubscribes each queued operation by its concrete type before dropping it, so none
            // of its finish handlers remain attached to this synchronizer.
            while (operations.Count > 0)
            {
                dravivioApiOperation op=operations[0];
                dravivioApiOperationWorkoutCreate opCreate;
                dravivioApiOperationWorkoutUpdate opUpdate;
                dravivioApiOperationWorkoutMyListItem opAddOrDelete;
                if ((opCreate=op as dravivioApiOperationWorkoutCreate) != null)
                    opCreate.onFinish -= opCreate_onFinish;
                if ((opAddOrDelete = op as dravivioApiOperationWorkoutMyListItem) != null)
                    opAddOrDelete.onFinish -= opAddOrDelete_onFinish;
                if ((opUpdate=op as dravivioApiOperationWorkoutUpdate) != null)
                    opUpdate.onFinish -= opUpdate_onFinish;

                operations.Remove(op);
            }
        }

        public override bool SynchronizationRunning
        {
            get
            {
                return opMyList != null || operations.Count > 0;
            }
        }

        void opMyList_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            // Pending IDs are copied as arrays here, so confirmations raised below, which shrink
            // the list's own pending lists, leave these snapshots unchanged.
            int[] notConfirmedRemoved = myList.NotConfirmedRemovedIDs;
            int[] notConfirmedAdded = myList.NotConfirmedAddedIDs;

            foreach (dravivioWorkout wNet in opMyList.Result)
            {
                // A server favourite missing locally is adopted and reported as an added
                // confirmation if it is not pending removal. If the user removed it locally, a
                // DELETE is queued to apply that removal on the server.
                if (myList.Count(obj => obj.Id == wNet.Id) == 0)
                {
                    if (!notConfirmedRemoved.Contains(wNet.Id))
                    {
                        myList.Add(wNet);
                        CallEvent(_WorkoutAddConfirmed, this, wNet.Id);
                    }
                    else
                    {
                        dravivioApiOperationWorkoutMyListItem opItem = new dravivioApiOperationWorkoutMyListItem(myList.ListOwner,
                            dravivioApiOperationWorkoutMyListItem.dravivioApiOperationWorkoutMyListItemType.DELETE, wNet.Id);
                        opItem.onFinish += opAddOrDelete_onFinish;
                        operations.Add(opItem);
                    }
                    continue;
                }
                //add confirmed
                if (notConfirmedAdded.Contains(wNet.Id))
                    CallEvent(_WorkoutAddConfirmed, this, wNet.Id);
                // Present on both sides, the newer copy wins. Example: a local UpdateTimestamp of
                // 200 against a server value of 150 queues an update sending the local copy, while
                // 150 against 200 copies the server data into the local object.
                dravivioWorkout wLoc = myList.First(obj => obj.Id == wNet.Id);
                if (wLoc.UpdateTimestamp > wNet.UpdateTimestamp)
                {
                    dravivioApiOperationWorkoutUpdate opUpdate = new dravivioApiOperationWorkoutUpdate(myList.ListOwner, wLoc);
                    opUpdate.onFinish += opUpdate_onFinish;
                    operations.Add(opUpdate);
                }
                else
                    wLoc.UpdateFromObject(wNet);
            }
            // Second pass over a copy of the local list, since items may be removed while
            // iterating. Local workouts absent on the server are created there if made locally,
            // re-added if their ID is pending addition, and otherwise dropped locally with a
            // removal confirmation.
            foreach (dravivioWorkout wLoc in myList.ToArray())
            {
                if (opMyList.Result.Count(obj => obj.Id == wLoc.Id) > 0)
                    continue;
                if (wLoc.CreatedLocaly)
                {
                    dravivioApiOperationWorkoutCreate opCreate = new dravivioApiOperationWorkoutCreate(myList.ListOwner, wLoc);
                    opCreate.onFinish += opCreate_onFinish;
                    operations.Add(opCreate);
                    continue;
                }
                // not remove, but add
                if (notConfirmedAdded.Contains(wLoc.Id))
                {
                    dravivioApiOperationWorkoutMyListItem opAdd = new dravivioApiOperationWorkoutMyListItem(myList.ListOwner,
                        dravivioApiOperationWorkoutMyListItem.dravivioApiOperationWorkoutMyListItemType.ADD, wLoc.Id);
                    opAdd.onFinish += opAddOrDelete_onFinish;
                    operations.Add(opAdd);
                    continue;
                }

                myList.Remove(wLoc);
                CallEvent(_WorkoutRemoveConfirmed, this, wLoc.Id);
            }
            // A pending removal whose ID the server no longer lists has already taken effect
            // there, so it is confirmed straight away.
            foreach (int delID in notConfirmedRemoved)
            {
                if (opMyList.Result.Count(obj => obj.Id == delID) == 0)
                    CallEvent(_WorkoutRemoveConfirmed, this, delID);
            }

            
            //synchronize myList with storage
            failCounter = 0;
            // Passing null counts no operation. It either starts the first queued call or, with an
            // empty queue, saves and succeeds at once.
            OperationDoneCheck(null);
        }

        void opCreate_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                OperationDoneCheck(op);
                return;
            }
            dravivioApiOperationWorkoutCreate opCreate = (dravivioApiOperationWorkoutCreate)op;
            // The server's ID and last-update timestamp are written onto the same workout object
            // held in the list.
            opCreate.WorkoutToCreate.UpdateTimestamp = opCreate.Result.Lastupdate;
            opCreate.WorkoutToCreate.Id = opCreate.Result.Id;
            OperationDoneCheck(op);
            
        }
        void opUpdate_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                OperationDoneCheck(op);
                return;
            }
            dravivioApiOperationWorkoutUpdate opUpdate = (dravivioApiOperationWorkoutUpdate)op;
            opUpdate.WorkoutToUpdate.UpdateTimestamp = opUpdate.Result;
            OperationDoneCheck(op);
        }
        /// <summary>
        /// Central step of the queue: it records a finished operation, removes it and starts the
        /// next. The run ends only when the queue is empty. A failure does not stop the remaining
        /// operations, but the whole run reports failure after the list is saved. Example: three
        /// queued calls with one failure finish with failCounter 1 and SynchronizationFail.
        /// </summary>
        void OperationDoneCheck(dravivioApiOperation op)
        {
            if (op != null)
            {
                if (!op.Success)
                    failCounter++;
                operations.Remove(op);
            }
            if (operations.Count == 0)
            {
                // Saved even on failure, so the results of the operations that did succeed are
                // kept.
                myList.SaveWithoutSynchronization();
                if (failCounter != 0)
                    SynchronizationFail();
                else
                    SynchronizationSucceed();
                return;
            }
            operations[0].Start();
        }

        void opAddOrDelete_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                OperationDoneCheck(op);
                return;
            }
            // A successful link call confirms the change it made, so the list can clear that ID
            // from its pending adds or removes.
            dravivioApiOperationWorkoutMyListItem opItem = (dravivioApiOperationWorkoutMyListItem)op;
            if (opItem.OperationType == dravivioApiOperationWorkoutMyListItem.dravivioApiOperationWorkoutMyListItemType.DELETE)
                CallEvent(_WorkoutRemoveConfirmed, this, opItem.WorkoutID);
            else
                CallEvent(_WorkoutAddConfirmed, this, opItem.WorkoutID);

            OperationDoneCheck(op);
           
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize())
                return false;

            // Only the list fetch starts here; the queued operations start from its finish
            // handler.
            opMyList = new dravivioApiOperationWorkoutMyList(myList.ListOwner);
            opMyList.onFinish += opMyList_onFinish;
            opMyList.Start();
            return true;
        }
    }
    
    /// <summary>
    /// Synchrniaztion of user last used workouts
    /// </summary>
    public class dravivioWorkoutsPopularSynchronizer : dravivioSynchronizer
    {
        dravivioApiOperationWorkoutFind opFind;
        dravivioSynchronizableCollection<dravivioWorkout> workoutList;
        public dravivioWorkoutsPopularSynchronizer() { }

        protected override void DeallocOperations()
        {
            if (opFind != null)
            {
                opFind.onFinish -= opFind_onFinish;
                opFind = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get
            {
                return opFind != null;
            }
        }

        void opFind_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }
            //synchronize workoutlist with workout lastly used and created datas
            List<dravivioWorkout> workInLocalList=new List<dravivioWorkout>(workoutList);
            // Same merge as the passage list, matched by Id: server-only workouts are added,
            // matches are updated in place and leftovers are removed.
            foreach (dravivioWorkout wNet in opFind.Result)
            {
                if (workInLocalList.Count(obj => obj.Id == wNet.Id) == 0)
                {
                    workoutList.Add(wNet);
                    continue;
                }
                dravivioWorkout wLoc = workInLocalList.First<dravivioWorkout>(obj => obj.Id == wNet.Id);
                wLoc.UpdateFromObject(wNet);
                workInLocalList.Remove(wLoc);
            }
            while (workInLocalList.Count > 0)
            {
                workoutList.Remove(workInLocalList[0]);
                workInLocalList.RemoveAt(0);
            }
            workoutList.SaveWithoutSynchronization();
            
            
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // The target list is taken before the base check so the finish handler can use it.
            workoutList = ObjectForSynchronization as dravivioSynchronizableCollection<dravivioWorkout>;
            if (!base.Synchronize())
                return false;

            
            dravivioWorkoutFindRequest req = new dravivioWorkoutFindRequest();
            
            opFind = new dravivioApiOperationWorkoutFind(workoutList.ListOwner, req);
            opFind.onFinish += opFind_onFinish;
            opFind.Start();


            return true;
        }
    }
}
