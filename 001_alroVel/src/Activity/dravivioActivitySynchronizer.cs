/*
 * Drives a single activity's upload through the server's import API. In the Import state,
 * Synchronize starts an import operation. On success it records the returned process id, switches
 * the activity to Importing, and polls the async job state straight away. Later calls in the
 * Importing state poll again until the job completes, and the activity ends as Finished with its
 * server id or as Error. Successful polls are counted. After ten of them, synchronization pauses
 * until 1200 seconds have passed since the pause began. PrepeareForceSync resets this throttle.
 */
using System;
using alroVel.Synchronization;
using alroVel.Api;

namespace alroVel.Activity
{
    public class dravivioActivitySynchronizer : dravivioSynchronizer
    {
        #region Member variables
        /// <summary>
        /// After this many completed polls, Synchronize starts a pause of SECONDS_PERIOD seconds.
        /// </summary>
        private const int NUMBER_PERIOD_CALLS = 10;
        private const int SECONDS_PERIOD = 1200;
        private dravivioActivity activity;
        private dravivioApiOperationImportActivity opImport;
        private dravivioApiOperationGetAsyncState opAsyncState;
        private int periodCount;
        /// <summary>
        /// MinValue makes the first time check pass immediately.
        /// </summary>
        private DateTime lastPeriodStart = DateTime.MinValue;
        #endregion

        #region Constructors
        public dravivioActivitySynchronizer(dravivioActivity activity) : base(activity)
        {
            this.activity = activity;
        }
        #endregion

        public override void PrepeareForceSync()
        {
            base.PrepeareForceSync();
            // Clearing the counter and pause start lets a forced sync run at once.
            periodCount = 0;
            lastPeriodStart = DateTime.MinValue;
        }

        #region Overrides
        protected override void DeallocOperations()
        {
            if (opImport != null)
            {
                // Handlers are detached before the references are dropped, so a late finish from
                // an old operation does not reach this synchronizer.
                opImport.onFinish -= opImport_onFinish;
                opImport = null;
            }
            if (opAsyncState != null)
            {
                opAsyncState.onFinish -= opAsyncState_onFinish;
                opAsyncState = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get
            {
                // A sync counts as running while either operation reference is held.
                // DeallocOperations clears them.
                return opImport != null || opAsyncState != null;
            }
        }

        private void opImport_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            // The import result is the server process id that the async-state poll uses.
            activity.ApiProcessId = opImport.Result;
            activity.State = dravivioActivityState.Importing;
            // Saving without synchronization persists the Importing state without recursing into
            // another sync.
            activity.SaveWithoutSynchronization();

            opAsyncState = new dravivioApiOperationGetAsyncState(activity.Owner, activity.ApiProcessId);
            opAsyncState.onFinish += opAsyncState_onFinish;
            opAsyncState.Start();
        }

        private void opAsyncState_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            var state = opAsyncState.Result;
            
            // A null job state sends the activity back to Import and clears its process id, so the
            // next sync imports it again.
            if (state == null)
            {
                activity.State = dravivioActivityState.Import;
                activity.ApiProcessId = null;
            }
            else if (state.Completed)
            {
                if (state.State == dravivioApiAsyncState.Succeeded)
                {
                    activity.State = dravivioActivityState.Finished;
                    try
                    {
                        object result = state.Result;
                        var jsonCollection = result as System.Net.Json.JsonObjectCollection;
                        // A missing id gives -1, which throws. The exception is caught below and
                        // logged, so the activity stays Finished with its old id.
                        int id = dravivioJsonConvertor.GetInt(jsonCollection, "workoutid", -1);
                        if (id < 0)
                            throw new dravivioApiException("dravivioApiAsyncState not returned id for activity.");

                        activity.ReplaceId(id);
                    }
                    catch (Exception ex)
                    {
                        dravivioLogger.GetLogger(this).Error($"dravivioApiAsyncState error parsing activity id. UserId:{activity.UserId}, StartTime:{activity.StartTime}, Result:{state.Result}", ex);
                    }
                }
                else
                {
                    activity.State = dravivioActivityState.Error;
                    activity.Error = new dravivioError(state.StateDetail);
                }
                // Saving happens only for a completed job; an unfinished one stays Importing and
                // is polled again later.
                activity.SaveWithoutSynchronization();
            }

            // Each poll that reaches this point counts towards the NUMBER_PERIOD_CALLS limit,
            // whatever the job's state.
            periodCount++;

            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize())
                return false;

            // On the eleventh call after ten polls, the counter resets and a pause starts, so
            // calls return false for the next 1200 seconds (20 minutes).
            if (periodCount >= NUMBER_PERIOD_CALLS)
            {
                periodCount = 0;
                lastPeriodStart = DateTime.Now;
                return false;
            }

            if (DateTime.Now.Subtract(lastPeriodStart).TotalSeconds < SECONDS_PERIOD)
                return false;

            // States other than Import and Importing start no operation, yet the method still
            // returns true.
            if (activity.State == dravivioActivityState.Import)
            {
                opImport = new dravivioApiOperationImportActivity(activity.Owner, activity);
                opImport.onFinish += opImport_onFinish;
                opImport.Start();
            }
            else if (activity.State == dravivioActivityState.Importing)
            {
                opAsyncState = new dravivioApiOperationGetAsyncState(activity.Owner, activity.ApiProcessId);
                opAsyncState.onFinish += opAsyncState_onFinish;
                opAsyncState.Start();
            }

            return true;
        }
        #endregion
    }
}
