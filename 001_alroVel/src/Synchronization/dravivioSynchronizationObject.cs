/*
 * Base for stored objects that synchronize themselves and a tree of sub-objects. Synchronize
 * starts the object's own synchronizer when its period has passed, then starts each sub-object,
 * recording every started item in syncRunningItems. Each finish, success or failure, comes back
 * through subObj_SynchronizationFinished, and once the list is empty the object raises its own
 * SynchronizationFinished, with false if any item failed during that round. A successful own run
 * stamps LastSynchronizationTimestamp, while Save clears it and advances UpdateTimestamp so the
 * object is due again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using System.Xml.Schema;
using log4net;

namespace alroVel.Synchronization
{
    public abstract class dravivioSynchronizationObject : dravivioStorableObject, dravivioISynchronizable
    {
        //one day synchronization period in seconds
        public const long SYNC_PERIOD_GENERAL = 86400;

        /// <summary>
        /// Created on first use by CreateSynchronizer in descendants; while it is null, only the
        /// sub-objects can do any work.
        /// </summary>
        protected dravivioSynchronizer _synchronizer;
        private bool syncDisabled;
        protected dravivioWeakEvent<dravivioSynchronizableFinishAction> _SynchronizationFinished = new dravivioWeakEvent<dravivioSynchronizableFinishAction>();
        /// <summary>
        /// Set when any tracked item reports failure during a round; it is read and reset when the
        /// last item finishes, so one failure makes the whole round report false.
        /// </summary>
        private bool waitError;
        /// <summary>
        /// MinValue means never synchronized, which makes ShouldSynchronizeSelf true on the next
        /// check.
        /// </summary>
        private DateTime _lastSynchronizationTimestamp = DateTime.MinValue;
        /// <summary>
        /// MinValue means unspecified; MarkToUpdate resets to it, and UpdateTimestampSpecified
        /// reports it, which XmlSerializer uses to decide whether to write UpdateTimestamp.
        /// </summary>
        private Int64 _updateTimestamp = Int64.MinValue;

        public event dravivioSynchronizableFinishAction SynchronizationFinished
        {
            add { _SynchronizationFinished += value; }
            remove { _SynchronizationFinished -= value; }
        }

        protected virtual void CreateSynchronizer()
        {
            //do in descendats
        }

        [XmlIgnore]
        public DateTime LastSynchronizationTimestamp
        {
            get
            {
                return _lastSynchronizationTimestamp;
            }
        }

        public Int64 UpdateTimestamp
        {
            get
            {
                return _updateTimestamp;
            }
            set
            {
                _updateTimestamp = value;
            }
        }

        [XmlIgnore]
        public bool UpdateTimestampSpecified
        {
            get
            {
                return _updateTimestamp != Int64.MinValue;
            }
        }

        /// <summary>
        /// With clearToNow the stamp is set to now, deferring the next self-synchronization by a
        /// full period; otherwise the object is due at once.
        /// </summary>
        public void ClearLastSynchronizationTimestamp(bool clearToNow = false)
        {
            if (clearToNow)
                _lastSynchronizationTimestamp = DateTime.Now;
            else
                _lastSynchronizationTimestamp = DateTime.MinValue;
        }

        /// <summary>
        /// Due when more than SynchronizationPeriod has passed since the last success; with the
        /// default one-day period, a success at 08:00 makes the object due again just after 08:00
        /// the next day.
        /// </summary>
        protected virtual bool ShouldSynchronizeSelf()
        {
            TimeSpan diff = DateTime.Now.Subtract(LastSynchronizationTimestamp);
            //Check if system clock has not been set to earlier
            if (diff < TimeSpan.Zero)
                return true;

            return (diff > SynchronizationPeriod);
        }

        //return true if has something for synchronize in self or in some subobjects
        [XmlIgnore]
        public bool ShouldBySynchronized
        {
            get
            {
                // True when this object or any sub-object, recursively through their own
                // ShouldBySynchronized, has work; once it is true, the || short-circuits and later
                // sub-objects are not queried.
                bool wasChange = ShouldSynchronizeSelf();

                //check other objects
                dravivioISynchronizable[] subObjects = SubSyncObjects;
                if (subObjects != null)
                {
                    foreach (dravivioISynchronizable subObj in subObjects)
                    {
                        if (subObj != null)
                            wasChange = wasChange || subObj.ShouldBySynchronized;
                    }
                }

                return wasChange;
            }
        }

        [XmlIgnore]
        public virtual TimeSpan SynchronizationPeriod
        {
            get
            {
                return TimeSpan.FromSeconds(SYNC_PERIOD_GENERAL); //one day
            }
        }

        /// <summary>
        /// Copying values is handed to the update helper; the id-carrying subclass extends this to
        /// adopt a server id.
        /// </summary>
        public virtual void UpdateFromObject(dravivioSynchronizationObject obj)
        {
            //UPDATE HELPER VERSION
            dravivioUpdateHelper.UpdateFromObject(this, obj);
        }

        public virtual bool SynchronizationRunning
        {
            get
            {
                if (_synchronizer == null)
                    return false;
                //check synchronization object, if it has not been (for any reason) allocated
                return _synchronizer.SynchronizationRunning;
            }
        }

        public void MarkToUpdate()
        {
            UpdateTimestamp = Int64.MinValue;
        }

        #region Synchronization

        private List<dravivioISynchronizable> syncRunningItems = new List<dravivioISynchronizable>();

        /// <summary>
        /// Returns true if anything started: the own synchronizer only when due and not disabled,
        /// then each sub-object not already tracked; a sub-object whose Synchronize returns false
        /// is untracked and unsubscribed at once, so the list holds only items whose finish is
        /// awaited.
        /// </summary>
        public bool Synchronize()
        {
            bool workStart = false;

            if (ShouldSynchronizeSelf() && !SynchronizationDisabled)
            {
                workStart = SynchronizeSelf();
            }

            if (SubSyncObjects != null)
            {
                // The finish handler takes the same lock, so tracking changes and finish callbacks
                // do not interleave.
                lock (syncRunningItems)
                {
                    foreach (dravivioISynchronizable subObj in SubSyncObjects)
                    {
                        // Skipping sub-objects that are already tracked keeps one from being
                        // started twice while its earlier run is pending.
                        if ((subObj != null) && (!syncRunningItems.Contains(subObj)))
                        {
                            subObj.SynchronizationFinished += subObj_SynchronizationFinished;
                            // Listed before the start, so a sub-object finishing at once is counted.
                            syncRunningItems.Add(subObj);
                            if (subObj.Synchronize())
                            {
                                workStart = true;
                            }
                            else
                            {
                                syncRunningItems.Remove(subObj);
                                subObj.SynchronizationFinished -= subObj_SynchronizationFinished;
                            }
                        }
                    } //foreach
                }//lock syncRunningItems
            }//if subSyncObj != null

            return workStart;

        } //Synchronize

        /// <summary>
        /// Returns false while the own synchronizer is running. Otherwise it creates the
        /// synchronizer if needed, attaches both handlers and lists this object before starting, so
        /// an immediate success or failure callback finds it in syncRunningItems; if the start is
        /// refused, all three steps are undone.
        /// </summary>
        protected virtual bool SynchronizeSelf()
        {
            if (SynchronizationRunning)
                return false;

            if (_synchronizer == null)
                CreateSynchronizer();
            if (_synchronizer != null)
            {
                Synchronizer.SynchronizationFailed += Synchronizer_SynchronizationFailed;
                Synchronizer.SynchronizationSuccess += Synchronizer_SynchronizationSuccess;

                lock (syncRunningItems)
                {
                    syncRunningItems.Add(this);
                    if (!_synchronizer.Synchronize())
                    {
                        syncRunningItems.Remove(this);
                        Synchronizer.SynchronizationFailed -= Synchronizer_SynchronizationFailed;
                        Synchronizer.SynchronizationSuccess -= Synchronizer_SynchronizationSuccess;
                        return false;
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// PrepeareForceSync clears the backoff and last-success time, so the synchronizer's own
        /// gate lets the start through; self and sub-objects then run, recursively for sub-objects,
        /// without the due-time and SynchronizationDisabled checks that Synchronize applies.
        /// </summary>
        public virtual bool ForceSynchronize()
        {
            //reset start up params for forcing sync
            if (_synchronizer != null)
                _synchronizer.PrepeareForceSync();

            //Forcing on self
            var workStart = SynchronizeSelf();

            //Forcing on subobjects
            if (SubSyncObjects != null)
            {
                lock (syncRunningItems)
                {
                    foreach (dravivioISynchronizable subObj in SubSyncObjects)
                    {
                        if ((subObj != null) && (!syncRunningItems.Contains(subObj)))
                        {
                            subObj.SynchronizationFinished += subObj_SynchronizationFinished;
                            // Listed before the start, so a sub-object finishing at once is counted.
                            syncRunningItems.Add(subObj);
                            if (subObj.ForceSynchronize())
                            {
                                workStart = true;
                            }
                            else
                            {
                                syncRunningItems.Remove(subObj);
                                subObj.SynchronizationFinished -= subObj_SynchronizationFinished;
                            }
                        }
                    } //foreach
                }//lock
            }
            return workStart;
        }

        #region SubSyncObject management

        /// <summary>
        /// Drops tracked items that are no longer running and unsubscribes them, except this
        /// object, whose finish arrives through the synchronizer events rather than
        /// SynchronizationFinished; it is called under the syncRunningItems lock.
        /// </summary>
        private void CheckRunningSync()
        {
            //check childs
            foreach (dravivioISynchronizable subSync in syncRunningItems.ToArray())
            {
                if (!subSync.SynchronizationRunning)
                {
                    syncRunningItems.Remove(subSync);
                    if (subSync != this)
                        subSync.SynchronizationFinished -= subObj_SynchronizationFinished;
                }
            }
        }

        /// <summary>
        /// Common end point for every tracked item, this object's own run included through the two
        /// handlers below. Example: self succeeds and one of two sub-objects fails, so waitError is
        /// set, and the last finish to arrive yields false and resets the flag for the next round.
        /// </summary>
        private void subObj_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            if (!success)
                waitError = true;

            if (log.IsDebugEnabled)
                log.Debug("Sync object finished class:" + syncObject.ToString() + " result:" + success.ToString());

            // Stays null while items remain, so no event is raised until the round is over.
            bool? result = null;
            lock (syncRunningItems)
            {
                if (syncRunningItems.Contains(syncObject))
                {
                    syncRunningItems.Remove(syncObject);
                    if (syncObject != this)
                        syncObject.SynchronizationFinished -= subObj_SynchronizationFinished;
                    CheckRunningSync();
                    if (syncRunningItems.Count == 0)
                    {
                        if (waitError)
                        {
                            waitError = false;
                            result = false;
                        }
                        else
                            result = true;
                    }
                }
            }
            // Raised outside the lock: a parent's handler takes the parent's lock, and a parent
            // holding it while starting this object must not wait on this one.
            if (result.HasValue)
                CallEvent(_SynchronizationFinished, this, result.Value);
        }

        #endregion
        #region Synchronizer handling

        /// <summary>
        /// The success time is stamped before reporting, so ShouldSynchronizeSelf treats the object
        /// as fresh for another period; both handlers are detached because each start attaches them
        /// anew.
        /// </summary>
        private void Synchronizer_SynchronizationSuccess(object sender, EventArgs e)
        {
            _lastSynchronizationTimestamp = DateTime.Now;
            if (_synchronizer != null)
            {
                Synchronizer.SynchronizationFailed -= Synchronizer_SynchronizationFailed;
                Synchronizer.SynchronizationSuccess -= Synchronizer_SynchronizationSuccess;
            }

            subObj_SynchronizationFinished(this, true);
        }


        /// <summary>
        /// Failure leaves LastSynchronizationTimestamp unchanged, so the object stays due and
        /// retries are paced by the synchronizer's backoff.
        /// </summary>
        private void Synchronizer_SynchronizationFailed(object sender, EventArgs e)
        {
            if (_synchronizer != null)
            {
                Synchronizer.SynchronizationFailed -= Synchronizer_SynchronizationFailed;
                Synchronizer.SynchronizationSuccess -= Synchronizer_SynchronizationSuccess;
            }

            subObj_SynchronizationFinished(this, false);
        }

        public dravivioSynchronizer Synchronizer
        {
            get
            {
                return _synchronizer;
            }
        }

        #endregion

        #endregion

        #region Storable Object implementation

        private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        /// <summary>
        /// Saving marks the object as changed: the sync stamp is cleared so it is due at once, and
        /// UpdateTimestamp becomes the current Unix time, or one more than the stored value when
        /// that is already at or past now, so it strictly increases; a stored 1000 with now at 1000
        /// gives 1001.
        /// </summary>
        public override void Save()
        {
            ClearLastSynchronizationTimestamp();

            Int64 timeNow = DateTimeHelper.ToUnixTimestamp(DateTime.Now);

            if (_updateTimestamp >= timeNow)
                _updateTimestamp = _updateTimestamp + 1;
            else
                _updateTimestamp = timeNow;

            this.SaveWithoutSynchronization();
        }

        /// <summary>
        /// Persists through the storable base without touching either timestamp; Save also ends
        /// here.
        /// </summary>
        public virtual void SaveWithoutSynchronization()
        {
            base.Save();
        }

        #endregion

        protected dravivioSynchronizationObject()
        {

        }

        #region Properties

        /// <summary>
        /// Null by default, meaning no sub-objects; null entries in a returned array are skipped
        /// everywhere they are walked.
        /// </summary>
        [XmlIgnore]
        public virtual dravivioISynchronizable[] SubSyncObjects
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Blocks only the due-time path in Synchronize; ForceSynchronize does not check it.
        /// </summary>
        [XmlIgnore]
        public bool SynchronizationDisabled
        {
            get
            {
                return syncDisabled;
            }
            set
            {
                syncDisabled = value;
            }
        }
        #endregion
    }
}
