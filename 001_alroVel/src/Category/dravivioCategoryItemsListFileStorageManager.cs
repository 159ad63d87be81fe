using System.IO;
using System.Linq;
using System.Xml.Serialization;
using alroVel.IO;
using alroVel.User;

namespace alroVel.Category
{
    /// <summary>
    /// Stores the categories of a list and the ids of their items in one file of the user's data
    /// folder; the items themselves are stored by their cache and looked up there on load.
    /// </summary>
    public abstract class dravivioCategoryItemsListFileStorageManager<T, TList> : dravivioSimpleStorageManager<TList>
        where T : dravivioCategoryItems where TList : dravivioCategoryItemsList<T>
    {
        public class CategoryEntry
        {
            public dravivioCategory Category { get; set; }
            [XmlElement("Id")]
            public int[] Ids { get; set; }
        }

        [XmlRoot("Categories")]
        public class CategoryEntries
        {
            [XmlElement("Entry")]
            public CategoryEntry[] Items { get; set; }
        }

        private static readonly object saveLock = new object();
        private FileInfo saveFile;
        private TList list;

        protected dravivioCategoryItemsListFileStorageManager(dravivioUser user, TList list, string fileName)
        {
            this.list = list;
            list.onSave += list_onSave;
            saveFile = dravivioApplicationBackend.CreateUserDataSubdir(user.Id).CreateFileInfo(fileName);
        }

        protected abstract int[] GetIds(T item);

        protected abstract void AddFromCache(T item, int id);

        private void list_onSave(dravivioIStorable storageObject)
        {
            SaveToStorage();
        }

        public void LoadFromStorage()
        {
            CategoryEntries entries = dravivioFileLoader<CategoryEntries>.LoadFromFile(saveFile);
            if (entries == null || entries.Items == null)
                return;
            foreach (CategoryEntry e in entries.Items.Where(e => e.Category != null && list.GetByCategoryId(e.Category.Id) == null))
            {
                T item = list.CreateItem(e.Category);
                foreach (int id in e.Ids ?? new int[0])
                    AddFromCache(item, id);
                list.Add(item);
            }
        }

        /// <summary>
        /// Item lists finish their syncs on several threads at once; their saves are written one
        /// after the other.
        /// </summary>
        public void SaveToStorage()
        {
            lock (saveLock)
            {
                CategoryEntries entries = new CategoryEntries()
                {
                    Items = list.ToArray().Select(c => new CategoryEntry() { Category = c.Category, Ids = GetIds(c) }).ToArray()
                };
                dravivioFileLoader<CategoryEntries>.SaveToFile(saveFile, entries);
                list.Cache.Save();
            }
        }
    }
}
