/*
 * Base class for storage managers that keep a whole list of route overviews in one XML file, with
 * the path supplied by subclasses. Loading appends the file's entries to the given list, and the
 * full Items list is written again whenever saveCaller raises onSave. Per-item add, remove and
 * save do nothing, so single changes reach disk only through that event.
 */
using alroVel.IO;
using alroVel.User;
using System;
using System.IO;

namespace alroVel.Route.StorageManagers
{
    public abstract class dravivioRouteOverviewFileStorageManager : dravivioStorageManager<dravivioRouteOverview>
    {
        private dravivioUser user;
        protected DirectoryInfo dirUser = null;

        public dravivioRouteOverviewFileStorageManager(dravivioUser user, dravivioIStorable saveCaller)
        {
            dirUser = dravivioApplicationBackend.CreateUserDataSubdir(user.Id,null);

            // The subscription lasts as long as saveCaller holds it; each onSave call rewrites the
            // whole list file.
            saveCaller.onSave += saveCaller_onSave;
        }

        void saveCaller_onSave(dravivioIStorable storageObject)
        {
            SaveListFile();
        }

        /// <summary>
        /// A null or empty path turns off both loading and saving for the subclass.
        /// </summary>
        protected virtual string GetListFilePathFroUser(dravivioUser user)
        {
            return null;    
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioRouteOverview> itemsList)
        {
            if (itemsList == null)
            {
                throw new ApplicationException("cannot initilize storage maneger with null item list");
            }

            string filePath = GetListFilePathFroUser(user);

            // Returning here also skips the base load step.
            if (string.IsNullOrEmpty(filePath))
                return;

            //Loads file list and insert them into onthe given item list
            dravivioCollectionNotificator<dravivioRouteOverview> curList = dravivioFileLoader<dravivioCollectionNotificator<dravivioRouteOverview>>.LoadFromFile(filePath);

            // If the loader returns null, nothing is added, but the base load step still runs.
            if (curList != null)
            {
                foreach (dravivioRouteOverview o in curList)
                {
                    itemsList.Add(o);
                }
            }

            base.LoadPersistantStorage(itemsList);
        }

        private void SaveListFile()
        {
            string filePath = GetListFilePathFroUser(user);

            if (string.IsNullOrEmpty(filePath))
                return;

            dravivioFileLoader<dravivioCollectionNotificator<dravivioRouteOverview>>.SaveToFile(filePath,Items);
        }

        /// <summary>
        /// These per-item hooks do nothing on purpose; persistence happens only in SaveListFile.
        /// </summary>
        protected override void AddStoreItem(dravivioRouteOverview storageObject) {}
        protected override void RemoveStoreItem(dravivioRouteOverview storageObject){}
        protected override void SaveStoreItem(dravivioRouteOverview storageObject){}
    }
}
