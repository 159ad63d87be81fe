/*
 * Stores each user as a separate XML file in the users' data directory, for use without a
 * connection. Loading creates or locates that directory, reads every user in it, upgrades old
 * trainer settings and saves converted users back, then hands over to the base class. The add,
 * save and remove hooks write or delete the single file of one user.
 */
using alroVel.IO;
using System;
using System.IO;
using System.Reflection;

namespace alroVel.User
{
    /// <summary>
    /// ukladac dat uzivatelu v rezimu bez internetu
    /// </summary>
    public class dravivioUserFileStorageManager : dravivioStorageManager<dravivioUser>
    {
        private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private DirectoryInfo dirUsers;

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioUser> items)
        {
            // Must run before any add, save or remove, because GetUserFile builds its paths from
            // this directory.
            dirUsers = dravivioApplicationBackend.CreateUserDataSubdir();

            foreach (var user  in dravivioFileLoader<dravivioUser>.LoadFromDirectory(dirUsers.FullName))
            {
                ConvertOldTrainerType(user);

                items.Add(user);
            }

            base.LoadPersistantStorage(items);
        }

        private String GetUserFile(dravivioUser user)
        {
            // One file per user id: id 42 gives "user_42.xml". Two users with the same id share
            // one file.
            return dirUsers.CreateFileInfo(string.Format("user_{0}.xml", user.Id)).FullName;
        }

        protected override void AddStoreItem(dravivioUser storageObject)
        {
            dravivioFileLoader<dravivioUser>.SaveToFile(GetUserFile(storageObject), storageObject);
        }

        protected override void RemoveStoreItem(dravivioUser storageObject)
        {
            try
            {
                File.Delete(GetUserFile(storageObject));
            }
            catch (Exception ex)
            {
                // A failed delete is logged and not rethrown, so the removal goes on and the file
                // may remain on disk.
                log.Error("User file delete failed.", ex);
            }
        }

        protected override void SaveStoreItem(dravivioUser storageObject)
        {
            dravivioFileLoader<dravivioUser>.SaveToFile(GetUserFile(storageObject), storageObject);
        }

        private void ConvertOldTrainerType(dravivioUser user)
        {
            bool change = false;

            foreach (var item in user.Bikes)
            {
                if (item.DeviceConfiguration != null)
                {
                    // Uses |= so that every bike is converted even after one reports a change. The
                    // user is then written at most once.
                    change |= item.DeviceConfiguration.ConvertOldTrainerType();
                }
            }

            if (change)
            {
                SaveStoreItem(user);
            }
        }
    }
}
