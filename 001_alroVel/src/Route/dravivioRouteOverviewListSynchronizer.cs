/*
 * Keeps a category's overview list in step with the server. Synchronize starts a find operation
 * for that category. When the operation finishes, the list is merged with the results, saved
 * without triggering another synchronization, and the outcome is reported.
 */
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.Route
{
    public class dravivioRouteOverviewListSynchronizer : dravivioSynchronizer
    {
        private dravivioApiOperationRouteFind opFind;
        private dravivioRouteOverviewList overviewList;
        private dravivioRouteFindRequest request = new dravivioRouteFindRequest();
        public dravivioRouteOverviewListSynchronizer(dravivioRouteOverviewList overviewList, int categoryId) : base(overviewList)
        {
            this.overviewList = overviewList;
            // Replaces the initializer's request with one that filters only by category.
            this.request = new dravivioRouteFindRequest() { CategoryId = categoryId };
        }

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
                // A synchronization counts as running while a find operation is held;
                // DeallocOperations unhooks the handler and clears it.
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

            dravivioRouteOverview[] data = opFind.Result;
            overviewList.Update(data);
            overviewList.SaveWithoutSynchronization();            
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // When the base refuses, no operation is started.
            if (!base.Synchronize())
            {
                return false;
            }

            opFind = new dravivioApiOperationRouteFind(overviewList.ListOwner, request);
            opFind.onFinish += opFind_onFinish;
            opFind.Start();

            return true;
        }        
    }
}
