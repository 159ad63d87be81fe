using System.Collections.Generic;
using alroVel.Collections;

namespace alroVel.Route
{
    /// <summary>
    /// One shared overview per route id for all route lists of a user. Entries are held weakly:
    /// an overview no list holds any more drops out.
    /// </summary>
    public class dravivioRouteOverviewCache : WeakSynchronizedCache<int, dravivioRouteOverview>, dravivioIStorable
    {
        public event dravivioStorageAction onSave { add { _onSave += value; } remove { _onSave -= value; } }

        private dravivioWeakEvent<dravivioStorageAction> _onSave;

        /// <summary>
        /// A known id gets the incoming data copied into the cached overview, which is returned.
        /// </summary>
        public dravivioRouteOverview AddOrUpdate(dravivioRouteOverview item)
        {
            using (this._items.Lock.EnterWriteLock())
            {
                var oldItem = this._weakItems.GetValueOrDefault(item.ID);
                if (oldItem == null)
                {
                    this._weakItems.Add(item.ID, item);
                }
                else
                {
                    oldItem.Update(item);
                    item = oldItem;
                }
            }
            return item;
        }

        public void AddRange(IEnumerable<dravivioRouteOverview> items)
        {
            this.AddRangeValues(items, o => o.ID);
        }

        public void Save()
        {
            if (_onSave != null)
                _onSave.Call(new object[] { this });
        }
    }
}
