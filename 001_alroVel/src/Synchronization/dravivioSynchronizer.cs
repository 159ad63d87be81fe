/*
 * Base for the object that performs one synchronization run, with retry pacing. Synchronize
 * decides whether a run may start: it refuses while running, for 10 seconds after a success, and
 * inside an exponential backoff after each attempt. A run ends through SynchronizationSucceed or
 * SynchronizationFail, which free operations and raise the matching event; StopSynchronization
 * resets the backoff and reports failure.
 */
using System;
using System.Linq;

namespace alroVel.Synchronization
{
    public abstract class dravivioSynchronizer : dravivioEventRaiser
    {
        private dravivioWeakEvent<EventHandler> _SynchronizationSuccess = new dravivioWeakEvent<EventHandler>();
        public event EventHandler SynchronizationSuccess
        {
            add { _SynchronizationSuccess += value; }
            remove { _SynchronizationSuccess -= value; }
        }

        private dravivioWeakEvent<EventHandler> _SynchronizationFailed = new dravivioWeakEvent<EventHandler>();
        public event EventHandler SynchronizationFailed
        {
            add { _SynchronizationFailed += value; }
            remove { _SynchronizationFailed -= value; }
        }

        protected dravivioISynchronizable syncObject;
        /// <summary>
        /// Attempts since the last success or reset; it is the exponent of the backoff wait.
        /// </summary>
        protected int attemp = 0;
        //extra sync variables
        protected DateTime lastAttemp = DateTime.MinValue;
        protected DateTime lastSuccess = DateTime.MinValue;

        public dravivioSynchronizer() { }

        public virtual void PrepeareForceSync()
        {
            attemp = 0;

            lastAttemp = lastSuccess = DateTime.MinValue;
        }

        public dravivioSynchronizer(dravivioISynchronizable syncObject)
        {
            this.syncObject = syncObject;
        }

        public dravivioISynchronizable ObjectForSynchronization
        {
            get
            {
                return syncObject;
            }
            set
            {
                if (value == null)
                    throw new InvalidOperationException("Cannot setup zero object for synchronization");
                // Setting the same object again is allowed, but a different one throws, so a
                // synchronizer serves a single object.
                if (syncObject == value)
                    return;
                if (syncObject != null)
                    throw new InvalidOperationException("Synchronization object already set");
                syncObject = value;
            }
        }

        //return true if has start job
        public virtual bool Synchronize()
        {
            if (SynchronizationRunning)
                return false;

            double secondsFromSuccess = DateTime.Now.Subtract(lastSuccess).TotalSeconds;

            // The positive check lets a start through when the clock has gone back before
            // lastSuccess.
            if (secondsFromSuccess > 0 && secondsFromSuccess < 10)
                return false;

            //0 3 9 27 81 243 729 2187 6561 14400
            if ((DateTime.Now >= lastAttemp) && (DateTime.Now < (lastAttemp.AddSeconds(Math.Min(Math.Pow(3, attemp), 4 * 60 * 60)))))
                return false;

            // The backoff waits min(3^attemp, 14400) seconds after the last attempt: at attemp 3
            // the next start waits 27 seconds, and from attemp 9 on, 3^9 = 19683 is capped at four
            // hours; a clock set back before lastAttemp lets a start through.
            attemp++;
            lastAttemp = DateTime.Now;
            return true;
        }

        protected virtual void DeallocOperations()
        {
        }

        protected virtual void SynchronizationFail()
        {
            DeallocOperations();
            CallEvent(_SynchronizationFailed, this, null);
        }

        /// <summary>
        /// Success clears the backoff and opens the 10-second quiet window before the handlers run.
        /// </summary>
        protected virtual void SynchronizationSucceed()
        {
            attemp = 0;
            lastAttemp = DateTime.MinValue;
            lastSuccess = DateTime.Now;
            DeallocOperations();
            CallEvent(_SynchronizationSuccess, this, null);
        }


        /// <summary>
        /// Unlike SynchronizationFail, this resets the backoff so the next Synchronize may start at
        /// once, yet it still raises the failure event.
        /// </summary>
        public virtual void StopSynchronization()
        {
            attemp = 0;
            lastAttemp = DateTime.MinValue;
            DeallocOperations();
            CallEvent(_SynchronizationFailed, this, null);
        }

        /// <summary>
        /// False here, so the base gate never refuses a start as running; being virtual, it lets a
        /// descendant report an active run.
        /// </summary>
        public virtual bool SynchronizationRunning
        {
            get
            {
                return false;
            }
        }
    }
}
