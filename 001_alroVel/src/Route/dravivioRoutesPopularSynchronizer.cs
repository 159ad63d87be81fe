/*
 * Synchronizes a collection of route overviews with the server. Synchronize takes the sync target
 * and lets the base decide whether to proceed. It then starts a route find operation built from
 * the overridable BuildFindrequest. When the operation finishes, the results are merged by ID, the
 * list is saved through SaveWithoutSynchronization, and the base is told whether it succeeded or
 * failed.
 */
using alroVel.Api;
using alroVel.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Route
{
    public class dravivioRoutesPopularSynchronizer : dravivioSynchronizer
    {
        dravivioApiOperationRouteFind opFind = null;
        dravivioSynchronizableCollection<dravivioRouteOverview> overviewList;

        protected virtual dravivioRouteManagerFindRequest BuildFindrequest()
        {
            return new dravivioRouteManagerFindRequest();
        }

        protected override void DeallocOperations()
        {
            // Unsubscribing and clearing opFind makes SynchronizationRunning false.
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
                return (opFind != null);
            }
        }

        void opFind_onFinish(dravivioApiOperation op)
        {
            // On failure the local list is left unchanged.
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            // After the loop this copy holds only the local entries the server did not return. For
            // example, local IDs 1,2,3 and server IDs 2,4 add 4, update 2, and then remove 1 and
            // 3.
            List<dravivioRouteOverview> inListAlready = new List<dravivioRouteOverview>(overviewList);

            foreach(dravivioRouteOverview oNet in opFind.Result)
            {
                if ((from obj in inListAlready where obj.ID == oNet.ID select obj).Count() == 0)
                {
                    overviewList.Add(oNet);
                }
                else
                {
                    dravivioRouteOverview oLoc = (from obj in inListAlready where obj.ID == oNet.ID select obj).First();

                    // The matching local object is updated in place rather than replaced, so
                    // references to it stay valid.
                    dravivioUpdateHelper.UpdateFromObject(oLoc, oNet);

                    inListAlready.Remove(oLoc);
                }
                    
            }

            while (inListAlready.Count > 0)
            {
                overviewList.Remove(inListAlready[0]);
                inListAlready.RemoveAt(0);
            }

            overviewList.SaveWithoutSynchronization();

            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            overviewList = ObjectForSynchronization as dravivioSynchronizableCollection<dravivioRouteOverview>;

            if (!base.Synchronize())
                return false;

            dravivioRouteManagerFindRequest rfr = BuildFindrequest();

            opFind = new dravivioApiOperationRouteFind(overviewList.ListOwner,rfr);
            opFind.onFinish += new dravivioApiOperation.OAuthOperationAction(opFind_onFinish);
            opFind.Start();

            return true;

        }
    }
}
