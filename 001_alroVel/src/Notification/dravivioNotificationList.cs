/*
 * Keeps the user's notifications as a synchronizable collection and decides when they need
 * syncing. A local change on any item, or the base collection's own criteria, triggers
 * synchronization. The synchronizer then chooses between a full refresh, which it checks through
 * ShouldSynchronizeList, and sending the item changes that NotificationsToSynchronize returns.
 * Update merges a downloaded list into this one.
 */
namespace alroVel.Notification
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Synchronization;
    using User;

    public class dravivioNotificationList : dravivioSynchronizableCollection<dravivioNotification>
    {
        /// <summary>
        /// Synchronization period in seconds, read each time SynchronizationPeriod is accessed;
        /// 7200 gives two hours.
        /// </summary>
        public double SYNC_PERIOD_NOTIFICATIONS = 7200.0;

        public dravivioNotificationList(dravivioUser owner)
            : base(owner)
        {
        }

        protected override void storeObject_onSave(dravivioIStorable storageObject)
        {
            SaveWithoutSynchronization();
        }

        public override TimeSpan SynchronizationPeriod
        {
            get
            {
                return TimeSpan.FromSeconds(SYNC_PERIOD_NOTIFICATIONS);
            }
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioNotificationListSynchronizer(this);
        }

        protected override bool ShouldSynchroizedSelf()
        {
            if (this.Count(obj => obj.ShouldSynchronizeSelf()) > 0) //something local to synchronize
            {
                return true;
            }

            return base.ShouldSynchroizedSelf();
        }

        /// <summary>
        /// Ignores per-item changes and reports only the base decision, which the synchronizer uses
        /// to choose a full download.
        /// </summary>
        public bool ShouldSynchronizeList()
        {
            return base.ShouldSynchroizedSelf();
        }

        public dravivioNotification[] NotificationsToSynchronize()
        {
            return this.Where(obj => obj.ShouldSynchronizeSelf()).ToArray();
        }


        /// <summary>
        /// Matches downloaded items to local ones by unique id: a match is updated in place,
        /// anything new is added, and a null list counts as empty. When remove is set, local items
        /// whose id is not in the download are removed only if they carry no pending local change.
        /// </summary>
        public void Update(IEnumerable<dravivioNotification> downloaded, bool remove)
        {
            if (downloaded == null)
            {
                downloaded = Enumerable.Empty<dravivioNotification>();
            }

            lock (this)
            {
                foreach (var notification in downloaded)
                {
                    var localFound = this.FirstOrDefault(n => n.UniqueIdEquals(notification));
                    if (localFound != null)
                    {
                        localFound.Update(notification);
                    }
                    else
                    {
                        this.Add(notification);
                    }
                }

                if (remove)
                {
                    foreach (var n in this.Except(downloaded, ProjectionEqualityComparer<dravivioNotification>.Create(n => n.UniqueId)))
                    {
                        //remove only when no local modifications found
                        if (!n.ShouldSynchronizeSelf())
                        {
                            this.Remove(n);
                        }
                    }
                }
            }
        }
    }
}
