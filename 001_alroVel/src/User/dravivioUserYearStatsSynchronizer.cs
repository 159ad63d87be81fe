/*
 * Synchronizes a user's yearly statistics with one fetch. Synchronize starts
 * dravivioApiOperationGetUserYearStats for the stats' Owner. Its completion handler copies the
 * result into the stats object, saves it and reports success, or reports failure if the request
 * failed. SynchronizationRunning is true while the operation field is set, and DeallocOperations
 * detaches the handler and clears it.
 */
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.User
{
    public class dravivioUserYearStatsSynchronizer : dravivioSynchronizer
    {
        dravivioApiOperationGetUserYearStats _operation;
        dravivioUserYearStats _stats;

        public dravivioUserYearStatsSynchronizer(dravivioUserYearStats stats)
            : base(stats)
        {
            _stats = stats;
        }

        protected override void DeallocOperations()
        {
            if (_operation != null)
            {
                _operation.onFinish -= operation_onFinish;
                _operation = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get { return _operation != null; }
        }

        void operation_onFinish(Api.dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            // The result is copied into the existing stats object, which keeps the instance that
            // the owning user holds.
            _stats.UpdateFromObject(_operation.Result);
            
            _stats.SaveWithoutSynchronization();

            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // When the base class refuses to start a pass, no request is created.
            if (!base.Synchronize())
                return false;

            _operation = new dravivioApiOperationGetUserYearStats(_stats.Owner);
            _operation.onFinish += operation_onFinish;
            _operation.Start();
            return true;
        }
    }
}
