/*
 * Holds the route videos as a synchronizable collection whose synchronizer refreshes them from the
 * backend, with a synchronization period of 7200 seconds.
 */
using alroVel.Synchronization;
using alroVel.User;
using System;

namespace alroVel.Route.RouteVideo
{
    public class dravivioRouteVideoList : dravivioSynchronizableCollection<dravivioRouteVideo>
    {
        public const double SYNC_PERIOD_VIDEO_ROUTES = 7200;

        public dravivioRouteVideoList(dravivioUser owner) : base(owner)
        { }

        protected override void CreateSynchronizer(){
            _synchronizer = new dravivioRouteVideosSynchronizer(this);
        }

        public override TimeSpan SynchronizationPeriod
        {
            get { return TimeSpan.FromSeconds(SYNC_PERIOD_VIDEO_ROUTES); }
        }
    }
}
