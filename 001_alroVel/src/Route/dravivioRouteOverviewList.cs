/*
 * A category's list of route overviews that resynchronizes every two hours through its own list
 * synchronizer. Overviews added or updated here go through the shared overview cache first. The
 * list therefore holds the cache's instance for each route id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Route.RouteRecords;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Route
{
    public class dravivioRouteOverviewList : dravivioSynchronizableCollection<dravivioRouteOverview>
    {
        private static readonly TimeSpan SYNC_PERIOD = TimeSpan.FromHours(2);


        private dravivioRouteOverviewCache routeCache;

        public dravivioRouteOverviewList(dravivioUser owner, int categoryId, dravivioRouteOverviewCache routeCache) : base(owner)
        {
            this.routeCache = routeCache;
            _synchronizer = new dravivioRouteOverviewListSynchronizer(this, categoryId);
        }
        public override TimeSpan SynchronizationPeriod { get { return SYNC_PERIOD; } }


        


        public override void Add(dravivioRouteOverview item)
        {
            // The cache's returned instance replaces the argument, so one object per route can be
            // shared across lists.
            item = routeCache.AddOrUpdate(item);
            base.Add(item);
        }


        public dravivioRouteOverview AddFromCache(int id)
        {
            // Returns null and adds nothing when the id is not in the cache.
            dravivioRouteOverview ov = routeCache[id];
            if (ov != null)
            {
                Add(ov);
            }            

            return ov;
        }

        public void Update(IEnumerable<dravivioRouteOverview> downloaded)
        {
            // Downloaded overviews are merged into the cache first. The base update then matches
            // entries by ID and applies each download with Update.
            Update(downloaded.Select(d => routeCache.AddOrUpdate(d)).ToArray(), o => o.ID, (o, d) => o.Update(d));
        }
    }

    public static class dravivioRouteOverviewListExtensions
    {
        public static dravivioRouteOverview GetById(this dravivioSynchronizableCollection<dravivioRouteOverview> thiz, int id)
        {
            if (thiz == null)
            {
                return null;
            }

            return thiz.FirstOrDefault(r => r.ID == id);
        }
    }
}
