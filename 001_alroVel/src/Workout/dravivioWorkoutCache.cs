/*
 * Keeps one workout object per id in a synchronized cache and lets listeners learn when the cache
 * should be persisted. AddOrUpdate merges newer data into an already cached instance instead of
 * replacing it, so every holder of that instance sees the update.
 */
using System.Collections.Generic;
using alroVel.Api;
using alroVel.Collections;

namespace alroVel.Workout
{
    public partial class dravivioWorkoutCache : WeakSynchronizedCache<int, dravivioWorkout>
        , dravivioIStorable
    {
        #region Methods

        public event dravivioStorageAction onSave
        {
            add
            {
                this._onSave += value;
            }

            remove
            {
                this._onSave -= value;
            }
        }

        private dravivioWeakEvent<dravivioStorageAction> _onSave;

        /// <summary>
        /// Runs under the write lock. An unseen id is stored as given; a known id has the new data
        /// merged into the cached instance, and that instance is returned instead of the argument,
        /// so callers should keep the returned reference.
        /// </summary>
        public dravivioWorkout AddOrUpdate(dravivioWorkout item)
        {
            using (this._items.Lock.EnterWriteLock())
            {
                var oldItem = this._weakItems.GetValueOrDefault(item.Id);
                if (oldItem == null)
                {
                    this._weakItems.Add(item.Id, item);
                }
                else
                {
                    oldItem.UpdateFromObject(item);
                    item = oldItem;
                }
            }

            return item;
        }

        public void AddRange(IEnumerable<dravivioWorkout> items)
        {
            this.AddRangeValues(items, (w) => w.Id);
        }

        #endregion Methods

        #region dravivioIStorable Members

        /// <summary>
        /// Passes the cache itself as the only argument to the onSave handlers. While no handler
        /// has been attached the field is null and nothing happens.
        /// </summary>
        public void Save()
        {
            if (this._onSave != null)
            {
                this._onSave.Call(new object[] { this });
            }
        }

        #endregion dravivioIStorable Members
    }
}
