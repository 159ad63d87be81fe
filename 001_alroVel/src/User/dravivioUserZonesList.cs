/*
 * Keeps a user's zones sorted by threshold, with unique ids. Add rejects duplicates and re-sorts,
 * and Insert defers to Add, so positions come only from the sort. Update merges a downloaded list
 * by id, and a threshold change on any member triggers another sort.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace alroVel.User
{
    /// <summary>
    /// Seznam zon srdecniho tepu
    /// </summary>
    public class dravivioUserZonesList : dravivioCollectionNotificator<dravivioUserZone>
    {
        bool thresholdSortLock;

        public override void Add(dravivioUserZone item)
        {
            // The same instance is ignored. A different zone with an equal Id throws, so two zones
            // still at the unset Id (Int32.MinValue) cannot both be added.
            if (base.Contains(item))
                return;

            dravivioUserZone[] zoneForID = this.Where(obj => obj.Id == item.Id).ToArray();

            if (zoneForID.Count() > 0)
            {
                throw new InvalidOperationException("This ID is already in list");
            }
            
            base.Add(item);
            // Sorting after every add keeps ascending threshold order: adding 140, 100 and 120
            // leaves 100, 120, 140.
            SortZones();
        }

        /// <summary> 
        /// Vrati zonu podle identifikatoru 
        /// </summary> 
        public dravivioUserZone GetZoneByID(Int32 id)
        {
            return this.FirstOrDefault(z => z.Id == id);
        }

        /// <summary>
        /// The index is ignored. The item goes through Add and ends wherever its threshold sorts.
        /// </summary>
        public override void Insert(Int32 index, dravivioUserZone item)
        {
            this.Add(item);
        }

        /// <summary>
        /// Reload bez reset Id
        /// </summary>
        /// <param name="downloaded"></param>
        public void Update(dravivioUserZonesList downloaded)
        {
            // Matches zones by Id. Existing zones take the downloaded threshold and colour but
            // stay the same objects, and unknown ids are added as the downloaded instances
            // themselves. For example, local ids 1, 2 and 3 against downloaded ids 2 and 4 update
            // 2, add 4, and remove 1 and 3.
            foreach (var zone in downloaded)
            {
                var userZone = GetZoneByID(zone.Id);
                if(userZone != null)
                {
                    userZone.ThresholdValue = zone.ThresholdValue;
                    userZone.ColorValue = zone.ColorValue;
                }
                else {
                    Add(zone);
                }
            }

            //remove removed zones
            foreach (var userZone in ToArray())
            {
                // Iterates over a copy, because Remove changes the list during the loop.
                if(downloaded.GetZoneByID(userZone.Id) == null)
                {
                    Remove(userZone);
                }
            }
        }

        protected override void propChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ThresholdValue")
            {
                // The flag stops a change raised during sorting from starting a nested sort. The
                // event is still passed on to the base class.
                if(thresholdSortLock == true)
                {
                    return;
                }

                thresholdSortLock = true;
                try
                {
                    SortZones();
                }
                finally
                {
                    thresholdSortLock = false;
                }
            }

            base.propChanger_PropertyChanged(sender, e);
        }

        void SortZones()
        {
            this.rwLockList.EnterWriteLock();
            // Reorders the backing list directly under the write lock instead of going through the
            // collection's own methods.
            this.internalList.Sort((s1, s2) => s1.ThresholdValue.CompareTo(s2.ThresholdValue));
            this.rwLockList.ExitWriteLock();
        }
    }
}
