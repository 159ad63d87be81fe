/*
 * Keeps the start-screen content for a user and updates it from the server. The manager builds the
 * dashboard and its containers, then fills it from Dashboard.xml. The synchronizer downloads the
 * dashboard and replaces its four lists. It also merges the notifications that come with it into
 * the shared notification list, saving both, and every save of the dashboard rewrites the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using alroVel.Api;
using alroVel.Challenge;
using alroVel.IO;
using alroVel.Notification;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Dashboard
{
    /// <summary>
    /// The start screen's content from /user/dashboard: promos, current challenges, career tasks
    /// and the ids of the notifications to show first. Kept in Dashboard.xml.
    /// </summary>
    public class dravivioDashboard : dravivioSynchronizationObject
    {
        private readonly dravivioUser _owner;
        private readonly dravivioNotificationList _notificationList;

        /// <summary>
        /// Used for XML loading; such an instance has no owner or notification list and only feeds
        /// Update.
        /// </summary>
        public dravivioDashboard()
        {
        }

        public dravivioDashboard(dravivioUser owner, dravivioNotificationList notificationList)
        {
            _owner = owner;
            _notificationList = notificationList;
        }

        /// <summary>
        /// Not written to the file; the owner and the notification list always come from the
        /// constructor.
        /// </summary>
        [XmlIgnore]
        public dravivioUser Owner => _owner;

        [XmlIgnore]
        public dravivioNotificationList NotificationList => _notificationList;

        /// <summary>
        /// Start empty, so a dashboard has no null lists before its first load or sync.
        /// </summary>
        public List<dravivioDashboardPromo> Promos { get; set; } = new List<dravivioDashboardPromo>();
        public List<dravivioChallengeInfo> ChallengeInfos { get; set; } = new List<dravivioChallengeInfo>();
        public List<dravivioUserCareerTask> CareerTasks { get; set; } = new List<dravivioUserCareerTask>();
        public List<dravivioNotificationUniqueId> NotificationIds { get; set; } = new List<dravivioNotificationUniqueId>();

        /// <summary>
        /// Short, so that opening the start screen fetches fresh content.
        /// </summary>
        public override TimeSpan SynchronizationPeriod => TimeSpan.FromMinutes(1);

        public void Update(dravivioDashboard other)
        {
            // The other dashboard's list instances are taken over, not copied, so both share them
            // afterwards.
            Promos = other.Promos;
            ChallengeInfos = other.ChallengeInfos;
            CareerTasks = other.CareerTasks;
            NotificationIds = other.NotificationIds;
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioDashboardContentSynchronizer(this);
        }
    }

    /// <summary>
    /// Downloads the dashboard; its notifications are merged into the notification list (nothing
    /// is removed there: the dashboard names only some of them).
    /// </summary>
    public class dravivioDashboardContentSynchronizer : dravivioSynchronizer
    {
        private readonly dravivioDashboard _dashboard;
        private dravivioApiOperationGetDashboard _opGet;

        public dravivioDashboardContentSynchronizer(dravivioDashboard dashboard)
            : base(dashboard)
        {
            _dashboard = dashboard;
        }

        protected override void DeallocOperations()
        {
            if (_opGet != null)
            {
                _opGet.onFinish -= OpGet_onFinish;
                _opGet = null;
            }
        }

        public override bool SynchronizationRunning => _opGet != null;

        private void OpGet_onFinish(dravivioApiOperation op)
        {
            if (!op.Success || _opGet.Result == null)
            {
                SynchronizationFail();
                return;
            }
            var result = _opGet.Result;
            // Item1 carries the dashboard content and Item2 its notifications.
            _dashboard.Update(result.Item1);
            // The list is null when the dashboard was built without one, and then notifications
            // are skipped.
            if (_dashboard.NotificationList != null)
            {
                _dashboard.NotificationList.Update(result.Item2, false);
                _dashboard.NotificationList.SaveWithoutSynchronization();
            }
            // Saved after the notifications, and before success is reported.
            _dashboard.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize())
                return false;
            // The operation is created fresh for every sync, with the dashboard's owner as the
            // signed-in user.
            _opGet = new dravivioApiOperationGetDashboard(_dashboard.Owner);
            _opGet.onFinish += OpGet_onFinish;
            // Not awaited; the outcome arrives through OpGet_onFinish, which Start always raises.
            _opGet.Start();
            return true;
        }
    }

    public abstract class dravivioDashboardManager : dravivioSynchronizationContainer
    {
        protected dravivioSimpleStorageManager<dravivioDashboard> _container;
        private readonly dravivioDashboard _dashboard;

        protected dravivioDashboardManager(dravivioUser user, dravivioNotificationList notificationList)
        {
            _dashboard = new dravivioDashboard(user, notificationList);
            // A subclass must set _container here; the default leaves it null while the next line
            // uses it.
            SetupContainers();
            _container.LoadFromStorage();
        }

        public dravivioDashboard Dashboard => _dashboard;

        protected virtual void SetupContainers()
        {
        }

        public override dravivioISynchronizable[] SubSyncObjects => new dravivioISynchronizable[] { _dashboard };

        public override void Save()
        {
            _dashboard.SaveWithoutSynchronization();
            base.Save();
        }
    }

    public class dravivioDashboardFileStorageManager : dravivioSimpleStorageManager<dravivioDashboard>
    {
        private readonly FileInfo _saveFile;
        private readonly dravivioDashboard _dashboard;

        public dravivioDashboardFileStorageManager(dravivioDashboard dashboard)
        {
            _dashboard = dashboard;
            // One file per user, in the folder named by the owner's id.
            _saveFile = dravivioApplicationBackend.CreateUserDataSubdir(dashboard.Owner.Id).CreateFileInfo("Dashboard.xml");
            // Every save of the dashboard rewrites the file.
            _dashboard.onSave += Dashboard_onSave;
        }

        private void Dashboard_onSave(dravivioIStorable storageObject)
        {
            SaveToStorage();
        }

        public void LoadFromStorage()
        {
            var loaded = dravivioFileLoader<dravivioDashboard>.LoadFromFile(_saveFile);
            // Loaded content is copied into the existing dashboard through Update, so its owner
            // and notification list stay as they are.
            if (loaded != null)
                _dashboard.Update(loaded);
        }

        public void SaveToStorage()
        {
            dravivioFileLoader<dravivioDashboard>.SaveToFile(_saveFile, _dashboard);
        }
    }
}
