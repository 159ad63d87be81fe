/*
 * Persists the user's favourite workouts list to MyWorkouts.xml in the user's data directory.
 * Every onSave of the list, and every single-item save, writes a snapshot holding the workouts
 * plus the IDs of additions and removals the server has not yet confirmed. Loading restores the
 * workouts into the given list and hands the two ID arrays back to the list, so pending changes
 * survive a restart and the synchronizer can still send them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using alroVel.IO;
using alroVel.Synchronization;
using alroVel.Workout;


namespace alroVel.Workout.Storage
{
    /// <summary>
    /// Manager of storage for list of user favourite workouts
    /// </summary>
    public class dravivioWorkoutMyListFileStorageManager:dravivioStorageManager<dravivioWorkout>
    {
        FileInfo fileMyList;
        dravivioWorkoutMyList myList;

        /// <summary>
        /// Snapshot of the favourites list. The constructor taking the list copies both pending ID
        /// arrays and all workouts, while the empty one leaves three empty lists.
        /// </summary>
        public class MyListForSerialization
        {
            List<int> addIds = new List<int>();
            List<int> removeIds = new List<int>();
            List<dravivioWorkout> workouts = new List<dravivioWorkout>();
            public MyListForSerialization() { }
            public MyListForSerialization(dravivioWorkoutMyList myList)
            {
                addIds.AddRange(myList.NotConfirmedAddedIDs);
                removeIds.AddRange(myList.NotConfirmedRemovedIDs);
                workouts.AddRange(myList);
            }

            public List<int> AddedIds { get { return addIds; } }
            public List<int> DeleteIds { get { return removeIds; } }
            public List<dravivioWorkout> Workouts { get { return workouts; } }
        }
        public dravivioWorkoutMyListFileStorageManager(dravivioWorkoutMyList myList)
        {
            DirectoryInfo diUser=dravivioApplicationBackend.CreateUserDataSubdir(myList.ListOwner.Id);
            this.myList = myList;
            fileMyList = diUser.CreateFileInfo("MyWorkouts.xml");
            myList.onSave += myList_onSave;
        }

        void myList_onSave(dravivioIStorable storageObject)
        {
            if (string.IsNullOrEmpty(fileMyList.FullName))
                return;
            dravivioFileLoader<MyListForSerialization>.SaveToFile(fileMyList.FullName, new MyListForSerialization(myList));
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioWorkout> itemsList)
        {
            if (itemsList == null)
                throw new ApplicationException("cannot initilize storage maneger with null item list");

            MyListForSerialization listPersist = dravivioFileLoader<MyListForSerialization>.LoadFromFile(fileMyList.FullName);
            if (listPersist != null)
            {
                foreach (dravivioWorkout w in listPersist.Workouts)
                    itemsList.Add(w);
            }
            // The NotConfirmed setters accept only one assignment, so they are set only when a
            // file was read; otherwise the list keeps its unset ID lists.
            if (listPersist != null)
            {
                myList.NotConfirmedAddedIDs = listPersist.AddedIds.ToArray();
                myList.NotConfirmedRemovedIDs = listPersist.DeleteIds.ToArray();
            }
            base.LoadPersistantStorage(itemsList);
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
            // Any single-item save rewrites the whole file.
            myList_onSave(null);
        }
    }
}
