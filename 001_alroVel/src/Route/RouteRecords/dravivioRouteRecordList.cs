/*
 * Keeps the synchronizable list of records for one route. Its owner is that route's owner, and it
 * is refreshed by a dravivioRouteRecordListSynchronizer created lazily.
 */
using System;
using System.Xml.Serialization;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Route.RouteRecords
{
    public class dravivioRouteRecordList : dravivioSynchronizableCollection<dravivioRouteRecord>
    {
        /// <summary>
        /// 3600 * 4 is 14400 seconds, that is four hours, returned by SynchronizationPeriod.
        /// </summary>
        private const int SYNC_PERIOD_ROUTE_RECORDS_LIST = 3600 * 4;
        dravivioRoute route;

        public override dravivioUser ListOwner {
            // Null when no route is assigned.
            get { return route != null? route.Owner: null; }
        }

        [XmlIgnore]
        public dravivioRoute Route {
            get { return route; }
            // The route can be assigned only once. The constructor already stores the route, so
            // after construction with a non-null route any assignment throws.
            set { if(route != null)throw new InvalidOperationException("cannot rewrite list route assign !!!");
                route = value; } }

        public dravivioRouteRecordList(dravivioRoute route)
        {
            this.route = route;
        }

        protected override void CreateSynchronizer()
        {
            // Created only once and reused afterwards.
            if(_synchronizer == null)
                _synchronizer = new dravivioRouteRecordListSynchronizer(this);
        }

        public override TimeSpan SynchronizationPeriod
        {
            get
            {
                return TimeSpan.FromSeconds(SYNC_PERIOD_ROUTE_RECORDS_LIST);
            }
        }
    }
}
