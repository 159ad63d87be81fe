/*
 * Reconciles a user's local bike list with the server. Synchronize fetches the server list, and
 * its finish handler merges newer server copies, adds unknown server bikes, removes local bikes
 * the server no longer has, and queues create, update and delete operations. The queue runs one
 * operation at a time: each finish handler calls AfterOperationDone, which removes the finished
 * operation and starts the next. When the queue is empty it reports success or failure depending
 * on the failure count. Bike ids waiting for deletion are held in idsToDelete and confirmed
 * through the BikeDeleteConfirmed event.
 */
using alroVel.Api;
using alroVel.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.User.Bike
{
    public class dravivioBikeListSynchronizer : dravivioSynchronizer
    {
        public delegate void BikeIDDeleteConfirmAction(int bikeID);
        /// <summary>
        /// Handlers are kept in a weak event wrapper and raised through CallEvent.
        /// </summary>
        private dravivioWeakEvent<BikeIDDeleteConfirmAction> _BikeDeleteConfirmed;
        public event BikeIDDeleteConfirmAction BikeDeleteConfirmed
        {
            add { _BikeDeleteConfirmed += value; }
            remove { _BikeDeleteConfirmed -= value; }
        }

        private dravivioBikeList bikeList;
        /// <summary>
        /// Server ids the user deleted locally. Each one is deleted on the server if the server
        /// still lists it, or confirmed directly when it is already gone.
        /// </summary>
        private List<int> idsToDelete = new List<int>();
        /// <summary>
        /// Queued operations. Only the first one runs at any time, and a non-empty list counts as a
        /// running synchronization.
        /// </summary>
        private List<dravivioApiOperation> operations = new List<dravivioApiOperation>();

        private int failCounter;

        private dravivioApiOperationGetBikeList opGetList;


        public dravivioBikeListSynchronizer(dravivioBikeList bikeList)
            : base(bikeList)
        {
            this.bikeList = bikeList;
        }

        /// <summary>
        /// Ignored while a synchronization runs, so the pending-delete list cannot change under the
        /// finish handlers.
        /// </summary>
        public void SetUpIDsToDelete(int[] ids)
        {
            if (SynchronizationRunning) return;
            idsToDelete.Clear();
            idsToDelete.AddRange(ids);
        }

        public override void StopSynchronization()
        {
            DeallocOperations();
            base.StopSynchronization();
        }

        /// <summary>
        /// Unsubscribes the handler of every operation before dropping the references, so an
        /// operation that finishes later no longer calls into this synchronizer.
        /// </summary>
        protected override void DeallocOperations()
        {
            if (opGetList != null)
            {
                opGetList.onFinish -= opGetList_onFinish;
                opGetList = null;
            }
            foreach (dravivioApiOperation baseOp in operations)
            {
                var opCreate = baseOp as dravivioApiOperationCreateBike;
                var opDelete = baseOp as dravivioApiOperationDeleteBike;
                var opUpdate = baseOp as dravivioApiOperationSetBike;

                if (opCreate != null)
                    opCreate.onFinish -= opCreate_onFinish;

                if (opDelete != null)
                    opDelete.onFinish -= opDelete_onFinish;

                if (opUpdate != null)
                    opUpdate.onFinish -= opUpdate_onFinish;
            }
            operations.Clear();
        }

        public override bool SynchronizationRunning
        {
            get
            {
                return (opGetList != null || operations.Count > 0);
            }
        }

        public override Boolean Synchronize()
        {
            if (!base.Synchronize()) return false;

            if (bikeList.ListOwner.CreatedLocaly) return false; // do not sync before logged in

            opGetList = new dravivioApiOperationGetBikeList(bikeList.ListOwner);
            opGetList.onFinish += opGetList_onFinish;
            opGetList.Start();

            return true;
        }

        void opGetList_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            // The snapshot is used for membership tests and for the final loop, which removes
            // entries from the field while iterating over this copy.
            int[] idsToDelete = this.idsToDelete.ToArray();
            // An empty server list gets a default bike added locally unless a locally created bike
            // already waits for upload; it is created-locally, so the loop below queues its upload.
            if (opGetList.Result.Count <= 0 && !bikeList.Cast<dravivioBike>().Any(b => b.CreatedLocaly))
            {
                dravivioLogger.GetLogger(this).Error("User has no bike, autocreating a bike, userId:" + bikeList.ListOwner.Id);
                bikeList.Add(dravivioBikeFactory.CreateDefaultBike());
            }

            // A server bike unknown locally is deleted on the server if it is pending deletion,
            // and added otherwise. For a known bike the later UpdateTimestamp wins. Example:
            // server 200 against local 150 merges the server copy; server 150 against local 200
            // queues a PUT; equal timestamps do nothing.
            foreach (dravivioBike bike in opGetList.Result)
            {
                dravivioBike localCopy = bikeList.GetBikeByID(bike.Id);
                if (localCopy == null)
                {
                    if (idsToDelete.Contains(bike.Id))
                    {
                        var opDelete = new dravivioApiOperationDeleteBike(bikeList.ListOwner, bike.Id);
                        opDelete.onFinish += opDelete_onFinish;
                        operations.Add(opDelete);
                    }
                    else
                    {
                        bikeList.Add(bike);
                    }
                    continue;
                }

                if (bike.UpdateTimestamp > localCopy.UpdateTimestamp)
                {
                    localCopy.UpdateFromObject(bike);

                    // After a newer server copy is merged, the cached entry for its avatar URL is
                    // invalidated.
                    if (!string.IsNullOrEmpty(localCopy.AvatarURL))
                        Cache.dravivioURLCache.LastInstance.InvalidateURL(localCopy.AvatarURL);
                }
                else if (bike.UpdateTimestamp < localCopy.UpdateTimestamp)
                {
                    var opSet = new dravivioApiOperationSetBike(bikeList.ListOwner, localCopy);
                    opSet.onFinish += opUpdate_onFinish;
                    operations.Add(opSet);
                }
            }

            List<dravivioBike> bikesToDelete = new List<dravivioBike>();
            // Locally created bikes are queued for upload. Other local bikes missing from the
            // server list are collected and removed after the loop, so bikeList is not changed
            // while it is being enumerated.
            foreach (dravivioBike localBike in bikeList)
            {
                if (localBike.CreatedLocaly)
                {
                    var opCreate = new dravivioApiOperationCreateBike(bikeList.ListOwner, localBike);
                    opCreate.onFinish += opCreate_onFinish;
                    operations.Add(opCreate);
                }
                else if (opGetList.Result.GetBikeByID(localBike.Id) == null)
                {
                    bikesToDelete.Add(localBike);
                }
            }

            foreach (dravivioBike bikeToDelete in bikesToDelete)
            {
                bikeList.Remove(bikeToDelete);
                CallEvent(_BikeDeleteConfirmed, bikeToDelete.Id);
            }

            // A pending id the server no longer lists is confirmed at once and dropped from the
            // pending list.
            foreach (int id in idsToDelete)
                if (opGetList.Result.GetBikeByID(id) == null)
                {
                    CallEvent(_BikeDeleteConfirmed, id);
                    this.idsToDelete.Remove(id);
                }

            // Passing null starts the first queued operation, or ends the synchronization at once
            // when nothing was queued.
            failCounter = 0;
            AfterOperationDone(null);
        }

        void AfterOperationDone(dravivioApiOperation op)
        {
            if (op != null)
            {
                // A failed operation is counted but does not stop the queue. Example: of three
                // operations the second fails; all three still run, failCounter ends at 1, and
                // SynchronizationFail is called.
                if (!op.Success) failCounter++;
                operations.Remove(op);
            }

            if (operations.Count > 0)
            {
                operations[0].Start();
            }
            else
            {
                if (failCounter == 0)
                    SynchronizationSucceed();
                else
                    SynchronizationFail();
            }
        }

        /// <summary>
        /// Ids still pending at success are confirmed again, and the list is then saved without
        /// triggering another synchronization.
        /// </summary>
        protected override void SynchronizationSucceed()
        {
            foreach (int id in idsToDelete)
                CallEvent(_BikeDeleteConfirmed, id);
            bikeList.SaveWithoutSynchronization();
            base.SynchronizationSucceed();
        }

        void opCreate_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                AfterOperationDone(op);
                return;
            }

            dravivioApiOperationCreateBike opCreate = (dravivioApiOperationCreateBike)op;
            // BikeToUpload is the same instance held in bikeList, so the server id and last-update
            // land directly on the listed bike.
            opCreate.BikeToUpload.Id = opCreate.Result.Id;
            opCreate.BikeToUpload.UpdateTimestamp = opCreate.Result.Lastupdate;

            AfterOperationDone(op);
        }

        void opUpdate_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                AfterOperationDone(op);
                return;
            }

            dravivioApiOperationSetBike opUpdate = (dravivioApiOperationSetBike)op;
            // A successful PUT clears AvatarChanged and stores the returned long as the bike's
            // timestamp.
            opUpdate.BikeToUpdate.AvatarChanged = false;
            opUpdate.BikeToUpdate.UpdateTimestamp = opUpdate.Result;

            AfterOperationDone(op);
        }

        void opDelete_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                AfterOperationDone(op);
                return;
            }
            dravivioApiOperationDeleteBike opDelete = (dravivioApiOperationDeleteBike)op;
            // The id leaves the pending list and is confirmed only on success, so a failed delete
            // stays pending for the next run.
            idsToDelete.Remove(opDelete.BikeID);
            CallEvent(_BikeDeleteConfirmed, opDelete.BikeID);

            AfterOperationDone(op);
        }

    }
}
