/*
 * Persists one notification list to Notifications.xml in the owner's user-data directory. The
 * constructor subscribes to the list's onSave event, and each save writes the whole list as an
 * array. LoadPersistantStorage reads the file back into that same list.
 */
namespace alroVel.Notification
{
    using System;
    using System.IO;
    using System.Linq;
    using IO;
    using User;
    using System.Xml.Serialization;

    public class dravivioNotificationListFileStorageManager : dravivioStorageManager<dravivioNotification>
    {
        private FileInfo _saveFile;
        private dravivioNotificationList _notificationList;

        public dravivioNotificationListFileStorageManager(dravivioNotificationList notificationList)
        {
            _notificationList = notificationList;

            var dir = dravivioApplicationBackend.CreateUserDataSubdir(_notificationList.ListOwner.Id);
            _saveFile = dir.CreateFileInfo("Notifications.xml");

            _notificationList.onSave += NotificationList_onSave;
        }

        private void NotificationList_onSave(dravivioIStorable storageObject)
        {
            dravivioFileLoader<dravivioNotification[]>.SaveToFile(_saveFile.FullName, _notificationList.ToArray());
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioNotification> itemsList)
        {
            // The cast to object forces a reference comparison, so only the exact list given to
            // the constructor is accepted; any other list throws ArgumentException.
            if ((object)itemsList != _notificationList)
            {
                throw new ArgumentException("itemsList not _notificationList");
            }

            var loaded = dravivioFileLoader<dravivioNotification[]>.LoadFromFile(_saveFile.FullName);
            // When LoadFromFile returns null nothing is added; loaded items are appended to
            // whatever the list already holds.
            if (loaded != null)
            {
                foreach (var item in loaded)
                {
                    _notificationList.Add(item);
                }
            }

            base.LoadPersistantStorage(_notificationList);
        }
    }
}
