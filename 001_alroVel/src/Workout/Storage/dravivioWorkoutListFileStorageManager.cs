/*
 * Base storage manager for workout lists that persist as one file per user. It subscribes to the
 * collection's onSave event and writes the whole Items list to the path from
 * GetListFilePathForUser. Loading reads that file and adds each workout to the given list before
 * the base load runs. The base returns a null path, so without an override nothing is read or
 * written, and the per-item add, remove and save hooks do nothing.
 */
using System;
using System.IO;

using alroVel.Synchronization;
using alroVel.Workout;
using alroVel.User;

namespace alroVel.Workout.Storage
{
    public class dravivioWorkoutListFileStorageManager : dravivioStorageManager<dravivioWorkout>
    {
        dravivioUser user;
        protected DirectoryInfo dirUser;
        dravivioIStorable saveCaller;
        public dravivioWorkoutListFileStorageManager(dravivioSynchronizableCollection<dravivioWorkout> saveList)
        {
            saveCaller = saveList;
            user = saveList.ListOwner;
            // Per-user data directory, kept for subclasses to build their file paths from.
            dirUser = dravivioApplicationBackend.CreateUserDataSubdir(user.Id);
            
            saveCaller.onSave += saveCaller_onSave;
        }

        

        void saveCaller_onSave(dravivioIStorable storageObject)
        {
            SaveListFile();
        }

        protected virtual string GetListFilePathForUser(dravivioUser user)
        {
            return null;
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioWorkout> itemsList)
        {
            if (itemsList == null)
                throw new ApplicationException("cannot initilize storage maneger with null item list");

            string path = GetListFilePathForUser(user);
            if (string.IsNullOrEmpty(path))
                return;
            dravivioCollectionNotificator<dravivioWorkout> listPersist = dravivioFileLoader<dravivioCollectionNotificator<dravivioWorkout>>.LoadFromFile(path);
            // When the loader returns null, no items are added, but the base load still runs.
            if (listPersist != null)
            {
                foreach (dravivioWorkout w in listPersist)
                    itemsList.Add(w);
            }
            base.LoadPersistantStorage(itemsList);
        }

        protected virtual void SaveListFile()
        {
            string path = GetListFilePathForUser(user);
            if (string.IsNullOrEmpty(path))
                return;
            // The whole list is rewritten on each save, which is why the single-item hooks below
            // are empty.
            dravivioFileLoader<dravivioCollectionNotificator<dravivioWorkout>>.SaveToFile(path, Items);
        }

        protected override void AddStoreItem(dravivioWorkout storageObject)
        {
            //we cannot store singles
        }

        protected override void RemoveStoreItem(dravivioWorkout storageObject)
        {
            //we cannot store singles
        }

        protected override void SaveStoreItem(dravivioWorkout storageObject)
        {
            //we cannot store singles
        }

        

        
    }
}
