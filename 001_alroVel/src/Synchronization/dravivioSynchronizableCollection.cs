/*
 * A generic change-notifying collection that turns item saves into its own save and runs
 * synchronization rounds over itself and the children returned by SubSyncObjects. Synchronize or
 * ForceSynchronize starts a round: this object enters syncRunningItems through SynchronizeSelf,
 * and each child that starts is added too, all under a lock on that list. Synchronizer success or
 * failure events and each child's SynchronizationFinished lead to subObj_SynchronizationFinished.
 * That method drops finished entries and, once the list is empty, stores lastSyncresult and raises
 * SynchronizationFinished. Synchronize(bool) polls until that point, and descendants supply the
 * synchronizer and children by overriding CreateSynchronizer and SubSyncObjects.
 */
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace alroVel.Synchronization {
    public class dravivioSynchronizableCollection<T> :
        dravivioCollectionNotificator<T>,
        dravivioISynchronizable
    {
        private dravivioWeakEvent<dravivioStorageAction> _onSave = new dravivioWeakEvent<dravivioStorageAction>();
        public event dravivioStorageAction onSave {
            add {
                _onSave += value;
            }
            remove {
                _onSave -= value;
            }
        }

        private dravivioWeakEvent<dravivioSynchronizableFinishAction> _SynchronizationFinished = new dravivioWeakEvent<dravivioSynchronizableFinishAction>();

        public event dravivioSynchronizableFinishAction SynchronizationFinished {
            add {
                _SynchronizationFinished += value;
            }
            remove {
                _SynchronizationFinished -= value;
            }
        }

        /// <summary>
        /// Stays null until an override of CreateSynchronizer sets it; while null, SynchronizeSelf
        /// returns false and SynchronizationRunning reports false.
        /// </summary>
        protected dravivioSynchronizer _synchronizer = null;
        /// <summary>
        /// MinValue marks "never synchronized", so the first ShouldSynchroizedSelf check finds the
        /// span since then far above the period and reports due.
        /// </summary>
        private DateTime _lastSynchronizationTimeStamp = DateTime.MinValue;

        protected dravivioUser listOwner = null;
        [XmlIgnore]
        public virtual dravivioUser ListOwner {
            get {
                return listOwner;
            }
        }

        public dravivioSynchronizableCollection() : this(null) {
        }

        /// <summary>
        /// The owner is set before CreateSynchronizer runs, so a descendant's synchronizer can use it.
        /// </summary>
        public dravivioSynchronizableCollection(dravivioUser listOwner) {
            this.listOwner = listOwner;
            CreateSynchronizer();
        }

        /// <summary>
        /// An empty collection in place of null.
        /// </summary>
        public static dravivioSynchronizableCollection<T> NullToEmpty(dravivioSynchronizableCollection<T> c) {
            return c ?? new dravivioSynchronizableCollection<T>();
        }

        #region Storage Operations
        /// <summary>
        /// Items implementing dravivioIStorable are subscribed so their saves propagate; items of
        /// other types are stored without a subscription.
        /// </summary>
        public override void Add(T item) {
            base.Add(item);
            dravivioIStorable storeObject = item as dravivioIStorable;
            if (storeObject != null) {
                // The subscription lets a save of the item run storeObject_onSave, so saves bubble
                // up through nested collections.
                storeObject.onSave += storeObject_onSave;
            }
        }

        // Insert an item at a specific position:
        public override void Insert(int index, T item) {
            base.Insert(index, item);
            dravivioIStorable storeObject = item as dravivioIStorable;
            if (storeObject != null) {
                storeObject.onSave += storeObject_onSave;
            }
        }

        // Remove an item.
        public override bool Remove(T item) {
            // The handler is detached only when the item was actually found and removed.
            if (base.Remove(item)) {
                dravivioIStorable storeObject = item as dravivioIStorable;
                if (storeObject != null) {
                    storeObject.onSave -= storeObject_onSave;
                }
                return true;
            }
            return false;
        }

        protected virtual void storeObject_onSave(dravivioIStorable storageObject) {
            // Save resets the timestamp to MinValue, so a saved item makes this collection due at
            // its next check and also raises this collection's onSave.
            this.Save();
        }
        #endregion

        #region Synchronization
        #region State
        public DateTime LastSynchronizationTimestamp {
            get {
                return _lastSynchronizationTimeStamp;
            }
        }

        /// <summary>
        /// Example: last sync at 10:00, period 24 h, now 11:00 the next day gives 25 h &gt; 24 h,
        /// so due. A negative span (timestamp later than now) also counts as due.
        /// </summary>
        protected virtual Boolean ShouldSynchroizedSelf() {
            TimeSpan timeSinceLastSync =
                DateTime.Now.Subtract(LastSynchronizationTimestamp);
            if (timeSinceLastSync.TotalSeconds < 0) return true;
            return (timeSinceLastSync > SynchronizationPeriod);
        }

        public Boolean ShouldBySynchronized {
            get {
                Boolean shouldBeSync = ShouldSynchroizedSelf();
                if (SubSyncObjects != null) {
                    foreach (dravivioISynchronizable subSyncObj in SubSyncObjects) {
                        if (subSyncObj != null) {
                            // Once shouldBeSync is true, || skips the remaining children's
                            // getters; each child answers recursively for its own children.
                            shouldBeSync = shouldBeSync || subSyncObj.ShouldBySynchronized;
                        }
                    }
                }
                return shouldBeSync;
            }
        }

        public virtual TimeSpan SynchronizationPeriod {
            get {
                // 86,400 seconds, one day; descendants override for another period.
                return TimeSpan.FromSeconds(1 * 60 * 60 * 24);
            }
        }

        public bool SynchronizationRunning {
            get {
                return _synchronizer != null ? _synchronizer.SynchronizationRunning : false;
            }            
        }

        public dravivioSynchronizer Synchronizer {
            get {
                return _synchronizer;
            }
        }

        protected virtual void CreateSynchronizer() {
        }
        #endregion State

        #region Methods
        public bool ForceSynchronize() {
            if(_synchronizer != null) {
                // Runs before the lock and before SynchronizeSelf.
                _synchronizer.PrepeareForceSync();
            }
            // The lock is held until every child is registered, so an own sync finishing at once
            // cannot end the round before the children started.
            lock (syncRunningItems) {
            // Unlike Synchronize(), this skips both the due check and SynchronizationDisabled.
            bool synced = this.SynchronizeSelf();
            if (SubSyncObjects != null) {
                {
                    foreach (dravivioISynchronizable subSyncObj in SubSyncObjects) {
                        // A child already registered from a round in progress is not started a
                        // second time.
                        if (subSyncObj != null && !syncRunningItems.Contains(subSyncObj)) {
                            // Subscribing and registering before the child starts means a finish
                            // reported at once is still matched by the Contains check in the
                            // handler.
                            subSyncObj.SynchronizationFinished += subObj_SynchronizationFinished;
                            syncRunningItems.Add(subSyncObj);
                            if (subSyncObj.ForceSynchronize()) {
                                synced = true;
                            } else {
                                // A child that did not start is unregistered so it cannot keep the
                                // wait in Synchronize(bool) looping.
                                syncRunningItems.Remove(subSyncObj);
                                subSyncObj.SynchronizationFinished -=
                                subObj_SynchronizationFinished;
                            }
                        }
                    }
                }
            }
            // True when this object or at least one child started.
            return synced;
            }
        }

        /// <summary>
        /// Holds the objects of the current round and is also the lock object for all round state,
        /// including lastSyncresult.
        /// </summary>
        private List<dravivioISynchronizable> syncRunningItems = new List<dravivioISynchronizable>();
        /// <summary>
        /// With force false and nothing due, no round starts and the result is true; with force
        /// true and nothing started, the result is false.
        /// </summary>
        public async Task<bool> Synchronize(bool force) {
            if (force) {
                if (!ForceSynchronize()) {
                    return false;
                }
            } else {
                if (!Synchronize()) {
                    return true;
                }
            }
            // Polls every 5 ms until the round just started, own sync and children, has ended; a
            // thread-pool thread is held for the whole wait.
            await Task.Run(() => {
                // The wait ends only when the own synchronizer is idle and every registered entry
                // has been removed.
                while (this.SynchronizationRunning || syncRunningItems.Count > 0) {
                    Thread.Sleep(5);
                }
            });
            // Set on the finish path under the lock, so taking it waits until the outcome is in.
            lock (syncRunningItems) {
                return lastSyncresult;
            }
        }

        public Boolean Synchronize() {
            Boolean synced = false;
            lock (syncRunningItems) {
            // SynchronizationDisabled blocks only the own sync; children are still asked through
            // their own Synchronize.
            if (ShouldSynchroizedSelf() && !SynchronizationDisabled) {
                synced = SynchronizeSelf();
            }
            if (SubSyncObjects != null) {
                {
                    foreach (dravivioISynchronizable subSyncObj in SubSyncObjects) {
                        if (subSyncObj != null && !syncRunningItems.Contains(subSyncObj)) {
                            subSyncObj.SynchronizationFinished += subObj_SynchronizationFinished;
                            syncRunningItems.Add(subSyncObj);
                            // The child's Synchronize applies its own due and disabled checks.
                            if (subSyncObj.Synchronize()) {
                                synced = true;
                            } else {
                                syncRunningItems.Remove(subSyncObj);
                                subSyncObj.SynchronizationFinished -= 
                                    subObj_SynchronizationFinished;
                            }
                        }
                    }
                }
            }
            return synced;
            }
        }

        /// <summary>
        /// Called under the lock from the finish handler; it also drops entries, this object
        /// included, whose SynchronizationRunning is already false without a finish notice.
        /// </summary>
        private void CheckRunningSync() {
            foreach (dravivioISynchronizable syncItem in  syncRunningItems.ToArray()) {
                if (!syncItem.SynchronizationRunning) {
                    syncRunningItems.Remove(syncItem);
                    if (syncItem != this) {
                        // This object never subscribes to its own event; its finish arrives
                        // through the synchronizer handlers.
                        syncItem.SynchronizationFinished -= subObj_SynchronizationFinished;
                    }
                }
            }
        }

        /// <summary>
        /// Sticky within a round: one failure makes the whole round fail. Example: child A fails,
        /// then child B succeeds last, so B's call finds waitError true and sets lastSyncresult
        /// false.
        /// </summary>
        private bool waitError = false;
        private bool lastSyncresult = false;
        private void subObj_SynchronizationFinished(dravivioISynchronizable syncObject,
            bool success) {
            if (!success) {
                this.waitError = true;
            }
            bool result;
            lock (syncRunningItems) {
                // Duplicate or late notices from objects not in the current round are ignored.
                if (!syncRunningItems.Contains(syncObject)) {
                    return;
                }
                syncRunningItems.Remove(syncObject);
                if (syncObject != this) {
                    syncObject.SynchronizationFinished -= subObj_SynchronizationFinished;
                }
                CheckRunningSync();
                // Only the call that empties the list settles the result and raises the event.
                if (syncRunningItems.Count > 0) {
                    return;
                }
                if (waitError) {
                    waitError = false;
                    lastSyncresult = false;
                } else {
                    lastSyncresult = true;
                }
                result = lastSyncresult;
            }
            // Raised outside the lock: a parent's handler takes the parent's lock, and a parent
            // holding it while starting this object must not wait on this one.
            this.CallEvent(_SynchronizationFinished, this, result);
        }

        public virtual bool SynchronizeSelf() {
            if (SynchronizationRunning) return false;
            // The synchronizer can be created lazily here if the constructor's call left it null.
            if (_synchronizer == null) CreateSynchronizer();
            if (_synchronizer != null) {
                // Handlers are attached before the start so a completion reported at once is not
                // missed.
                Synchronizer.SynchronizationFailed += Synchronizer_SynchronizationFailed;
                Synchronizer.SynchronizationSuccess += Synchronizer_SynchronizationSuccess;
                // A completion on another thread blocks on this lock in
                // subObj_SynchronizationFinished until this object is registered.
                lock (syncRunningItems) {
                    syncRunningItems.Add(this);
                    // If the synchronizer does not start, the registration and both handlers are
                    // undone so no stale entry blocks the round.
                    if (!_synchronizer.Synchronize()) {
                        syncRunningItems.Remove(this);
                        Synchronizer.SynchronizationFailed -= Synchronizer_SynchronizationFailed;
                        Synchronizer.SynchronizationSuccess -= Synchronizer_SynchronizationSuccess;
                        return false;
                    }
                    return true;
                }
            } 
            return false;            
        }

        private void Synchronizer_SynchronizationSuccess(object sender,
            EventArgs e) {
            // The timestamp advances only on success; after a failure the collection stays due.
            _lastSynchronizationTimeStamp = DateTime.Now;
            if (_synchronizer != null) {
                Synchronizer.SynchronizationFailed -= Synchronizer_SynchronizationFailed;
                Synchronizer.SynchronizationSuccess -= Synchronizer_SynchronizationSuccess;
            }
            // Own completion takes the same path as a child's, so both end the round the same way.
            subObj_SynchronizationFinished(this, true);
        }

        private void Synchronizer_SynchronizationFailed(object sender,
            EventArgs e) {
            if (_synchronizer != null) {
                Synchronizer.SynchronizationFailed -= Synchronizer_SynchronizationFailed;
                Synchronizer.SynchronizationSuccess -= Synchronizer_SynchronizationSuccess;
            }
            subObj_SynchronizationFinished(this, false);
        }
        #endregion
        #endregion Synchronization

        #region Storage
        /// <summary>
        /// MinValue makes the collection due at once; Now postpones the next sync by a full period.
        /// </summary>
        public void ClearLastSynchronizationTimestamp(bool toNow = false) {
            _lastSynchronizationTimeStamp = toNow ? DateTime.Now : DateTime.MinValue;
        }

        public void Save() {
            // Resetting to MinValue makes the collection due at its next check;
            // SaveWithoutSynchronization raises the same event but keeps the timestamp.
            _lastSynchronizationTimeStamp = DateTime.MinValue;
            this.CallEvent(_onSave, this);
        }

        public void SaveWithoutSynchronization() {
            this.CallEvent(_onSave, this);

        }

        [XmlIgnore]
        public virtual dravivioISynchronizable[] SubSyncObjects {
            get {
                // Null means no children; every loop over SubSyncObjects checks for it.
                return null;
            }
        }

        /// <summary>
        /// Read only by Synchronize(); ForceSynchronize ignores it.
        /// </summary>
        private bool syncDisabled = false;
        [XmlIgnore]
        public bool SynchronizationDisabled {
            get {
                return syncDisabled;                
            }
            set {
                syncDisabled = value;
            }
        }

        public dravivioEditFingerPrint CreateEditFingerPrint() {
            return new dravivioEditFingerPrint(this);
        }

        public Boolean ShouldBeSaved(dravivioEditFingerPrint prevStateFingerprint) {
            // Depends on dravivioEditFingerPrint.Equals: any difference from the earlier
            // fingerprint means the collection needs saving.
            Boolean hasBeenEdited = !CreateEditFingerPrint().Equals(prevStateFingerprint);
            return hasBeenEdited;
        }
        #endregion
    }
}
