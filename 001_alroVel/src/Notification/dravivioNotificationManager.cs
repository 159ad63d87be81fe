/*
 * Owns a user's notification list and registers it with the synchronization container, while
 * subclasses choose the storage. The constructor creates the list, calls SetupContainers and then
 * loads stored items through _container. A subclass must therefore assign _container in
 * SetupContainers, or the load fails on a null reference. dravivioNotificationFileBasedManager
 * assigns it with file storage.
 */
namespace alroVel.Notification
{
    using User;

    public abstract class dravivioNotificationManager : Synchronization.dravivioSynchronizationContainer
    {
        private dravivioNotificationList _notificationList;
        public dravivioNotificationList NotificationList
        {
            get
            {
                return _notificationList;
            }
        }

        protected dravivioStorageManager<dravivioNotification> _container;

        public dravivioNotificationManager(dravivioUser user)
        {
            _notificationList = new dravivioNotificationList(user);
            SetupContainers();

            _container.LoadPersistantStorage(_notificationList);
        }

        protected virtual void SetupContainers()
        {
            //virtual
        }

        public override void Save()
        {
            // The list is written first, then the base container saves.
            _notificationList.SaveWithoutSynchronization();

            base.Save();
        }

        /// <summary>
        /// Builds a fresh one-element array on each read; the notification list is the only
        /// sub-object synchronized.
        /// </summary>
        public override Synchronization.dravivioISynchronizable[] SubSyncObjects
        {
            get
            {
                return new Synchronization.dravivioISynchronizable[]
                {
                    _notificationList
                };
            }
        }
    }

	public class dravivioNotificationFileBasedManager : dravivioNotificationManager
	{
		public dravivioNotificationFileBasedManager(dravivioUser user)
            : base(user)
		{
		}

        protected override void SetupContainers()
        {
            _container = new dravivioNotificationListFileStorageManager(NotificationList);
        }
	}
}
