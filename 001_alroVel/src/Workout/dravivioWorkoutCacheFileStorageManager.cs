using System.IO;
using System.Linq;
using System.Xml.Serialization;
using alroVel.IO;
using alroVel.User;

namespace alroVel.Workout
{
    /// <summary>
    /// Stores the workout cache of one user in Workouts.xml, whenever the cache raises onSave.
    /// </summary>
    public class dravivioWorkoutCacheFileStorageManager : dravivioSimpleStorageManager<dravivioWorkoutCache>
    {
        public class Workouts
        {
            [XmlElement("Workout")]
            public dravivioWorkout[] Items { get; set; }
        }

        private FileInfo saveFile;
        private dravivioWorkoutCache cache;
        /// <summary>
        /// Holds the loaded workouts until the category lists have taken them, since the cache
        /// holds them weakly.
        /// </summary>
        private object loadedObject;

        public dravivioWorkoutCacheFileStorageManager(dravivioUser user, dravivioWorkoutCache cache)
        {
            this.cache = cache;
            cache.onSave += cache_onSave;
            saveFile = dravivioApplicationBackend.CreateUserDataSubdir(user.Id).CreateFileInfo("Workouts.xml");
        }

        private void cache_onSave(dravivioIStorable storageObject)
        {
            SaveToStorage();
        }

        public void LoadFromStorage()
        {
            Workouts items = dravivioFileLoader<Workouts>.LoadFromFile(saveFile);
            loadedObject = items;
            if (items == null || items.Items == null)
                return;
            cache.AddRange(items.Items);
        }

        public void ReleaseLoadedObject()
        {
            loadedObject = null;
        }

        public void SaveToStorage()
        {
            dravivioFileLoader<Workouts>.SaveToFile(saveFile, new Workouts() { Items = cache.Values.OrderBy(w => w.Id).ToArray() });
        }
    }
}
