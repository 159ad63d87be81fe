/*
 * Refreshes stored videos from the backend. It requests route overviews for every distinct
 * positive route id in the list, then applies each returned overview to every video with that id
 * and saves the list. SynchronizationRunning is true while an operation is held, and
 * DeallocOperations detaches and clears it.
 */
using System.Linq;
using alroVel.Synchronization;
using alroVel.Api;

namespace alroVel.Route.RouteVideo
{
    public class dravivioRouteVideosSynchronizer : dravivioSynchronizer
    {
        private alroVel.Synchronization.dravivioSynchronizableCollection<dravivioRouteVideo> videoList;
        private dravivioApiOperationRouteEnum opDownload;

        public dravivioRouteVideosSynchronizer(dravivioSynchronizableCollection<dravivioRouteVideo> videoList)
            : base(videoList)
        {
            this.videoList = videoList;

        }

        protected override void DeallocOperations()
        {
            if (opDownload != null)
            {
                opDownload.onFinish -= new dravivioApiOperation.OAuthOperationAction(opDownload_onFinish);
                opDownload = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get
            {
                return (opDownload != null);
            }
        }

        void opDownload_onFinish(dravivioApiOperation op)
        {
            // On failure no video is touched and only the failure is reported.
            if (!op.Success)
            {
                this.SynchronizationFail();
                return;
            }

            foreach (var downloadedRoute in opDownload.Result)
            {
                // Every video sharing the returned route id is updated, for example both the
                // standard and the HD copy.
                foreach (var oldVideo in videoList.Where(obj => obj.RouteID == downloadedRoute.ID))
                {
                    oldVideo.UpdateFromRouteOverview(downloadedRoute);
                }
            }
              
            this.videoList.SaveWithoutSynchronization();
            this.SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize())
                return false;
            // Non-positive ids are excluded and duplicates removed; for example, ids 5, 5, -1 and
            // 7 are requested as 5 and 7.
            var downloadedIds = videoList.Where(x => x.RouteID > 0).Select(x => x.RouteID).Distinct().ToArray();
            opDownload = new dravivioApiOperationRouteEnum(videoList.ListOwner, downloadedIds);
            opDownload.onFinish += new dravivioApiOperation.OAuthOperationAction(opDownload_onFinish);
            opDownload.Start();
            return true;
        }
    }
}
