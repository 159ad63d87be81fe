/*
 * Keeps a user's activity list in a file named Activities.xml inside that user's data
 * subdirectory. The constructor prepares the file and subscribes to the save caller's onSave
 * event, so each time that object saves, the file is rewritten from the base class's Items.
 * LoadPersistantStorage copies the stored items into a list the caller supplies and then passes
 * that list on to the base class.
 */
using alroVel.IO;
using alroVel.User;
using System;
using System.Diagnostics;

namespace alroVel.Activity
{
    public class dravivioActivityInfoFileStorageManager : dravivioStorageManager<dravivioActivityInfo>
    {

        private dravivioUser user;

        private System.IO.DirectoryInfo dir;
        private System.IO.FileInfo fileActivities;

        /// <summary>
        /// Set to true only by MigrationCheck, when the file was missing at construction; it stays
        /// false otherwise.
        /// </summary>
        public bool ActivitiesFileCreated { get; private set; }

        public dravivioActivityInfoFileStorageManager(dravivioUser user, dravivioIStorable saveCaller)
        {
            this.user = user;
            dir = dravivioApplicationBackend.CreateUserDataSubdir(user.Id, null);

            fileActivities = dir.CreateFileInfo("Activities.xml");

            // This runs before the event subscription, so the file already exists before the
            // handler can be attached.
            MigrationCheck();
            saveCaller.onSave += SaveCaller_onSave;
        }

        private void SaveCaller_onSave(dravivioIStorable storageObject)
        {
            SaveToFile();
        }

        private void SaveToFile()
        {
            dravivioFileLoader<dravivioCollectionNotificator<dravivioActivityInfo>>.SaveToFile(fileActivities, Items);
        }

        private void MigrationCheck()
        {
            // Initialize "Activities" file if not present
            if (!fileActivities.Exists)
            {
                this.ActivitiesFileCreated = true;
                // Creates a zero-length file and disposes the returned stream at once, so no
                // handle stays open on it.
                using (var zero = fileActivities.Create()) { }
            }
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioActivityInfo> itemsList)
        {
            if (itemsList == null)
                throw new ApplicationException("cannot initialize sotarge manager with null item list");


            var data = dravivioFileLoader<dravivioCollectionNotificator<dravivioActivityInfo>>.LoadFromFile(fileActivities);
            // A null result from the loader leaves the caller's list unchanged.
            if (data != null)
            {
                foreach (var item in data)
                    itemsList.Add(item);
            }
            // The base call comes after the loaded items are added, so it receives the already
            // filled list.
            base.LoadPersistantStorage(itemsList);
        }
    }
}
