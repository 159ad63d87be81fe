/*
 * Runs server synchronization for a notification list as asynchronous API operations whose
 * onFinish handlers report success or failure to the base synchronizer. When the list itself is
 * due, a pass downloads pending notifications; otherwise it sends mark-as-read requests for items
 * with local changes. The operations in flight are held in fields, which SynchronizationRunning
 * reads and DeallocOperations detaches and clears.
 */
namespace alroVel.Notification
{
    using System.Collections.Generic;
    using System.Linq;
    using Api;
    using Synchronization;

    public class dravivioNotificationListSynchronizer : dravivioSynchronizer
    {
        private dravivioNotificationList _notificationList;

        private dravivioApiOperationPendingNotifications opPending;
        private List<dravivioApiOperationMarkAsReadNotification> _opMarkAsReads;

        public dravivioNotificationListSynchronizer(dravivioNotificationList notificationList)
            : base(notificationList)
        {
            _notificationList = notificationList;
            _opMarkAsReads = new List<dravivioApiOperationMarkAsReadNotification>();
        }

        protected override void DeallocOperations()
        {
            if (opPending != null)
            {
                opPending.onFinish -= OpPending_onFinish;
                opPending = null;
            }

            // Each handler is unhooked before its operation is dropped, so a late finish no longer
            // reaches this synchronizer.
            lock (_opMarkAsReads)
            {
                dravivioApiOperationMarkAsReadNotification op;
                while ((op = _opMarkAsReads.FirstOrDefault()) != null)
                {
                    op.onFinish -= OpMarkAsRead_onFinish;
                    _opMarkAsReads.Remove(op);
                }
            }
        }

        public override bool SynchronizationRunning
        {
            get
            {
                return (opPending != null || _opMarkAsReads.Count > 0);
            }
        }

        private void OpPending_onFinish(dravivioApiOperation op)
        {
            // A failed download signals failure and leaves the list untouched.
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            var op2 = (dravivioApiOperationPendingNotifications)op;
            var notifications = op2.Result;
            // remove is true, so local items missing from the server's list are removed unless
            // they hold unsent changes; the result is then saved without starting another
            // synchronization.
            _notificationList.Update(notifications, true);
            _notificationList.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        private void OpMarkAsRead_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            var op2 = (dravivioApiOperationMarkAsReadNotification)op;
            // The server accepted the request, so the local copy is marked read as well.
            op2.Notification.IsRead = true;

            op2.onFinish -= OpMarkAsRead_onFinish;
            lock (_opMarkAsReads)
            {
                _opMarkAsReads.Remove(op2);
            }

            // The pass counts as succeeded only once no mark-as-read operation remains; a failed
            // operation stays in the list with its handler attached until DeallocOperations runs.
            if (_opMarkAsReads.Count <= 0)
            {
                _notificationList.SaveWithoutSynchronization();
                SynchronizationSucceed();
            }
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize())
            {
                return false;
            }

            // A due list refresh takes priority; per-item changes wait for a later pass.
            if (_notificationList.ShouldSynchronizeList())
            {
                opPending = new dravivioApiOperationPendingNotifications(_notificationList.ListOwner);
                opPending.onFinish += OpPending_onFinish;
                opPending.Start();
                return true;
            }

            var toSynchronize = _notificationList.NotificationsToSynchronize();
            for (int i = 0; i < toSynchronize.Length; ++i)
            {
                var n = toSynchronize[i];

                var op = new dravivioApiOperationMarkAsReadNotification(_notificationList.ListOwner, n);
                op.onFinish += OpMarkAsRead_onFinish;
                lock (_opMarkAsReads)
                {
                    _opMarkAsReads.Add(op);
                }

                op.Start();

                return true;
            }

            // Nothing to send and no refresh due.
            return false;
        }
    }
}
